// Stand-in for the HDX4MediaRevealLib media-analysis library: files are read through TagLibSharp,
// DVD titles from their IFO files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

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
            dDuration = dFrameRate = 0;
            iBitrate = iVideoBitrate = iAudioBitrate = iWidth = iHeight = iChannels = iSampleRate = 0;
            sArtist = sTitle = sAlbum = sComment = "";
            TagLib.File oFile;
            try
            {
                // QuickTime and 3GPP files are the MP4 container under other extensions.
                string sExtension = Path.GetExtension(sPath).ToLowerInvariant();
                if (sExtension == ".mov" || sExtension == ".3gp" || sExtension == ".3g2")
                {
                    oFile = TagLib.File.Create(sPath, "taglib/mp4", TagLib.ReadStyle.Average);
                }
                else
                {
                    oFile = TagLib.File.Create(sPath);
                }
            }
            catch (Exception)
            {
                return false;
            }
            using (oFile)
            {
                dDuration = oFile.Properties.Duration.TotalSeconds;
                iAudioBitrate = oFile.Properties.AudioBitrate;
                iChannels = oFile.Properties.AudioChannels;
                iSampleRate = oFile.Properties.AudioSampleRate;
                iWidth = oFile.Properties.VideoWidth;
                iHeight = oFile.Properties.VideoHeight;
                sArtist = oFile.Tag.JoinedPerformers ?? "";
                sTitle = oFile.Tag.Title ?? "";
                sAlbum = oFile.Tag.Album ?? "";
                sComment = oFile.Tag.Comment ?? "";
                dFrameRate = ReadFrameRate(sPath, oFile is TagLib.Mpeg4.File);
            }
            if (dDuration > 0)
            {
                iBitrate = (int)(new FileInfo(sPath).Length * 8 / dDuration / 1000);
            }
            iVideoBitrate = Math.Max(0, iBitrate - iAudioBitrate);
            return true;
        }

        public bool IsCSS(string sIfoPath)
        {
            byte[] aPack = new byte[2048];
            foreach (string sVob in Directory.GetFiles(Path.GetDirectoryName(sIfoPath), "VTS_??_1.VOB"))
            {
                try
                {
                    using (FileStream oStream = File.OpenRead(sVob))
                    {
                        // the first sectors of a title set hold enough video and audio packs to tell
                        for (int iSector = 0; iSector < 1024 && oStream.Read(aPack, 0, 2048) == 2048; iSector++)
                        {
                            if (BE(aPack, 0, 4) != 0x1BA)
                            {
                                continue;
                            }
                            int iPos = 14 + (aPack[13] & 7);
                            while (iPos + 7 <= 2048 && BE(aPack, iPos, 3) == 1)
                            {
                                // system header, padding and private stream 2 have no scrambling bits
                                int iStream = aPack[iPos + 3];
                                if (iStream != 0xBB && iStream != 0xBE && iStream != 0xBF && (aPack[iPos + 6] & 0x30) != 0)
                                {
                                    return true;
                                }
                                iPos += 6 + (int)BE(aPack, iPos + 4, 2);
                            }
                        }
                    }
                }
                catch (IOException)
                {
                    // a drive refuses to read scrambled sectors before authentication
                    return true;
                }
            }
            return false;
        }

        public List<CHDX4DVDTitle> AnalyzeDVD(string sIfoPath)
        {
            List<CHDX4DVDTitle> aTitles = new List<CHDX4DVDTitle>();
            try
            {
                // TT_SRPT: per title 12 bytes with the chapter count, VTS number and title within the VTS
                byte[] aVmg = File.ReadAllBytes(sIfoPath);
                int iSrpt = (int)BE(aVmg, 0xC4, 4) * 2048;
                int iCount = (int)BE(aVmg, iSrpt, 2);
                for (int i = 0; i < iCount; i++)
                {
                    int iEntry = iSrpt + 8 + i * 12;
                    aTitles.Add(ReadTitle(Path.GetDirectoryName(sIfoPath), i + 1, (int)BE(aVmg, iEntry + 2, 2), aVmg[iEntry + 6], aVmg[iEntry + 7]));
                }
            }
            catch (Exception)
            {
                // a damaged disc gives the titles read so far
            }
            return aTitles;
        }

        private static CHDX4DVDTitle ReadTitle(string sFolder, int iTitle, int iChapters, int iVts, int iVtsTitle)
        {
            byte[] a = File.ReadAllBytes(Path.Combine(sFolder, string.Format("VTS_{0:00}_0.IFO", iVts)));
            CHDX4DVDTitle oTitle = new CHDX4DVDTitle();
            oTitle.iTitle = iTitle;

            // video attributes: bits 5-4 of the first byte NTSC/PAL, bits 5-3 of the second the picture size
            int iLines = (a[0x200] & 0x30) == 0x10 ? 576 : 480;
            int iSize = (a[0x201] >> 3) & 3;
            oTitle.iWidth = iSize == 0 ? 720 : iSize == 1 ? 704 : 352;
            oTitle.iHeight = iSize == 3 ? iLines / 2 : iLines;
            // the title set's audio and subpicture stream counts
            for (int i = 0; i < BE(a, 0x202, 2); i++)
            {
                oTitle.aAudioIDs.Add(i);
            }
            for (int i = 0; i < BE(a, 0x254, 2); i++)
            {
                oTitle.aSubpictureIDs.Add(i);
            }

            // the title's chapters as (program chain, program) pairs; the first chapter's chain is the title's
            int iPtt = (int)BE(a, 0xC8, 4) * 2048;
            int iPttList = iPtt + (int)BE(a, iPtt + 8 + (iVtsTitle - 1) * 4, 4);
            int iPgcn = (int)BE(a, iPttList, 2);
            int iPgci = (int)BE(a, 0xCC, 4) * 2048;
            int iPgc = iPgci + (int)BE(a, iPgci + 8 + (iPgcn - 1) * 8 + 4, 4);
            oTitle.lDuration = Ticks(a, iPgc + 4);
            int iPrograms = a[iPgc + 2];
            int iCells = a[iPgc + 3];
            int iMap = iPgc + (int)BE(a, iPgc + 0xE6, 2);
            int iPlayback = iPgc + (int)BE(a, iPgc + 0xE8, 2);
            for (int j = 0; j < iChapters && BE(a, iPttList + j * 4, 2) == iPgcn; j++)
            {
                int iProgram = (int)BE(a, iPttList + j * 4 + 2, 2);
                int iFirstCell = a[iMap + iProgram - 1];
                int iNextCell = iProgram < iPrograms ? a[iMap + iProgram] : iCells + 1;
                long lStart = 0;
                long lLength = 0;
                for (int iCell = 1; iCell < iNextCell; iCell++)
                {
                    // 24 bytes per cell; of an angle block only the first cell counts
                    int iPos = iPlayback + (iCell - 1) * 24;
                    if ((a[iPos] & 0x30) == 0x10 && (a[iPos] & 0xC0) != 0x40)
                    {
                        continue;
                    }
                    if (iCell < iFirstCell)
                    {
                        lStart += Ticks(a, iPos + 4);
                    }
                    else
                    {
                        lLength += Ticks(a, iPos + 4);
                    }
                }
                oTitle.aChapterStarts.Add(lStart);
                oTitle.aChapterDurations.Add(lLength);
            }
            return oTitle;
        }

        // BCD hours, minutes, seconds and frames; bits 7-6 of the frame byte: 01 = 25 fps, 11 = 29.97 fps
        private static long Ticks(byte[] a, int iPos)
        {
            long lSeconds = Bcd(a[iPos]) * 3600 + Bcd(a[iPos + 1]) * 60 + Bcd(a[iPos + 2]);
            return lSeconds * 10000000 + Bcd(a[iPos + 3] & 0x3F) * ((a[iPos + 3] >> 6) == 1 ? 400000L : 333667L);
        }

        private static int Bcd(int iValue)
        {
            return (iValue >> 4) * 10 + (iValue & 0xF);
        }

        // an AVI gives the frame rate in its main header, an MP4 through its video track's sample table
        private static double ReadFrameRate(string sPath, bool bMp4)
        {
            try
            {
                using (FileStream oStream = File.OpenRead(sPath))
                {
                    byte[] aHead = Read(oStream, 36);
                    if (Encoding.ASCII.GetString(aHead, 0, 4) == "RIFF" && Encoding.ASCII.GetString(aHead, 24, 4) == "avih")
                    {
                        uint uMicroseconds = BitConverter.ToUInt32(aHead, 32);
                        return uMicroseconds > 0 ? 1000000.0 / uMicroseconds : 0;
                    }
                    return bMp4 ? ReadMp4FrameRate(oStream) : 0;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        // walks the boxes, entering the containers down to the sample tables
        private static double ReadMp4FrameRate(FileStream oStream)
        {
            long lTimescale = 0;
            bool bVideo = false;
            oStream.Position = 0;
            while (oStream.Position + 8 <= oStream.Length)
            {
                long lStart = oStream.Position;
                byte[] aBox = Read(oStream, 32);
                long lSize = BE(aBox, 0, 4);
                string sType = Encoding.ASCII.GetString(aBox, 4, 4);
                int iHeader = 8;
                if (lSize == 1)
                {
                    lSize = BE(aBox, 8, 8);
                    iHeader = 16;
                }
                else if (lSize == 0)
                {
                    lSize = oStream.Length - lStart;
                }
                if (lSize < iHeader)
                {
                    break;
                }
                oStream.Position = lStart + lSize;
                switch (sType)
                {
                    case "trak":
                        lTimescale = 0;
                        bVideo = false;
                        oStream.Position = lStart + iHeader;
                        break;
                    case "moov":
                    case "mdia":
                    case "minf":
                    case "stbl":
                        oStream.Position = lStart + iHeader;
                        break;
                    case "mdhd":
                        // version 1 has 64-bit creation and modification times
                        lTimescale = BE(aBox, aBox[8] == 1 ? 28 : 20, 4);
                        break;
                    case "hdlr":
                        bVideo = Encoding.ASCII.GetString(aBox, 16, 4) == "vide";
                        break;
                    case "stts":
                        if (bVideo && lTimescale > 0)
                        {
                            // entries of sample count and sample duration
                            long lEntries = BE(aBox, 12, 4);
                            oStream.Position = lStart + 16;
                            byte[] aTable = Read(oStream, (int)lEntries * 8);
                            long lSamples = 0;
                            long lTicks = 0;
                            for (int i = 0; i < lEntries; i++)
                            {
                                lSamples += BE(aTable, i * 8, 4);
                                lTicks += BE(aTable, i * 8, 4) * BE(aTable, i * 8 + 4, 4);
                            }
                            return lTicks > 0 ? (double)lTimescale * lSamples / lTicks : 0;
                        }
                        break;
                }
            }
            return 0;
        }

        private static byte[] Read(Stream oStream, int iCount)
        {
            byte[] a = new byte[iCount];
            oStream.Read(a, 0, iCount);
            return a;
        }

        // big-endian
        private static long BE(byte[] a, int iPos, int iLength)
        {
            long lValue = 0;
            for (int i = 0; i < iLength; i++)
            {
                lValue = (lValue << 8) | a[iPos + i];
            }
            return lValue;
        }
    }

    public class CHDX4DVDTitle
    {
        public int iTitle;
        public long lDuration;
        public List<long> aChapterStarts = new List<long>();
        public List<long> aChapterDurations = new List<long>();
        public List<int> aAudioIDs = new List<int>();
        public List<int> aSubpictureIDs = new List<int>();
        public int iWidth;
        public int iHeight;
    }
}
