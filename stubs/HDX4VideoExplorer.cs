// Stand-in for the HDX4VideoExplorer thumbnail library (a frame grabber): a thumbnail is a blank
// image of the video's frame size.
using System;

namespace HDX4VideoExplorer
{
    public enum EHDX4DSBCImageFileFormat
    {
        H4DS_BCImageFile_jpg
    }

    public interface IHDX4Thumbnail
    {
        void GetImageWeight(out int iWidth);
        void Save(string sPath, EHDX4DSBCImageFileFormat eFormat, int iQuality);
    }

    public class CHDX4VideoExplorer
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
