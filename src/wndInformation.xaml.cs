/*
 * Copies a row's FileName and FileLink into the name and path boxes and joins its other fields
 * into one multi-line summary text, all once, when the window is constructed.
 */
using System.Windows;
using MakeMe3D.VideoDVDListData;
using MakeMe3D.VideoFileListData;

namespace MakeMe3D
{
    /// <summary>
    /// Shows the name, path and information fields of a file row or, when that is null, of a DVD
    /// row.
    /// </summary>
    public partial class wndInformation : Window
    {
        public wndInformation(VideoFileListItem fileItem, VideoDVDListItem dvdItem)
        {
            // This must come first, because txtName, txtPath and txtInfo are assigned by the
            // XAML-generated InitializeComponent and are null until it runs.
            this.InitializeComponent();
            if (fileItem != null)
            {
                txtName.Text = fileItem.FileName;
                txtPath.Text = fileItem.FileLink;
                // Each label starts on its own line through "\n", and a null field concatenates as
                // an empty string, so its label stays with nothing after it.
                txtInfo.Text = "Format: " + fileItem.FileFormat + "\nDuration: " + fileItem.FileDuration + "\nSize: " + fileItem.FileSize
                    + "\nLast changed: " + fileItem.FileDateLastChanged + "\nBitrate: " + fileItem.FileBitrate
                    + "\nVideo: " + fileItem.FileScreensize + ", " + fileItem.FileFramerate + ", " + fileItem.VideoRate
                    + "\nAudio: " + fileItem.FileChannels + ", " + fileItem.FileSamplerate + ", " + fileItem.AudioRate
                    + "\nArtist: " + fileItem.MetaArtist + "\nTitle: " + fileItem.MetaTitle + "\nAlbum: " + fileItem.MetaAlbum
                    + "\nComment: " + fileItem.MetaComment + "\nCut: " + fileItem.CutString;
            }
            else
            {
                txtName.Text = dvdItem.FileName;
                txtPath.Text = dvdItem.FileLink;
                // For a DVD row only the title number, chapter count, duration and cut are listed,
                // each on its own line.
                txtInfo.Text = "Title: " + dvdItem.iTitle + "\nChapters: " + dvdItem.iNumberOfChapters + "\nDuration: " + dvdItem.FileDuration
                    + "\nCut: " + dvdItem.CutString;
            }
        }
    }
}
