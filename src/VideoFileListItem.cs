using System;
using System.ComponentModel;

namespace MakeMe3D.VideoFileListData
{
    /// <summary>
    /// One row of the file list. The values shown while the row is visible raise PropertyChanged.
    /// </summary>
    public class VideoFileListItem : INotifyPropertyChanged
    {
        private bool bIsSelected;
        private string sCutString;
        private string sCoverLink;
        private int iAngle;
        private string sAngleString;

        public event PropertyChangedEventHandler PropertyChanged;

        public string FileName { get; set; }
        public string FileFormat { get; set; }
        public string FileLink { get; set; }
        public string FileDuration { get; set; }
        public string FileBitrate { get; set; }
        public string FileScreensize { get; set; }
        public string FileFramerate { get; set; }
        public string FileChannels { get; set; }
        public string FileSamplerate { get; set; }
        public string VideoRate { get; set; }
        public string AudioRate { get; set; }
        public string MetaArtist { get; set; }
        public string MetaTitle { get; set; }
        public string MetaAlbum { get; set; }
        public string MetaComment { get; set; }
        public bool IsSingleSelect { get; set; }
        public string FileSize { get; set; }
        public string FileDateLastChanged { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime WriteTime { get; set; }
        public DateTime AccessTime { get; set; }
        public double dCutStartPosition { get; set; }
        public double dCutStopPosition { get; set; }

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

        private void OnPropertyChanged(string sName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(sName));
            }
        }
    }
}
