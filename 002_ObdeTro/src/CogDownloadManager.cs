using System;
using System.Net;
using System.IO;
using System.Threading;

namespace ObdeTro
{
    internal class CogDownloadManager
    {
        private string _Source; private string _Destination; private bool _Async;

        public bool Status { get; private set; }

        public string Error { get; private set; }

        public int ProgPercent { get; private set; }
        private string temppath = Path.GetTempPath();
        public event EventHandler DownloadComplete;
        public event EventHandler DownloadProgress;
        public EventWaitHandle WaitOnCompleted = new EventWaitHandle(false, EventResetMode.AutoReset);

        public CogDownloadManager(string psource, string pfilename, bool pdownload, bool pasync)
        {
            this.Status = false;
            _Source = psource;
            _Destination = Path.Combine(temppath, pfilename);
            _Async = pasync;

            if (pdownload) { Download(); }
        }

        public void Download()
        {
            try
            {
                WebClient client = new WebClient();
                client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(Completed);
                client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.ProgressChanged);
                client.DownloadFileAsync(new System.Uri(this._Source), this._Destination, this);
                if (!_Async)
                {
                    do { } while (!WaitOnCompleted.WaitOne(300));
                }
            }
            catch (Exception)
            {
            }
        }

        void Completed(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (!e.Cancelled)
            {
                if (e.Error != null)
                {
                    this.Error = e.Error.Message;
                }
            }
            this.Status = true;
            WaitOnCompleted.Set();
            if (DownloadComplete != null)
            {
                Thread.Sleep(200);
                this.DownloadComplete.Invoke(this, e);
            }
        }

        void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                ProgPercent = e.ProgressPercentage;
                if (DownloadProgress != null) { DownloadProgress.Invoke(this, null); }
            }
            catch (Exception) { }
        }
    }
}
