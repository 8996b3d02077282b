/*
 * Shows a popup over a touched chart point with its time and value. The time is rebuilt from
 * StartDateStr and the point's x through Utils.AddDateMinut, and the value is shown with two
 * decimals. The popup is centered horizontally above the point.
 */
using Android.App;
using Android.Content;
using System;

using Android.Runtime;
using Android.Views;
using Android.Widget;

using MikePhil.Charting.Components;
using MikePhil.Charting.Data;
using MikePhil.Charting.Highlight;
using MikePhil.Charting.Util;
using Android.Graphics;

using static Android.Icu.Text.LocaleDisplayNames;
using AgriIot.Services;
using Java.Lang;

namespace AgriIot.Droid.Renderer
{
    public class CustomChartMarker : MarkerView
    {

        private readonly TextView m_tvContent;
        private string m_startDateStr;
        public string StartDateStr{get => m_startDateStr;set=> m_startDateStr = value; }
        public CustomChartMarker(Context context, int layoutResource) : base(context, layoutResource)
        {
            // this markerview only displays a textview
            m_tvContent = FindViewById<TextView>(Resource.Id.info_marker_content);
            m_tvContent.SetTextColor(Color.OrangeRed);
            // A fully transparent background, so only the orange-red text is shown.
            m_tvContent.SetBackgroundColor(Color.ParseColor("#00000000"));
        }
        
        // callbacks everytime the MarkerView is redrawn, can be used to update the
        // content (user-interface)
        public override void RefreshContent(Entry e, Highlight highlight)
        {
             // StartDateStr must be set before a point is highlighted, because every x value is
             // read as an offset from it.
             m_tvContent.Text = Format(e.GetX())+"\n"+ Utils.FormatTwoDecimal(Convert.ToString(e.GetY())); // set the entry-value as the display text
        }
        public string Format(float x)
        {
            string value = Utils.AddDateMinut(StartDateStr, Utils.dateFormat, x);
            return  value;
        }
        
        public override MPPointF Offset
        {
            get
            {
                float w = m_tvContent.Width;
                float h = m_tvContent.Height;
                // This centers the popup over the point horizontally and puts its bottom edge on
                // the point; for example, a 100x40 text gives an offset of (-50, -40).
                return new MPPointF(- w / 2, -h);
            }
            set
            {
                base.Offset = value;
            }
        }

    }
}
