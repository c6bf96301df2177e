using System;
using System.Collections.Generic;
using System.Windows;

namespace MakeMe3D.VideoDVDListData
{
    /// <summary>
    /// One row of the DVD list: a title, or one chapter of the title above it. Times are in
    /// 100-ns units; a chapter's start lies within its title.
    /// </summary>
    public class VideoDVDListItem : VideoListItem
    {
        private string sTitleNode;
        private Visibility eVisibility = Visibility.Visible;

        public int iTitle { get; set; }
        public int iNumberOfChapters { get; set; }
        public Int64 lStartTime { get; set; }
        public Int64 lDuration { get; set; }
        /// <summary>
        /// Stream ids; -1 stands for "none" and is skipped by the encoder and the player.
        /// </summary>
        public List<int> ColLanguageIDs { get; set; }
        public List<int> ColSubpictureIDs { get; set; }
        public int iSelectedLanguage { get; set; }
        public int iSelectedSubpicture { get; set; }

        /// <summary>
        /// The length as shown in the list, e.g. "01:32:05".
        /// </summary>
        public string FileDuration
        {
            get { return new TimeSpan(lDuration).ToString(@"hh\:mm\:ss"); }
        }

        public string TitleNode
        {
            get { return sTitleNode; }
            set { sTitleNode = value; OnPropertyChanged("TitleNode"); }
        }

        public Visibility Visibility
        {
            get { return eVisibility; }
            set { eVisibility = value; OnPropertyChanged("Visibility"); }
        }
    }
}
