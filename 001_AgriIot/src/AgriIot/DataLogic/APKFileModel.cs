/*
 * Plain data holder for an upload reply: a success flag, a status number, a message, a file name
 * and a code.
 */
namespace AgriIot.DataLogic
{
    public class APKFileModel
    {
        //上传是否成功
        public bool success { get; set; }
        public int status { get; set; }
        public string message { get; set; }
        public string filename { get; set; }
        public string code { get; set; }
    }
}
