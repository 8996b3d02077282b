// Stands in for Plugin.DownloadManager.Abstractions: the download manager and download file as the app uses them.
using System;
using System.ComponentModel;

namespace Plugin.DownloadManager.Abstractions
{
    public enum DownloadFileStatus
    {
        RUNNING,
        COMPLETED,
        FAILED,
    }

    public interface IDownloadFile : INotifyPropertyChanged
    {
        float TotalBytesExpected { get; }

        float TotalBytesWritten { get; }

        DownloadFileStatus Status { get; }
    }

    public interface IDownloadManager
    {
        /// <summary>Gives the local path each file is saved to.</summary>
        Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }

        IDownloadFile CreateDownloadFile(string url);

        void Start(IDownloadFile file);
    }
}
