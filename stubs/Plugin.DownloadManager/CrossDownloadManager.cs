// Stands in for Plugin.DownloadManager.CrossDownloadManager: downloads over HttpClient into the path that
// PathNameForDownloadedFile gives, and reports progress and the end through PropertyChanged on the UI thread.
// As Android's download manager does, TotalBytesExpected is -1 while the size is unknown.
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.DownloadManager.Abstractions;

namespace Plugin.DownloadManager
{
    public static class CrossDownloadManager
    {
        public static IDownloadManager Current { get; } = new HttpDownloadManager();
    }

    internal sealed class HttpDownloadManager : IDownloadManager
    {
        static readonly HttpClient s_http = new HttpClient();

        public Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }

        public IDownloadFile CreateDownloadFile(string url) => new DownloadFile(url);

        public void Start(IDownloadFile file)
        {
            var download = (DownloadFile)file;
            // There is no null check, so with PathNameForDownloadedFile unset this throws, where
            // the plugin falls back to a default download folder.
            var path = PathNameForDownloadedFile(file);
            download.Update(nameof(DownloadFile.Status), () => download.Status = DownloadFileStatus.RUNNING);
            Task.Run(() => Run(download, path));
        }

        static async Task Run(DownloadFile file, string path)
        {
            try
            {
                using (var response = await s_http.GetAsync(file.Url, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    var length = response.Content.Headers.ContentLength;
                    file.Update(nameof(DownloadFile.TotalBytesExpected), () => file.TotalBytesExpected = length ?? -1);
                    var folder = Path.GetDirectoryName(Path.GetFullPath(path));
                    Directory.CreateDirectory(folder);
                    using (var source = await response.Content.ReadAsStreamAsync())
                    using (var target = File.Create(path))
                    {
                        var buffer = new byte[81920];
                        long written = 0;
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await target.WriteAsync(buffer, 0, read);
                            written += read;
                            var now = written;
                            file.Update(nameof(DownloadFile.TotalBytesWritten), () => file.TotalBytesWritten = now);
                        }
                    }
                }
                file.Update(nameof(DownloadFile.Status), () => file.Status = DownloadFileStatus.COMPLETED);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("DownloadManager: " + file.Url + ": " + ex.Message);
                file.Update(nameof(DownloadFile.Status), () => file.Status = DownloadFileStatus.FAILED);
            }
        }
    }

    internal sealed class DownloadFile : IDownloadFile
    {
        public DownloadFile(string url)
        {
            Url = url;
        }

        public string Url { get; }

        public float TotalBytesExpected { get; set; }

        public float TotalBytesWritten { get; set; }

        public DownloadFileStatus Status { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Changes a property on the UI thread and tells the listeners.</summary>
        public void Update(string property, Action change)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                change();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
            });
        }
    }
}
