using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace MakeMe3D.VideoDVDListData
{
    /// <summary>
    /// One row of the DVD list: a title, or one chapter of the title above it. Times are in
    /// 100-ns units; a chapter's start lies within its title.
    /// </summary>
    public class VideoDVDListItem : INotifyPropertyChanged
    {
        private bool bIsSelected;
        private string sCutString;
        private string sCoverLink;
        private int iAngle;
        private string sAngleString;
        private string sTitleNode;
        private Visibility eVisibility = Visibility.Visible;

        public event PropertyChangedEventHandler PropertyChanged;

        public string FileName { get; set; }
        public string FileLink { get; set; }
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
        public double dCutStartPosition { get; set; }
        public double dCutStopPosition { get; set; }

        /// <summary>
        /// The length as shown in the list, e.g. "01:32:05".
        /// </summary>
        public string FileDuration
        {
            get { return new TimeSpan(lDuration).ToString(@"hh\:mm\:ss"); }
        }

        public bool IsSelected
        {
            get { return bIsSelected; }
            set { bIsSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public string CutString
        {
            get { return sCutString; }
            set { sCutString = value; OnPropertyChanged("CutString"); }
        }

        public string CoverLink
        {
            get { return sCoverLink; }
            set { sCoverLink = value; OnPropertyChanged("CoverLink"); }
        }

        public int Angle
        {
            get { return iAngle; }
            set { iAngle = value; OnPropertyChanged("Angle"); }
        }

        public string AngleString
        {
            get { return sAngleString; }
            set { sAngleString = value; OnPropertyChanged("AngleString"); }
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

        private void OnPropertyChanged(string sName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(sName));
            }
        }
    }
}
