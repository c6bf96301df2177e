/*
 * Rethemes the video conversion control's icons to match the chosen anaglyph mode, refreshes the
 * preview player and its info text when the 3D controls change, and adds video files to the file
 * list with metadata and optional thumbnails. Slider mouse release, arrow-key release and flip
 * toggles each call EnhanceInformation and then EnhancePlayer, and both return until
 * bAppInitialized is set. EnhancePlayer works on the file list or the DVD list, chosen by
 * eSourceType, and reopens the preview for the single selected item. Files enter through
 * btnOpenFile_Click or OpenCmdFile, both via addVideoFile, which also sets eSourceType to file,
 * and CountItems then updates the count text. Localized texts are read from MakeMe3D.xml in the
 * application base directory each time they are needed.
 */
using HDX4MediaConverter2;
using HDX4MediaRevealLib;
using HDX4VideoExplorer;
using System;
using System.Collections.Generic;
using System.Resources;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Xml;
using System.Windows.Interop;

namespace MakeMe3D
{
    public partial class ctrlConvertVideo : UserControl
    {
        // events 
        #region event triggered overwrites

        public void Switch3DIcons()
        {
            // IsChecked is a nullable bool, so only an explicit false takes this branch and
            // restores the plain images. A null state falls through to the mode checks below. This
            // branch and the final else set the same plain images and blue volume brushes.
            if (mainWindow.ucSettings.checkBoxIcons.IsChecked == false)
            {
                mainWindow.headerLogo.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/header_logo.png"));
                icon3D_flip.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/3d_lr.png"));
                icon3D_file.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/movie.png"));
                icon3D_folder.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/folder3_movie.png"));
                icon3D_dvd.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/cd.png"));
                icon3D_bright_min.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/bright_minus.png"));
                icon3D_bright_max.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/bright_plus.png"));
                icon3D_depth_min.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/bring_back.png"));
                icon3D_depth_max.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/bring_front.png"));
                icon3D_frame_min.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/view_normal.png"));
                icon3D_frame_max.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/view_split.png"));
                icon3D_start.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/refresh.png"));

                iconCutPlayer.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/playerCut.png"));
                iconCapturePlayer.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/playerCapture.png"));
                iconPlayerPause.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/pausePlayer.png"));
                iconPlayerPlay.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/playPlayer.png"));
                iconPlayerStop.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/stopPlayer.png"));

                // FindResource searches this control's tree and then the application resources,
                // and throws if the key is not found, so these brush keys must be defined there.
                volSlider.Background = (Brush)this.FindResource("volSliderRectFillBrushBlue");
                volSlider.BorderBrush = (Brush)this.FindResource("volSliderRectStrokeBrushBlue"); 
                // Returning here skips the mode lookup, so with icons turned off the combo
                // selection is never read.
                return;
            }

            // This requires a selected combo3DMode item whose Tag holds an EBEPF3DMode value.
            // Green-magenta uses the _gm images, red-cyan uses _rc and yellow-blue uses _yb.
            if ((EBEPF3DMode)((ucComboItem)combo3DMode.Items[combo3DMode.SelectedIndex]).Tag == EBEPF3DMode.BEPF_ANG_GREEN_MAGENTA)
            {
                // Each anaglyph branch replaces the same twelve Main images, including the logo in
                // the main window. It does so by putting its mode suffix before .png.
                mainWindow.headerLogo.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/header_logo_gm.png"));
                icon3D_flip.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/3d_lr_gm.png"));
                icon3D_file.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/movie_gm.png"));
                icon3D_folder.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/folder3_movie_gm.png"));
                icon3D_dvd.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/cd_gm.png"));
                icon3D_bright_min.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/bright_minus_gm.png"));
                icon3D_bright_max.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/bright_plus_gm.png"));
                icon3D_depth_min.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/bring_back_gm.png"));
                icon3D_depth_max.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/bring_front_gm.png"));
                icon3D_frame_min.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/view_normal_gm.png"));
                icon3D_frame_max.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/view_split_gm.png"));
                icon3D_start.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/refresh_gm.png"));

                // In every anaglyph branch, cut and capture use the shared _gray images, while
                // pause, play and stop use the images for that mode.
                iconCutPlayer.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/playerCut_gray.png"));
                iconCapturePlayer.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/playerCapture_gray.png"));
                iconPlayerPause.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/pausePlayer_gm.png"));
                iconPlayerPlay.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/playPlayer_gm.png"));
                iconPlayerStop.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/stopPlayer_gm.png"));

                // All three anaglyph modes share the gray volume slider brushes; only the plain
                // theme uses blue.
                volSlider.Background = (Brush)this.FindResource("volSliderRectFillBrushGray");
                volSlider.BorderBrush = (Brush)this.FindResource("volSliderRectStrokeBrushGray");

                return;
            }
            else if ((EBEPF3DMode)((ucComboItem)combo3DMode.Items[combo3DMode.SelectedIndex]).Tag == EBEPF3DMode.BEPF_ANG_RED_CYAN)
            {
                mainWindow.headerLogo.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/header_logo_rc.png"));
                icon3D_flip.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/3d_lr_rc.png"));
                icon3D_file.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/movie_rc.png"));
                icon3D_folder.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/folder3_movie_rc.png"));
                icon3D_dvd.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/cd_rc.png"));
                icon3D_bright_min.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/bright_minus_rc.png"));
                icon3D_bright_max.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/bright_plus_rc.png"));
                icon3D_depth_min.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/bring_back_rc.png"));
                icon3D_depth_max.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/bring_front_rc.png"));
                icon3D_frame_min.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/view_normal_rc.png"));
                icon3D_frame_max.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/view_split_rc.png"));
                icon3D_start.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/refresh_rc.png"));

                iconCutPlayer.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/playerCut_gray.png"));
                iconCapturePlayer.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/playerCapture_gray.png"));
                iconPlayerPause.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/pausePlayer_rc.png"));
                iconPlayerPlay.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/playPlayer_rc.png"));
                iconPlayerStop.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/stopPlayer_rc.png"));

                volSlider.Background = (Brush)this.FindResource("volSliderRectFillBrushGray");
                volSlider.BorderBrush = (Brush)this.FindResource("volSliderRectStrokeBrushGray");

                return;
            }
            else if ((EBEPF3DMode)((ucComboItem)combo3DMode.Items[combo3DMode.SelectedIndex]).Tag == EBEPF3DMode.BEPF_ANG_YELLOW_BLUE)
            {
                mainWindow.headerLogo.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/header_logo_yb.png"));
                icon3D_flip.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/3d_lr_yb.png"));
                icon3D_file.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/movie_yb.png"));
                icon3D_folder.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/folder3_movie_yb.png"));
                icon3D_dvd.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/cd_yb.png"));
                icon3D_bright_min.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/bright_minus_yb.png"));
                icon3D_bright_max.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/bright_plus_yb.png"));
                icon3D_depth_min.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/bring_back_yb.png"));
                icon3D_depth_max.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/bring_front_yb.png"));
                icon3D_frame_min.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/view_normal_yb.png"));
                icon3D_frame_max.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/view_split_yb.png"));
                icon3D_start.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/refresh_yb.png"));

                iconCutPlayer.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/playerCut_gray.png"));
                iconCapturePlayer.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/playerCapture_gray.png"));
                iconPlayerPause.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/pausePlayer_yb.png"));
                iconPlayerPlay.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/playPlayer_yb.png"));
                iconPlayerStop.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/stopPlayer_yb.png"));

                volSlider.Background = (Brush)this.FindResource("volSliderRectFillBrushGray");
                volSlider.BorderBrush = (Brush)this.FindResource("volSliderRectStrokeBrushGray");

                return;
            }
            else
            {
                // Any mode value other than the three anaglyph ones gets the same plain images as
                // when icons are switched off.
                mainWindow.headerLogo.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/header_logo.png"));
                icon3D_flip.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/3d_lr.png"));
                icon3D_file.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/movie.png"));
                icon3D_folder.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/folder3_movie.png"));
                icon3D_dvd.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/cd.png"));
                icon3D_bright_min.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/bright_minus.png"));
                icon3D_bright_max.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/bright_plus.png"));
                icon3D_depth_min.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/bring_back.png"));
                icon3D_depth_max.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/bring_front.png"));
                icon3D_frame_min.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/view_normal.png"));
                icon3D_frame_max.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/view_split.png"));
                icon3D_start.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/refresh.png"));

                iconCutPlayer.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/playerCut.png"));
                iconCapturePlayer.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/playerCapture.png"));
                iconPlayerPause.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/pausePlayer.png"));
                iconPlayerPlay.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/playPlayer.png"));
                iconPlayerStop.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Player/stopPlayer.png"));

                volSlider.Background = (Brush)this.FindResource("volSliderRectFillBrushBlue");
                volSlider.BorderBrush = (Brush)this.FindResource("volSliderRectStrokeBrushBlue");
                return;
            }
        }

