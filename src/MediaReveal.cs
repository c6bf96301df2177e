/*
 * Reads media facts through a CHDX4MediaReveal and turns them into display strings and DVD list
 * rows. AnalyzeFile fills the public s-fields and lFileDuration, each number formatted with its
 * unit or left empty when the library reports zero. AnalyzeVideoDVD appends one row per DVD title
 * to the DVD list of a ctrlConvertVideo, followed by collapsed rows for its chapters, and NewItem
 * builds each row. All methods share the one cReveal instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using HDX4MediaRevealLib;
using MakeMe3D.VideoDVDListData;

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

        /// <summary>
        /// One CHDX4MediaReveal serves every call on this instance, and AnalyzeFile overwrites the
        /// public fields on each call, so they hold only the last file's values.
        /// </summary>
        private CHDX4MediaReveal cReveal = new CHDX4MediaReveal();

        public void AnalyzeFile(string sPath)
        {
            // Every output is cleared first, so a failed analysis leaves empty strings and zero
            // rather than the previous file's values.
            sFileDuration = sFileBitrate = sScreenSize = sFramerate = sChannels = sSampleRate = "";
            sVideoBitrate = sAudioBitrate = sMetaArtist = sMetaTitle = sMetaAlbum = sMetaComment = "";
            lFileDuration = 0;
            if (!cReveal.AnalyzeFile(sPath))
            {
                return;
            }

            // The cast drops the fraction, so 90.7 seconds becomes 90, which is shown as 00:01:30.
            lFileDuration = (long)cReveal.dDuration;
            sFileDuration = TimeSpan.FromSeconds(lFileDuration).ToString(@"hh\:mm\:ss");
            // Through WithUnit, a rate of 128 gives "128 kbps" and a rate of 0 gives an empty
            // string.
            sFileBitrate = WithUnit(cReveal.iBitrate, " kbps");
            sVideoBitrate = WithUnit(cReveal.iVideoBitrate, " kbps");
            sAudioBitrate = WithUnit(cReveal.iAudioBitrate, " kbps");
            // Channels carry no unit, so 2 becomes "2".
            sChannels = WithUnit(cReveal.iChannels, "");
            sSampleRate = WithUnit(cReveal.iSampleRate, " Hz");
            // Only the width is tested, and a positive width gives text such as "720 x 576".
            if (cReveal.iWidth > 0)
            {
                sScreenSize = cReveal.iWidth + " x " + cReveal.iHeight;
            }
            if (cReveal.dFrameRate > 0)
            {
                // The format "0.##" keeps up to two decimals and drops trailing zeros, so 23.976
                // gives "23.98 fps" and 25.0 gives "25 fps". The invariant culture keeps a dot as
                // the separator.
                sFramerate = cReveal.dFrameRate.ToString("0.##", CultureInfo.InvariantCulture) + " fps";
            }
            sMetaArtist = cReveal.sArtist;
            sMetaTitle = cReveal.sTitle;
            sMetaAlbum = cReveal.sAlbum;
            sMetaComment = cReveal.sComment;
        }

        public bool IsCSS(string sIfoPath)
        {
            return cReveal.IsCSS(sIfoPath);
        }

        public void AnalyzeVideoDVD(ctrlConvertVideo ctrl, string sIfoPath)
        {
            // Rows are appended to the list's existing collection, so rows from earlier calls
            // stay, and the view updates as each row is added.
            ObservableCollection<VideoDVDListItem> colItems = ctrl.listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>;
            foreach (CHDX4DVDTitle oTitle in cReveal.AnalyzeDVD(sIfoPath))
            {
                // chapter j of a title follows it directly, at the title's index + j + 1
                int iChapters = oTitle.aChapterStarts.Count > 1 ? oTitle.aChapterStarts.Count : 0;
                // A title with a single chapter start gets iChapters 0, so it has no "+" and no
                // chapter rows. With three starts, the title row is followed by three collapsed
                // rows, Chapter 1 to Chapter 3.
                VideoDVDListItem oItem = NewItem(sIfoPath, oTitle, "Title " + oTitle.iTitle, 0, oTitle.lDuration);
                oItem.iNumberOfChapters = iChapters;
                if (iChapters > 0)
                {
                    oItem.TitleNode = "+";
                }
                colItems.Add(oItem);
                for (int j = 0; j < iChapters; j++)
                {
                    // Names count chapters from 1 while j counts from 0. Start and duration are
                    // both read at index j.
                    oItem = NewItem(sIfoPath, oTitle, "Title " + oTitle.iTitle + " Chapter " + (j + 1), oTitle.aChapterStarts[j], oTitle.aChapterDurations[j]);
                    // The DVD list's row style binds each container's Visibility to this value, so
                    // these rows take no space until it changes.
                    oItem.Visibility = Visibility.Collapsed;
                    colItems.Add(oItem);
                }
            }
        }

        private static VideoDVDListItem NewItem(string sIfoPath, CHDX4DVDTitle oTitle, string sName, long lStart, long lLength)
        {
            VideoDVDListItem oItem = new VideoDVDListItem();
            oItem.FileLink = sIfoPath;
            oItem.FileName = sName;
            oItem.iTitle = oTitle.iTitle;
            oItem.lStartTime = lStart;
            oItem.lDuration = lLength;
            // -1 stands for no audio stream and for no subtitles
            oItem.ColLanguageIDs = oTitle.aAudioIDs.Count > 0 ? new List<int>(oTitle.aAudioIDs) : new List<int> { -1 };
            oItem.ColSubpictureIDs = new List<int> { -1 };
            // Subpicture IDs 3 and 5 give {-1, 3, 5}, so index 0 is always the -1 entry.
            oItem.ColSubpictureIDs.AddRange(oTitle.aSubpictureIDs);
            // Index 0 selects the first audio ID, or -1 when the title has none, together with the
            // leading -1 subpicture entry.
            oItem.iSelectedLanguage = 0;
            oItem.iSelectedSubpicture = 0;
            return oItem;
        }

        private static string WithUnit(int iValue, string sUnit)
        {
            // A zero or negative value gives an empty string instead of "0 kbps".
            return iValue > 0 ? iValue + sUnit : "";
        }
    }
}
