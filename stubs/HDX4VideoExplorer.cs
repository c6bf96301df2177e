// Stand-in for the HDX4VideoExplorer thumbnail library (a frame grabber): a thumbnail is a blank
// image of the video's frame size.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using HDX4MediaRevealLib;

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
            CHDX4MediaReveal oReveal = new CHDX4MediaReveal();
            oReveal.AnalyzeFile(sFile);
            return MakeThumbnail(oReveal.iWidth, oReveal.iHeight, out oThumbnail);
        }

        public bool GetThumbnailDVD(string sIfoPath, int iTitle, double dOffset, out IHDX4Thumbnail oThumbnail)
        {
            CHDX4DVDTitle oTitle = new CHDX4MediaReveal().AnalyzeDVD(sIfoPath).Find(t => t.iTitle == iTitle);
            return MakeThumbnail(oTitle == null ? 0 : oTitle.iWidth, oTitle == null ? 0 : oTitle.iHeight, out oThumbnail);
        }

        // a source that cannot be read has no frame size
        private static bool MakeThumbnail(int iWidth, int iHeight, out IHDX4Thumbnail oThumbnail)
        {
            oThumbnail = iWidth > 0 && iHeight > 0 ? new CBlankThumbnail(iWidth, iHeight) : null;
            return oThumbnail != null;
        }
    }

    internal class CBlankThumbnail : IHDX4Thumbnail
    {
        private int iFrameWidth;
        private int iFrameHeight;

        public CBlankThumbnail(int iWidth, int iHeight)
        {
            iFrameWidth = iWidth;
            iFrameHeight = iHeight;
        }

        public void GetImageWeight(out int iWidth)
        {
            iWidth = iFrameWidth;
        }

        public void Save(string sPath, EHDX4DSBCImageFileFormat eFormat, int iQuality)
        {
            using (Bitmap oBitmap = new Bitmap(iFrameWidth, iFrameHeight))
            {
                using (Graphics oGraphics = Graphics.FromImage(oBitmap))
                {
                    oGraphics.Clear(Color.Black);
                }
                ImageCodecInfo oJpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                EncoderParameters oParams = new EncoderParameters(1);
                oParams.Param[0] = new EncoderParameter(Encoder.Quality, (long)iQuality);
                oBitmap.Save(sPath, oJpeg, oParams);
            }
        }
    }
}