        private void slider3D_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // ValueChanged is left empty and the refresh runs on button release, so a mouse drag
            // reopens the preview once, when the thumb is let go, not at every value in between.
            // The info text is updated first, then the player.
            EnhanceInformation();
            EnhancePlayer();
        }

        private void slider3D_ValueChanged(object sender, RoutedEventArgs e)
        {
        }

        private void slider3D_KeyUp(object sender, KeyEventArgs e)
        {
            // Only arrow-key releases trigger a refresh; any other key returns without touching
            // the info text or the player.
            if (e.Key != Key.Up && e.Key != Key.Left && e.Key != Key.Right && e.Key != Key.Down)
                return;

            EnhanceInformation();
            EnhancePlayer();
        }

        private void check3DFlip_Checked(object sender, RoutedEventArgs e)
        {
            // Checking and unchecking the flip box run the same refresh, so the player is reopened
            // whichever way the box is toggled.
            EnhanceInformation();
            EnhancePlayer();
        }

        private void check3DFlip_Unchecked(object sender, RoutedEventArgs e)
        {
            EnhanceInformation();
            EnhancePlayer();
        }

        
        #endregion

        #region custom functions

        private void EnhanceInformation()
        {
            // Before bAppInitialized is set this does nothing, so events fired during startup
            // neither read the XML nor write the tab texts.
            if (!bAppInitialized) return;

            XmlElement rootElement = null;
            try
            {
                string sAppPath;
                // The label texts are reloaded from MakeMe3D.xml on each call. If loading fails,
                // the exception is swallowed and rootElement stays null.
                sAppPath = AppDomain.CurrentDomain.BaseDirectory;
                sAppPath += "MakeMe3D.xml";

                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(sAppPath);
                rootElement = xDoc.DocumentElement;                
            }
            catch (Exception ex)
            {
            }

            string infoText = null;
            try
            {
                // With a null rootElement or a missing attribute, a dereference throws inside this
                // try, and infoText stays null.
                XmlNode attBrightness = rootElement.SelectSingleNode("/MakeMe3D/Input3D/@INFO_BRIGHTNESS");
                XmlNode attDepth = rootElement.SelectSingleNode("/MakeMe3D/Input3D/@INFO_DEPTH_EFFECT");
                XmlNode attFrames = rootElement.SelectSingleNode("/MakeMe3D/Input3D/@INFO_FRAME_OFFSET");

                // Example: with labels A, B and C and slider values 50, 20 and 3, the text is "A
                // 50%, B 20%, C 3 ". The frame offset has no percent sign, and the text ends with
                // a space. The sliders' double values are turned into text as they stand.
                infoText = attBrightness.Value + " " + slider3Dbrightness.Value + "%, " + attDepth.Value + " " + slider3Ddepth.Value + "%, " + attFrames.Value + " " + slider3Dframes.Value + " ";
            }
            catch (Exception ex) { }

            try
            {
                // Both tab texts are set in one try. If SelectedItem is null, the dereference
                // throws and neither text is updated. A null infoText is written to the optimize
                // tab as is.
                txtTabView.Text = ((ucComboItem)combo3DMode.SelectedItem).cbText.Text;
                txtTabOptimize.Text = infoText;
            }
            catch (Exception ex) { }
        }

