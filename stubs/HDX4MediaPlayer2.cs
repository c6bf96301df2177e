// Stand-in for the HDX4MediaPlayer2 player library (a renderer): it draws nothing and ignores the
// window, size, full-screen and volume calls. It reads the source and part from the converter
// job, takes the duration and frame size from the media analysis, runs the position with the
// clock and gives blank snapshots.
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;
using HDX4MediaRevealLib;

namespace HDX4MediaPlayer2
{
    public enum EBEFullScreenMode
    {
        _EBE_MODE_DIRECT,
        _EBE_MODE_SCALED
    }

    public delegate void OnStopEventHandler();

    public class HDX4MediaPlayer2Impl
    {
        public event OnStopEventHandler OnStop;

        private double dDuration;
        private int iWidth;
        private int iHeight;
        private double dStartPosition;
        private Stopwatch oClock = new Stopwatch();
        private Timer oEndTimer;
        private SynchronizationContext oContext;

        public void SetVideoWindow(int hWnd)
        {
        }

        /// <summary>
        /// Opens the source of a converter job; the part it selects becomes the playing range.
        /// </summary>
        public void Open(string sJobXml)
        {
            Close();
            XElement xJob = XElement.Parse(sJobXml);
            XElement xSource = xJob.Element("Source");
            CHDX4MediaReveal oReveal = new CHDX4MediaReveal();
            if ((string)xSource.Attribute("type") == "dvd")
            {
                CHDX4DVDTitle oTitle = oReveal.AnalyzeDVD((string)xSource.Attribute("path")).First(t => t.iTitle == (int)xSource.Attribute("title"));
                dDuration = oTitle.lDuration / 10000000.0;
                iWidth = oTitle.iWidth;
                iHeight = oTitle.iHeight;
            }
            else
            {
                if (!oReveal.AnalyzeFile((string)xSource.Attribute("path")))
                {
                    throw new COMException("The source cannot be read.");
                }
                dDuration = oReveal.dDuration;
                iWidth = oReveal.iWidth;
                iHeight = oReveal.iHeight;
            }
            XElement xPart = xJob.Element("Part");
            if (xPart != null && (double)xPart.Attribute("stop") > (double)xPart.Attribute("start"))
            {
                dDuration = Math.Min(dDuration, (double)xPart.Attribute("stop")) - (double)xPart.Attribute("start");
            }
            if (iWidth <= 0 || iHeight <= 0)
            {
                iWidth = 320;
                iHeight = 240;
            }
        }

        public void Play()
        {
            if (GetPosition() >= dDuration)
            {
                SetPlayPosition(0);
            }
            oContext = SynchronizationContext.Current ?? new SynchronizationContext();
            oClock.Start();
            oEndTimer = new Timer(OnEndTimer, null, TimeSpan.FromSeconds(dDuration - GetPosition()), TimeSpan.FromMilliseconds(-1));
        }

        public void Pause()
        {
            dStartPosition = GetPosition();
            oClock.Reset();
            StopEndTimer();
        }

        public void Stop()
        {
            dStartPosition = 0;
            oClock.Reset();
            StopEndTimer();
        }

        public void Close()
        {
            Stop();
            dDuration = 0;
        }

        public void SwitchIntoFullScreen(int iMode, int hWnd)
        {
        }

        public void GetPlayDuration(out double dSeconds)
        {
            dSeconds = dDuration;
        }

        public void GetPlayPosition(out double dSeconds)
        {
            dSeconds = GetPosition();
        }

        public void SetPlayPosition(double dSeconds)
        {
            bool bPlaying = oClock.IsRunning;
            Pause();
            dStartPosition = Math.Max(0, Math.Min(dSeconds, dDuration));
            if (bPlaying)
            {
                Play();
            }
        }

        public void SetVolume(int iHundredthsDecibel)
        {
        }

        public void SetWindowSize(int iNewWidth, int iNewHeight)
        {
        }

        public void GetSnapshotInfo(out int iNumBytes, out int iSnapWidth, out int iSnapHeight, out int iStride, out int iXOffset, out int iBitCount)
        {
            iSnapWidth = iWidth;
            iSnapHeight = iHeight;
            iBitCount = 32;
            iStride = iWidth * 4;
            iNumBytes = iStride * iHeight;
            iXOffset = 0;
        }

        /// <summary>
        /// Writes a blank (black) frame at the given address, row by row with the given stride.
        /// </summary>
        public void GetSnapshot(int iBuffer, int iSnapWidth, int iSnapHeight, int iStride)
        {
            byte[] aRow = new byte[Math.Min(iSnapWidth * 4, Math.Abs(iStride))];
            for (int y = 0; y < iSnapHeight; y++)
            {
                Marshal.Copy(aRow, 0, new IntPtr((long)iBuffer + (long)y * iStride), aRow.Length);
            }
        }

        private double GetPosition()
        {
            return Math.Min(dStartPosition + oClock.Elapsed.TotalSeconds, dDuration);
        }

        private void StopEndTimer()
        {
            if (oEndTimer != null)
            {
                oEndTimer.Dispose();
                oEndTimer = null;
            }
        }

        private void OnEndTimer(object oState)
        {
            oContext.Post(delegate
            {
                if (oClock.IsRunning && GetPosition() >= dDuration)
                {
                    Pause();
                    if (OnStop != null)
                    {
                        OnStop();
                    }
                }
            }, null);
        }
    }
}
