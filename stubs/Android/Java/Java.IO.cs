// Stands in for Java.IO.File of Mono.Android: a path on the stand-in phone's disk.
namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// Unlike Java, GetFullPath also resolves . and .. segments in the path.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

        public bool Delete()
        {
            if (System.IO.File.Exists(Path))
                System.IO.File.Delete(Path);
            else if (System.IO.Directory.Exists(Path) && System.IO.Directory.GetFileSystemEntries(Path).Length == 0)
                System.IO.Directory.Delete(Path);
            else
                return false;
            return true;
        }
    }
}
