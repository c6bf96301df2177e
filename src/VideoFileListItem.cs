/*
 * Holds the display strings of a file row as plain auto-properties that raise no PropertyChanged,
 * so a value changed after the row is shown does not reach the list, unlike the inherited
 * IsSelected, CutString and CoverLink. The Name, Format, Duration and Size columns bind FileName,
 * FileFormat, FileDuration and FileSize by name, so renaming a property empties its column without
 * any error.
 */
using System;

namespace MakeMe3D.VideoFileListData
{
    /// <summary>
    /// One row of the file list.
    /// </summary>
    public class VideoFileListItem : VideoListItem
    {
        public string FileFormat { get; set; }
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
    }
}
