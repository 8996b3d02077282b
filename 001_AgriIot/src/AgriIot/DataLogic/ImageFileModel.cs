/*
 * Reply model for an image upload: a code and a message, plus a data part holding a source and a
 * title.
 */
namespace AgriIot.DataLogic
{
    /// <summary>
    /// 图片上传返回Model
    /// </summary>
    public class ImageFileModel
    {
        public int Code { get; set; }
        public string Msg { get; set; }
        public ImageData Data { get; set; }
    }

    public class ImageData
    {
        public string Src { get; set; }
        public string Title { get; set; }
    }
}