        private void EnhancePlayer()
        {
            // Rebuilds the preview for the selected item so it reflects the current settings. It
            // records the play state and position, closes the player and reopens the same source,
            // then restores the position and playback.
            if (!bAppInitialized) return;
            bool bEnhance = false;
            int iEnhance = 0;
            bool bAutoColor = false;

            // The bEnhance, iEnhance and bAutoColor values are always passed as false, 0 and false
            // for both sources.
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                // An empty list leaves the player as it is.
                if (listViewVideoFiles.Items.Count <= 0) return;

                // in case no item is selected in listview, return
                if (listViewVideoFiles.SelectedIndex < 0 ||
                    listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count) return;

                // get listview item count
                int iItemCount = listViewVideoFiles.Items.Count;
                if (iItemCount == 0) return;

                // get selected items
                int iSelCount = listViewVideoFiles.SelectedItems.Count;
                // With more than one item selected the player is left unchanged, so the refresh
                // applies only to a single selection.
                if (iSelCount > 1) return;

                // get active selected item
                int iSelectedIndex = listViewVideoFiles.SelectedIndex;

                ObservableCollection<VideoFileListData.VideoFileListItem> videoList = listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>;
                // get selected video item
                VideoFileListData.VideoFileListItem oItem = videoList[iSelectedIndex];

                // State and position are read before ClosePlayerWindow so they describe the
                // session being replaced and can be applied to the new one.
                controlMiniPlayer.ePLAY_STATE currentState = ctrlPreviewPlayer.GetState();
                double currentPosition = ctrlPreviewPlayer.GetCurrentPosition();

                ctrlPreviewPlayer.ClosePlayerWindow();
                // The file is reopened with its own name, path and Angle and with the preview
                // profile chosen in settings. The enhancement arguments are the fixed values set
                // at the top.
                ctrlPreviewPlayer.miniPlayer_OpenFile(oItem.FileName, oItem.FileLink, bEnhance, iEnhance, bAutoColor, oItem.Angle, mainWindow.ucSettings.sPreviewProfileLink);

                // When the selection flag is set, the old position belongs to a different item. It
                // is not applied, and the flag is cleared, so the next refresh of this item
                // restores the position again.
                if (!bFILESelectionChanged)
                {
                    ctrlPreviewPlayer.SetCurrentPosition(currentPosition);
                }
                else
                    bFILESelectionChanged = false;

                // Playback is resumed through the player's play button handler, called with null
                // arguments, only when the old session was playing. Otherwise no play call is
                // made.
                if (currentState == controlMiniPlayer.ePLAY_STATE.PLAY_STATE_PLAY)
                    ctrlPreviewPlayer.btnPlayerPlay_Click(null, null);

            }
            else
            {
                // The DVD branch follows the same steps as the file branch, using listViewVideoDVD
                // and its item type.
                if (listViewVideoDVD.Items.Count <= 0) return;

                // in case no item is selected in listview, return
                if (listViewVideoDVD.SelectedIndex < 0 ||
                    listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count) return;

                // get listview item count
                int iItemCount = listViewVideoDVD.Items.Count;
                if (iItemCount == 0) return;

                // get selected items
                int iSelCount = listViewVideoDVD.SelectedItems.Count;
                if (iSelCount > 1) return;

                // get active selected item
                int iSelectedIndex = listViewVideoDVD.SelectedIndex;

                ObservableCollection<VideoDVDListData.VideoDVDListItem> videoList = listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>;
                // get selected video item
                VideoDVDListData.VideoDVDListItem oItem = videoList[iSelectedIndex];

                controlMiniPlayer.ePLAY_STATE currentState = ctrlPreviewPlayer.GetState();
                double currentPosition = ctrlPreviewPlayer.GetCurrentPosition();

                ctrlPreviewPlayer.ClosePlayerWindow();
                // The DVD is reopened at the item's title, with the language and subpicture IDs
                // picked from its collections by the selected indices. lStartTime is divided by
                // TicksPerSecond (10,000,000), so 50,000,000 ticks becomes a start of 5 seconds.
                ctrlPreviewPlayer.miniPlayer_OpenDVD(oItem.FileLink, oItem.iTitle, oItem.ColLanguageIDs[oItem.iSelectedLanguage], oItem.ColSubpictureIDs[oItem.iSelectedSubpicture], oItem.lStartTime / TimeSpan.TicksPerSecond, bEnhance, iEnhance, bAutoColor, oItem.Angle, mainWindow.ucSettings.sPreviewProfileLink);

                // The same position rule as for files applies here, using the DVD selection flag.
                if (!bDVDSelectionChanged)
                {
                    ctrlPreviewPlayer.SetCurrentPosition(currentPosition);
                }
                else
                    bDVDSelectionChanged = false;

                if (currentState == controlMiniPlayer.ePLAY_STATE.PLAY_STATE_PLAY)
                    ctrlPreviewPlayer.btnPlayerPlay_Click(null, null);
            }
        }

        #endregion


        #region custom helper functions

        private VideoFileListData.VideoFileListItem addVideoFile(string sInputFile)
        {
            // Adding a file switches the control to file source, even when the item is then
            // rejected as a .mov.
            eSourceType = eSOURCE_TYPE.SOURCE_TYPE_FILE;

            // create new list entry, extract infos
            VideoFileListData.VideoFileListItem newItem = new VideoFileListData.VideoFileListItem();

            // file name
            String sTmpName = sInputFile.Remove(0, sInputFile.LastIndexOf("\\") + 1);
            // For "C:\Videos\clip.final.mp4" this yields "clip.final", and the next step yields
            // format "MP4". A name without a dot is kept whole and has no format.
            int iDot = sTmpName.LastIndexOf(".");
            if (iDot >= 0)
            {
                sTmpName = sTmpName.Remove(iDot);
            }
            // If the path has no backslash, LastIndexOf returns -1 and Remove(0, 0) keeps the
            // whole input as the name.
            newItem.FileName = sTmpName;

            // file format
            String sTmpFormat = (iDot >= 0) ? sInputFile.Remove(0, sInputFile.LastIndexOf(".") + 1) : "";
            // The format is cut from the full input after its last dot. iDot has already shown
            // that the name itself contains a dot, so this is the same extension, upper-cased for
            // display.
            newItem.FileFormat = sTmpFormat.ToUpper();

            // check file, if .mov file without quicktime installed
            if (sTmpFormat.ToLower() == "mov" && mainWindow.g_bIsWindows7 == false && mainWindow.g_bQTFound == false)
            {
                // display error message, quit function
                string sAppPath;
                // A .mov is rejected only when g_bIsWindows7 and g_bQTFound are both false. The
                // message text comes from MakeMe3D.xml. A load failure here is not caught and
                // passes to the caller.
                sAppPath = AppDomain.CurrentDomain.BaseDirectory;
                sAppPath += "MakeMe3D.xml";

                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(sAppPath);
                XmlElement rootElement = xDoc.DocumentElement;                                
                XmlNode attMessage = rootElement.SelectSingleNode("/MakeMe3D/Messages/@TXT_NO_QT");

                wndMessage msgBoxError = new wndMessage(attMessage.Value);
                msgBoxError.Show();

                // Returning null tells callers to skip the file; both callers here add only
                // non-null items.
                return null;
            }

            // path
            newItem.FileLink = sInputFile;
            newItem.IsSelected = true;

            // analyze file infos
            cMedia.AnalyzeFile(sInputFile);

            // complete with windows file infos
            newItem.FileDuration = cMedia.sFileDuration;
            // These values are copied from the shared cMedia object, so the copy must follow
            // AnalyzeFile for this same path.
            newItem.FileBitrate = cMedia.sFileBitrate;
            newItem.FileScreensize = cMedia.sScreenSize;
            newItem.FileFramerate = cMedia.sFramerate;
            newItem.FileChannels = cMedia.sChannels;
            newItem.FileSamplerate = cMedia.sSampleRate;
            newItem.VideoRate = cMedia.sVideoBitrate;
            newItem.AudioRate = cMedia.sAudioBitrate;
            newItem.MetaArtist = cMedia.sMetaArtist;
            newItem.MetaTitle = cMedia.sMetaTitle;
            newItem.MetaAlbum = cMedia.sMetaAlbum;
            newItem.MetaComment = cMedia.sMetaComment;
            newItem.IsSingleSelect = false;

            FileInfo fInfo = new FileInfo(sInputFile);

            // size
            long lFileBytes = fInfo.Length;
            // Integer division by 1024 truncates: 1,500 bytes shows "1 KB", and any file under
            // 1,024 bytes shows "0 KB".
            lFileBytes = lFileBytes / 1024;
            newItem.FileSize = lFileBytes.ToString() + " KB";
            // ToShortDateString uses the current culture's short date pattern.
            newItem.FileDateLastChanged = fInfo.LastWriteTime.ToShortDateString();

            newItem.CreateTime = fInfo.CreationTime;
            newItem.WriteTime = fInfo.LastWriteTime;
            newItem.AccessTime = fInfo.LastAccessTime;
            // A new item starts unrotated and uncut, shown as "0°" and "-".
            newItem.Angle = 0;
            newItem.AngleString = "0°";

            newItem.CutString = "-";

            try
            {
                // The placeholder cover is set first, so the item has a cover whether or not
                // thumbnails are enabled and whether or not extraction succeeds.
                newItem.CoverLink = "Images\\Main\\no_preview.png";
            }
            catch (Exception ex)
            { }
            // IsChecked is compared with true, so a null checkbox state counts as off.
            if (mainWindow.ucSettings.checkBoxThumbs.IsChecked == true)
            {
                try
                {
                    // get filename
                    string sRandomName = System.IO.Path.GetRandomFileName();
                    // Appending .jpg to a random file name gives each thumbnail its own file.
                    // sThumbPath is joined by plain concatenation, so it must end with a directory
                    // separator.
                    sRandomName += ".jpg";

                    String sTmpThumbs = sThumbPath + sRandomName;

                    // shot thumbnails
                    VideoThumbnail thumbExtractor = new VideoThumbnail();
                    double time_offset = 0;

                    // The slider value is used as the capture time only when the file's duration
                    // is larger. For example, with a duration of 5 and a slider value of 10, the
                    // offset stays 0 and the frame is taken from the start.
                    if (cMedia.lFileDuration > mainWindow.ucSettings.thumbSlider.Value)
                        time_offset = mainWindow.ucSettings.thumbSlider.Value;

                    IHDX4Thumbnail outBuffer;
                    thumbExtractor.GetThumbnail(sInputFile, time_offset, out outBuffer);

                    int iImageWidth = -100;
                    outBuffer.GetImageWeight(out iImageWidth);

                    // The thumbnail is saved as a JPEG at the generated path, which then becomes
                    // the cover.
                    outBuffer.Save(sTmpThumbs, EHDX4DSBCImageFileFormat.H4DS_BCImageFile_jpg, 90);

                    newItem.CoverLink = sTmpThumbs;
                }
                catch (Exception ex2)
                {
                    // Any failure during extraction or saving restores the placeholder cover, so
                    // the file is still added, just without a thumbnail.
                    try
                    {
                        newItem.CoverLink = "Images\\Main\\no_preview.png";
                    }
                    catch (Exception ex)
                    { }
                }
            }

            return newItem;
        }

        private void CountItems()
        {
            if (listViewVideoFiles.Items.Count < 0)
                return;

            // Writes the current number of list entries to the count text.
            txtTabImageCount.Text = listViewVideoFiles.Items.Count.ToString();
        }

        public void OpenCmdFile(String path)
        {
            // add files to listview
            VideoFileListData.VideoFileListItem itemVideoFileList = addVideoFile(path);
            // A rejected file is not added, but the count is still refreshed and index 0 is still
            // selected.
            if (itemVideoFileList != null)
            {
                ObservableCollection<VideoFileListData.VideoFileListItem> videoList = listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>;
                videoList.Add(itemVideoFileList);
            }

            // update media count
            CountItems();

            // select first item
            listViewVideoFiles.SelectedIndex = 0;
        }

        public void btnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            // Uses the Windows Forms open dialog with multiple selection and the standard filter.
            // Cancelling returns before any state changes.
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();

            ofd.Multiselect = true;
            ofd.Filter = stdFileFilter;

            if (ofd.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
            // The source type becomes file only after the dialog succeeds. CleanUpPlayer runs only
            // when the DVD list was visible, that is, when switching over from the DVD source.
            eSourceType = eSOURCE_TYPE.SOURCE_TYPE_FILE;

            // clean up player
            if (listViewVideoDVD.Visibility == Visibility.Visible)
            CleanUpPlayer();

            // change visibility
            listViewVideoFiles.Visibility = Visibility.Visible;
            listViewVideoDVD.Visibility = Visibility.Hidden;

            {
                        // The loading message text comes from MakeMe3D.xml. If loading fails, the
                        // exception leaves this handler before any file is added.
                        string sAppPath;
                        sAppPath = AppDomain.CurrentDomain.BaseDirectory;
                        sAppPath += "MakeMe3D.xml";

                        XmlDocument xDoc = new XmlDocument();
                        xDoc.Load(sAppPath);
                        XmlElement rootElement = xDoc.DocumentElement;
                        XmlNode attMessage = rootElement.SelectSingleNode("/MakeMe3D/Messages/@TXT_LOADING_FILES");
                             
                        wndMessage msgBoxLoading = new wndMessage(attMessage.Value);
                        // The loading window has no buttons; the code itself closes it after all
                        // files are processed.
                        msgBoxLoading.HideButtons();    
                msgBoxLoading.Show();

                    // add files to listview
                    foreach (string sourceFile in ofd.FileNames)
                    {
                        // Files are analyzed one after another in the dialog's order. Each
                        // rejected .mov shows its own message and is skipped.
                        VideoFileListData.VideoFileListItem itemVideoFileList = addVideoFile(sourceFile);

                        if (itemVideoFileList != null)
                        {
                            ObservableCollection<VideoFileListData.VideoFileListItem> videoList = listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>;
                            videoList.Add(itemVideoFileList);
                        }
                    }

                    // update media count
                    CountItems();

                    // After the loading window closes, index 0 is selected only when nothing is
                    // selected, so files appended to a list keep the existing selection.
                    msgBoxLoading.Close(); 
            }
            // select first item
            if (listViewVideoFiles.SelectedIndex < 0)
                listViewVideoFiles.SelectedIndex = 0;
        }

        #endregion

    }
}
