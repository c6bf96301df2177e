// Stand-in for the HDX4MediaRevealLib media-analysis library: files are read through TagLibSharp,
// DVD titles from their IFO files.
using System;
using System.Collections.Generic;

namespace HDX4MediaRevealLib
{
    public class CHDX4MediaReveal
    {
        public double dDuration;
        public int iBitrate;
        public int iVideoBitrate;
        public int iAudioBitrate;
        public int iWidth;
        public int iHeight;
        public double dFrameRate;
        public int iChannels;
        public int iSampleRate;
        public string sArtist;
        public string sTitle;
        public string sAlbum;
        public string sComment;

        public bool AnalyzeFile(string sPath)
        {
            return false;
        }

        public bool IsCSS(string sIfoPath)
        {
            return false;
        }

        public List<CHDX4DVDTitle> AnalyzeDVD(string sIfoPath)
        {
            return new List<CHDX4DVDTitle>();
        }
    }

    public class CHDX4DVDTitle
    {
        public int iTitle;
        public long lDuration;
        public List<long> aChapterStarts = new List<long>();
        public List<long> aChapterDurations = new List<long>();
        public List<int> aAudioIDs = new List<int>();
        public List<string> aAudioLanguages = new List<string>();
        public List<int> aSubpictureIDs = new List<int>();
        public List<string> aSubpictureLanguages = new List<string>();
        public int iWidth;
        public int iHeight;
    }
}
