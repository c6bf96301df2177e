/*
 * Base row for both list views. The five properties with backing fields assign the value and then
 * raise PropertyChanged with their own name, so a checkbox or cut column bound to them refreshes
 * in place. FileName, FileLink and the two cut positions are plain auto-properties.
 */
using System.ComponentModel;

namespace MakeMe3D
{
    /// <summary>
    /// What file rows and DVD rows share. The values shown while a row is visible raise
    /// PropertyChanged.
    /// </summary>
    public abstract class VideoListItem : INotifyPropertyChanged
    {
        private bool bIsSelected;
        private string sCutString;
        private string sCoverLink;
        private int iAngle;
        private string sAngleString;

        public event PropertyChangedEventHandler PropertyChanged;

        public string FileName { get; set; }
        public string FileLink { get; set; }
        public double dCutStartPosition { get; set; }
        public double dCutStopPosition { get; set; }

        public bool IsSelected
        {
            get { return bIsSelected; }
            // Every assignment raises the event, even when the value is unchanged. The list's
            // CheckBox column binds IsChecked two-way, so ticking a row writes back here.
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

        /// <summary>
        /// The name passed must match the property name exactly, because WPF bindings match on that
        /// string, and a misspelled name updates nothing.
        /// </summary>
        protected void OnPropertyChanged(string sName)
        {
            // With no subscriber the call does nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(sName));
            }
        }
    }
}
