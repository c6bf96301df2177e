using System;

namespace MakeMe3D
{
    public class MediaReveal
    {
        public string sFileDuration;
        public string sFileBitrate;
        public string sScreenSize;
        public string sFramerate;
        public string sChannels;
        public string sSampleRate;
        public string sVideoBitrate;
        public string sAudioBitrate;
        public string sMetaArtist;
        public string sMetaTitle;
        public string sMetaAlbum;
        public string sMetaComment;
        public long lFileDuration;

        public void AnalyzeFile(string sPath)
        {
        }

        public bool IsCSS(string sIfoPath)
        {
            return false;
        }

        public void AnalyzeVideoDVD(ctrlConvertVideo ctrl, string sIfoPath)
        {
        }
    }
}
