/*
 * Downloads one file asynchronously to a ".download" temp path next to its target, reports
 * progress through the downloader service, and moves the file into place only when the transfer
 * ended without error and its length matches any known size. The completion handler sets the
 * caller's AutoResetEvent on every outcome, so a caller can block on it. A two-second timer
 * cancels the transfer once no progress event has arrived for 60 seconds. DownLoadFailed and
 * IsDownLoaded are the outcome flags shared by the handlers and the timer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using GarlaRia.Models;
using GarlaRia.Services;

namespace GarlaRia.Controls
{
    public class FileDownloader
    {
        /// <summary>
        /// Kilobytes per second averaged since the start; for example, 2,048,000 bytes after 4
        /// seconds gives 500.
        /// </summary>
        public long Speed { get; set; }
        public bool DownLoadFailed = false;
        public bool IsDownLoaded = false;

        public AutoResetEvent AutoResetResult;
        /// <summary>
        /// Ticks every 2 seconds to run the stall check in OnTimedEvent.
        /// </summary>
        public System.Timers.Timer StallTimer = new System.Timers.Timer(2000);

        /// <summary>
        /// Reset by each progress event; the stall check measures the 60-second gap from here.
        /// </summary>
        private DateTime LastTimeFileChecked = DateTime.Now;

        private WebClient Web;

        public void Download(AutoResetEvent result, FileGame file, DownloaderService downloader)
        {
            string directory = new FileInfo(file.PathLocal).DirectoryName;
            // The folder must exist before WebClient can write the temp file into it.
            if (!Directory.Exists(directory)) { Directory.CreateDirectory(directory); }

            string tempPath = file.PathLocal + ".download";

            AutoResetResult = result;
            StallTimer.Elapsed += OnTimedEvent;
            StallTimer.AutoReset = true;
            StallTimer.Enabled = true;

            Stopwatch speed = new Stopwatch();
            Web = new WebClient();
            Web.Proxy = null;

            try
            {
                // A leftover temp file from an earlier attempt is removed, and any failure to do
                // so is ignored.
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }
            catch { }

            Web.DownloadProgressChanged += delegate (object o, System.Net.DownloadProgressChangedEventArgs oe)
            {
                LastTimeFileChecked = DateTime.Now;

                // Returns 0 at the first instant, so there is no division by zero.
                Speed = speed.Elapsed.TotalSeconds <= 0
                    ? 0
                    : (long)(oe.BytesReceived / 1024.0 / speed.Elapsed.TotalSeconds);

                downloader.ReportSmallFileProgress(file, oe.BytesReceived, oe.TotalBytesToReceive, Speed);
            };

            Web.DownloadFileCompleted += delegate (object o, System.ComponentModel.AsyncCompletedEventArgs oe)
            {
                try
                {
                    if (oe.Cancelled || oe.Error != null)
                    {
                        DownLoadFailed = true;
                        SafeDelete(tempPath);
                    }
                    else
                    {
                        long actualTmpSize = File.Exists(tempPath) ? new FileInfo(tempPath).Length : 0;
                        // A size of 0 or less skips this check, so a file of any length is
                        // accepted.
                        if (file.Size > 0 && actualTmpSize != file.Size)
                        {
                            DownLoadFailed = true;
                            SafeDelete(tempPath);
                        }
                        else
                        {
                            // The old target is removed first because File.Move throws when the
                            // destination already exists.
                            SafeDelete(file.PathLocal);
                            File.Move(tempPath, file.PathLocal);
                            IsDownLoaded = true;
                            // A final report with the full size takes the progress to 100%.
                            downloader.ReportSmallFileProgress(file, file.Size, file.Size, Speed);
                        }
                    }
                }
                catch
                {
                    DownLoadFailed = true;
                    SafeDelete(tempPath);
                }

                Task.Delay(10).Wait();
                Web.Dispose();
                // Runs after every branch, including caught exceptions, so the waiting caller is
                // always released.
                result.Set();
            };

            speed.Start();
            Web.DownloadFileAsync(file.PathRemote, tempPath);
        }

        private void OnTimedEvent(object sender, ElapsedEventArgs e)
        {
            if (IsDownLoaded || DownLoadFailed || Web == null)
            {
                return;
            }

            // Cancelling makes WebClient raise DownloadFileCompleted with Cancelled set, and that
            // handler then deletes the temp file.
            if (DateTime.Now > LastTimeFileChecked.AddSeconds(60))
            {
                try { Web.CancelAsync(); } catch { }
                DownLoadFailed = true;
            }
        }

        private static void SafeDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch { }
        }
    }
}
