/*
 * Both methods create a new CHDX4VideoExplorer for each call and pass its bool result and
 * thumbnail straight through, so no explorer state carries over between calls.
 */
using System;
using HDX4VideoExplorer;

namespace MakeMe3D
{
    public class VideoThumbnail
    {
        public bool GetThumbnail(string sFile, double dOffset, out IHDX4Thumbnail oThumbnail)
        {
            return new CHDX4VideoExplorer().GetThumbnail(sFile, dOffset, out oThumbnail);
        }

        public bool GetThumbnailDVD(string sIfoPath, int iTitle, double dOffset, out IHDX4Thumbnail oThumbnail)
        {
            return new CHDX4VideoExplorer().GetThumbnailDVD(sIfoPath, iTitle, dOffset, out oThumbnail);
        }
    }
}
