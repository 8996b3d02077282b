/*
 * An MPAndroidChart x-axis renderer that only passes the view port handler, axis and transformer
 * to its base and changes no drawing.
 */
using MikePhil.Charting.Components;
using MikePhil.Charting.Renderer;
using MikePhil.Charting.Util;

namespace AgriIot.Droid.Renderer
{
    /// <summary>
    /// 曲线图的X轴绘制
    /// </summary>
    public class CustomXAxisRenderer : XAxisRenderer
    {
        public CustomXAxisRenderer(ViewPortHandler viewPortHandler, XAxis xAxis, Transformer trans) : base(viewPortHandler, xAxis, trans)
        {
        }
    }
}
