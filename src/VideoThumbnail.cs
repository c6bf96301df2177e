using System;
using HDX4VideoExplorer;

namespace MakeMe3D
{
    public class VideoThumbnail
    {
        public bool GetThumbnail(string sFile, double dOffset, out IHDX4Thumbnail oThumbnail)
        {
            oThumbnail = null;
            return false;
        }

        public bool GetThumbnailDVD(string sIfoPath, int iTitle, double dOffset, out IHDX4Thumbnail oThumbnail)
        {
            oThumbnail = null;
            return false;
        }
    }
}
