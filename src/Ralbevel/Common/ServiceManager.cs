/*
 * Runs notifier lookups one at a time on a background worker and opens a web window for each
 * returned address that starts with http or ftp. The three Check methods go through RunService,
 * which starts the worker or, if it is busy, queues the request type unless that type is already
 * waiting. Each completion shows its window and then starts the next waiting request. Init
 * supplies the day limits that every lookup passes to a new RegSys.
 */
namespace Ralbevel.Common
{
    using MakeMe3D;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Text.RegularExpressions;
    using System.Windows;

    internal class ServiceManager
    {
        private RegSys mainRegSys;
        private int maxDemoDays;
        private int maxTrialDays;
        private BackgroundWorker requestBackgroundWorker = new BackgroundWorker();
        /// <summary>
        /// Holds boxed NotifierType values; Contains compares them with Equals, so each type waits
        /// at most once.
        /// </summary>
        private Queue requestQueue = new Queue();

        /// <summary>
        /// The private constructor makes this the only instance, so all callers share one worker
        /// and one queue.
        /// </summary>
        public static readonly ServiceManager Instance = new ServiceManager();

        private ServiceManager()
        {
            requestBackgroundWorker.DoWork += new DoWorkEventHandler(this.requestBackgroundWorker_DoWork);
            requestBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.requestBackgroundWorker_RunWorkerCompleted);
        }

        public void CheckForPlugin()
        {
            this.RunService(RegSys.NotifierType.PLUGIN);
        }

        public void CheckForService()
        {
            this.RunService(RegSys.NotifierType.SERVICE);
        }

        public void CheckForUpgrade()
        {
            this.RunService(RegSys.NotifierType.UPGRADE);
        }

        /// <summary>
        /// Only stores the limits and always returns true; a lookup started before Init passes 0
        /// for both.
        /// </summary>
        public bool Init(int iMaxDemoDays, int iMaxTrialDays)
        {
            this.maxDemoDays = iMaxDemoDays;
            this.maxTrialDays = iMaxTrialDays;
            return true;
        }

        /// <summary>
        /// For example, while a SERVICE lookup runs, two UPGRADE requests queue a single UPGRADE; a
        /// SERVICE request is also queued, because only waiting entries are checked, not the
        /// running one.
        /// </summary>
        public void RunService(RegSys.NotifierType type)
        {
            if (this.requestBackgroundWorker.IsBusy)
            {
                if (!this.requestQueue.Contains(type))
                {
                    this.requestQueue.Enqueue(type);
                }
            }
            else
            {
                this.requestBackgroundWorker.RunWorkerAsync(type);
            }
        }

        private void requestBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // A new RegSys is created for each lookup and disposed when the lookup ends.
            using (this.mainRegSys = new RegSys(this.maxDemoDays, this.maxTrialDays))
            {
                // A type outside these three cases leaves Result null, so no window opens.
                switch (((RegSys.NotifierType) e.Argument))
                {
                    case RegSys.NotifierType.SERVICE:
                        e.Result = this.mainRegSys.ServiceNotifierUrl;
                        break;

                    case RegSys.NotifierType.UPGRADE:
                        e.Result = this.mainRegSys.UpgradeNotifierUrl;
                        break;

                    case RegSys.NotifierType.PLUGIN:
                        e.Result = this.mainRegSys.PluginNotifierUrl;
                        break;
                }
            }
        }

        private void requestBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Exception error = e.Error;
            // Result rethrows the error of a failed request, so a failed request shows no window.
            string url = (error == null) ? e.Result as string : null;
            // Only values starting with http or ftp open a window, and https values pass as well;
            // null and empty results are skipped.
            if (!string.IsNullOrEmpty(url) && (url.StartsWith("http") || url.StartsWith("ftp")))
            {
                new WebWindow().ShowDialog(url);
            }
            // Waiting requests run in the order they arrived. The next one starts only after any
            // dialog for the previous one has closed. A request started while the dialog was open
            // may still be running; its own completion then starts the next one.
            if (this.requestQueue.Count > 0 && !this.requestBackgroundWorker.IsBusy)
            {
                this.requestBackgroundWorker.RunWorkerAsync(this.requestQueue.Dequeue());
            }
        }
    }
    internal class ServiceWindow : Window
    {
        public ServiceWindow(string sURL)
        {
            // The pattern needs the URL to end with a dot, digits and .html; for a URL ending in
            // page.42.html, group 1 is 42.
            Match match = Regex.Match(sURL, @"\.(\d+)\.html$");
            if (match.Success)
            {
                int.Parse(match.Groups[1].Value);
            }
        }
    }
}
