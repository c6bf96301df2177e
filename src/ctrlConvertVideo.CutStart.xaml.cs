/*
 * Handles three jobs for the video conversion control: saving screenshots from the preview player,
 * editing the cut range of the selected list item, and starting and finishing a batch conversion.
 * The source type picks either the file list or the DVD list, and in both cases the selected item
 * is read from ItemsSource as an ObservableCollection indexed by SelectedIndex. The set, save and
 * reset buttons and CalculateValues share the cut positions dStartPosition, dStopPosition and
 * dDuration. btnStart_Click validates the input, counts the selected items and resets the shared
 * progress state, then calls ConvertFileList. That method queues the next selected item on
 * cEncoder, or finishes the batch when none remain. UI texts come from an XML file in the
 * application base directory, which is loaded again each time it is needed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Windows.Input;
using System.Windows.Forms;
using MakeMe3D.VideoFileListData;
using MakeMe3D.VideoDVDListData;
using HDX4MediaConverter2;

namespace MakeMe3D
{
    /// <summary>
    /// Interaction logic for ctrlConvertVideo.xaml
    /// </summary>

    public partial class ctrlConvertVideo : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Uses the selected item's FileName as the default save name and asks for a jpg path. It
        /// shows a message without buttons while it captures, then picks an output name that does
        /// not clash with existing files and takes a single shot or a series, depending on the
        /// settings radio. It returns silently if the list is empty, nothing or more than one item
        /// is selected, or the dialog is cancelled.
        /// </summary>
        private void btnCapture_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfdDialog = new SaveFileDialog();

            string vfName = "";
            
            // Any source type other than file is handled through the DVD list.
            if ( eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE )
            {
                if (listViewVideoFiles.Items.Count <= 0)
                {
                    return;
                }

                if (listViewVideoFiles.SelectedIndex < 0 ||
                    listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
                {
                    return;
                }

                int iCount = listViewVideoFiles.Items.Count;
                if (iCount == 0)
                {
                    return;
                }

                int iItemCount = listViewVideoFiles.SelectedItems.Count;

                // actually only reply to one item selection
                // may be extended to do batch conversion for all selected items.
                if (iItemCount > 1)
                {
                    return;
                }

                int iItemIndex = listViewVideoFiles.SelectedIndex;

                // SelectedIndex is applied directly to the source collection, so this relies on
                // the list showing its items in the same order as ItemsSource.
                var videos = listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>;
                VideoFileListItem tempVF = videos[iItemIndex];

                vfName = tempVF.FileName;
            }
            else
            {
                if (listViewVideoDVD.Items.Count <= 0)
                {
                    return;
                }

                if (listViewVideoDVD.SelectedIndex < 0 ||
                    listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count)
                {
                    return;
                }

                int iCount = listViewVideoDVD.Items.Count;
                if (iCount == 0)
                {
                    return;
                }

                int iItemCount = listViewVideoDVD.SelectedItems.Count;

                // actually only reply to one item selection
                // may be extended to do batch conversion for all selected items.
                if (iItemCount > 1)
                {
                    return;
                }

                int iItemIndex = listViewVideoDVD.SelectedIndex;

                var videos = listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>;
                VideoDVDListItem tempVF = videos[iItemIndex];

                vfName = tempVF.FileName;
            }


            // The dialog opens with the video's name filled in and only offers jpg files.
            sfdDialog.FileName = vfName;
            sfdDialog.DefaultExt = "jpg";
            sfdDialog.Filter = "(*.jpg)|*.jpg";

            DialogResult result = sfdDialog.ShowDialog();
            if (result != DialogResult.OK)
            {
                // dialog was aborted
                return;
            }

            // The path is built by plain string concatenation, so it depends on the base directory
            // ending with a separator.
            string sXMLPath = System.AppDomain.CurrentDomain.BaseDirectory;
            sXMLPath = sXMLPath + "MakeMe3D.xml";
            XmlDocument doc = new XmlDocument();
            // With no resolver, no external DTDs or entities are fetched while the file loads.
            doc.XmlResolver = null;
            doc.Load(sXMLPath);

            //XMLGlobals - UI Texts
            XmlElement root = doc.DocumentElement;
            // The XML must contain this attribute. Its text becomes the wait message.
            XmlNode node = root.SelectSingleNode("/MakeMe3D/Messages/@TXT_CREATE_SCREENSHOTS");
            // Show is modeless, so the captures below run while the message is on screen. It is
            // closed at the end of the method.
            wndMessage lblMsg = new wndMessage(node.Value);
            lblMsg.HideButtons();
            lblMsg.Show();

            // IsChecked is a nullable bool, so an unset radio counts as false and leads to the
            // series branch.
            if (mainWindow.ucSettings.radioScrSingle.IsChecked == true)
            {
                // Every ".jpg" in the chosen path is removed, so "C:\shots\clip.jpg" becomes
                // "C:\shots\clip".
                string baseName = sfdDialog.FileName.Replace(".jpg", "");
                string tryName = baseName;
                string tryPart1 = baseName + " MakeMe3D.jpg";
                FileInfo fi = new FileInfo(tryPart1);
                int iCount = 0;
                // Probes numbered names until one is free. If "clip <suffix>.jpg" exists, it tries
                // "clip 1 <suffix>.jpg", then "clip 2 …", and keeps tryName as "clip 1.jpg" and so
                // on. CreateSingleScreenshot rebuilds exactly the probed name from tryName.
                while (fi.Exists == true)
                {
                    iCount++;
                    tryPart1 = baseName + " " + iCount + " MakeMe3D.jpg";
                    fi = new FileInfo(tryPart1);

                    tryName = baseName + " " + iCount + ".jpg";
                }

                CreateSingleScreenshot(tryName);
            }
            else
            {
                string baseName = sfdDialog.FileName.Replace(".jpg", "");
                string tryName = baseName;
                // Only the first frame's name of a series is checked. For example, if "clip 0001
                // <suffix>.jpg" exists, the next try is "clip (1) 0001 <suffix>.jpg". Later frame
                // numbers are not probed.
                string tryPart1 = baseName + " 0001 MakeMe3D.jpg";
                FileInfo fi = new FileInfo(tryPart1);
                int iCount = 0;
                while (fi.Exists == true)
                {
                    iCount++;
                    tryPart1 = baseName + " (" + iCount + ") 0001 MakeMe3D.jpg";
                    fi = new FileInfo(tryPart1);

                    tryName = baseName + " (" + iCount + ").jpg";
                }

                // tryName is "clip (n).jpg" here, and CreateScreenshots inserts the four-digit
                // frame number before the suffix.
                CreateScreenshots(tryName);
            }

            // Runs once all captures have returned, because the capture calls run synchronously on
            // this thread.
            lblMsg.Close();
        }

        /// <summary>
        /// Captures the player's current frame into outname with ".jpg" replaced by the suffix and
        /// extension. Any exception from the player is caught and dropped, so the caller learns
        /// nothing about success.
        /// </summary>
        private void CreateSingleScreenshot(string outname)
        {
            ctrlPreviewPlayer.GetCurrentPosition();
            try
            {
                string tryName = outname.Replace(".jpg", "");
                tryName = tryName + " MakeMe3D.jpg";
                ctrlPreviewPlayer.PlayerCapture(tryName);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Steps through the video at a fixed interval taken from the settings slider and captures
        /// one frame per step. Duration and interval are truncated to int. The slider must not go
        /// below 1, because an interval of 0 would make the loop bound divide by zero.
        /// </summary>
        private void CreateScreenshots(string outname)
        {
            ctrlPreviewPlayer.GetCurrentPosition();
            int iDuration = (int)ctrlPreviewPlayer.GetCurrentDuration();
            int iInterval = (int)mainWindow.ucSettings.sliderScreenshot.Value;

            // Frames are taken at i × interval for i from 1 to duration / interval. For example,
            // duration 125.7 and interval 30 give 125 / 30 = 4, so captures happen at 30, 60, 90
            // and 120. Position 0 is never captured.
            for (int i = 1; i <= (iDuration / iInterval); i++)
            {
                ctrlPreviewPlayer.SetCurrentPosition(i * iInterval);

                try
                {
                    string tryName = outname.Replace(".jpg", "");
                    // {0:0000} pads to four digits, so 7 becomes "0007". Numbers above 9999 simply
                    // grow to five digits.
                    tryName = tryName + " " + String.Format("{0:0000}", i) + " MakeMe3D.jpg";
                    ctrlPreviewPlayer.PlayerCapture(tryName);
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Forwards to the menu handler for the current source type with null sender and args, so
        /// those handlers must not depend on them.
        /// </summary>
        public void btnCut_Click(object sender, RoutedEventArgs e)
        {
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                menuCut_Click(null, null);
            }
            else
            {
                menuCutDVDItem_Click(null, null);
            }
        }

        private void volSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // The slider value is truncated to int before it reaches the player. A player
                // error leaves the volume unchanged without notice.
                ctrlPreviewPlayer.PlayerSetVolume((int)volSlider.Value);
            }
            catch (Exception ex)
            {
            }
        }

        private void btnSetStart_Click(object sender, RoutedEventArgs e)
        {
            // Takes the cut player's current position as the start. No order against the stop is
            // enforced here; CalculateValues shows a non-positive duration as zeros.
            dStartPosition = contrCutPlayer.GetCurrentPosition();
            CalculateValues();
        }

        private void btnSetStop_Click(object sender, RoutedEventArgs e)
        {
            dStopPosition = contrCutPlayer.GetCurrentPosition();
            CalculateValues();
        }

        /// <summary>
        /// Formats start, stop and stop minus start as HH:MM:SS, dropping fractional seconds. For
        /// example, 3725.9 becomes 3725 s, then 62 min 5 s, then 1 h 2 min 5 s, shown as
        /// "01:02:05". A position of zero or less leaves its label as it was. dDuration is
        /// recomputed only when either position is positive, and btnSaveCut_Click tests that value.
        /// </summary>
        private void CalculateValues()
        {
            if (dStartPosition > 0)
            {
                int iTotalSec = (int)(dStartPosition);

                //get Minutes
                int iMin = iTotalSec / 60;
                iTotalSec = iTotalSec % 60;

                //get Hours
                int iHours = iMin / 60;
                iMin = iMin % 60;

                //now check for 0 in hours-minutes-seconds
                string tHours = String.Format("{0:D2}", iHours);
                string tMin = String.Format("{0:D2}", iMin);
                string tSec = String.Format("{0:D2}", iTotalSec);

                //annotate the values to the label
                string strStop = tHours + ":" + tMin + ":" + tSec;
                tbStartTime.Text = strStop;
            }

            if (dStopPosition > 0)
            {
                int iTotalSec = (int)(dStopPosition);

                //get Minutes
                int iMin = iTotalSec / 60;
                iTotalSec = iTotalSec % 60;

                //get Hours
                int iHours = iMin / 60;
                iMin = iMin % 60;

                //now check for 0 in hours-minutes-seconds
                string tHours = String.Format("{0:D2}", iHours);
                string tMin = String.Format("{0:D2}", iMin);
                string tSec = String.Format("{0:D2}", iTotalSec);

                //annotate the values to the label
                string strStop = tHours + ":" + tMin + ":" + tSec;
                tbEndTime.Text = strStop;
            }

            if (dStartPosition > 0 || dStopPosition > 0)
            {
                // Can go negative. For example, start 90 and stop 0 give -90, which shows
                // "00:00:00" and keeps btnSaveCut_Click from storing the cut.
                dDuration = dStopPosition - dStartPosition;

                if (dDuration > 0)
                {
                    int iTotalSec = (int)(dDuration);

                    //get Minutes
                    int iMin = iTotalSec / 60;
                    iTotalSec = iTotalSec % 60;

                    //get Hours
                    int iHours = iMin / 60;
                    iMin = iMin % 60;

                    //now check for 0 in hours-minutes-seconds
                    string tHours = String.Format("{0:D2}", iHours);
                    string tMin = String.Format("{0:D2}", iMin);
                    string tSec = String.Format("{0:D2}", iTotalSec);

                    //annotate the values to the label
                    string strStop = tHours + ":" + tMin + ":" + tSec;
                    tbDurationTime.Text = strStop;
                }
                else
                {
                    tbDurationTime.Text = "00:00:00";
                }
            }
            else
            {
                tbDurationTime.Text = "00:00:00";
            }
        }

        /// <summary>
        /// Only when the duration is positive does this store stop, start and the "start - end"
        /// label text on the selected item. Each write has its own try, so a failure in one does
        /// not skip the others. The cut view is closed the same way as Cancel in every case.
        /// </summary>
        private void btnSaveCut_Click(object sender, RoutedEventArgs e)
        {
            if (dDuration > 0)
            {
                if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
                {
                    // find selected video from list and change start-end position
                    try
                    {
                        int iSelected = listViewVideoFiles.SelectedIndex;
                        var videos = listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>;
                        VideoFileListItem tempVF = videos[iSelected];
                        tempVF.dCutStopPosition = dStopPosition;
                    }
                    catch
                    {
                    }
                    // find selected video from list and change start-end position
                    try
                    {
                        int iSelected = listViewVideoFiles.SelectedIndex;
                        var videos = listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>;
                        VideoFileListItem tempVF = videos[iSelected];
                        tempVF.dCutStartPosition = dStartPosition;
                    }
                    catch
                    {
                    }


                    try
                    {
                        int iSelected = listViewVideoFiles.SelectedIndex;
                        var videos = listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>;
                        VideoFileListItem tempVF = videos[iSelected];
                        // Produces for example "00:01:30 - 00:02:45". ConvertFileList treats any
                        // CutString longer than one character as a set cut.
                        tempVF.CutString = tbStartTime.Text + " - " + tbEndTime.Text;
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // find selected video from list and change start-end position
                    try
                    {
                        int iSelected = listViewVideoDVD.SelectedIndex;
                        var videos = listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>;
                        VideoDVDListItem tempVF = videos[iSelected];
                        tempVF.dCutStopPosition = dStopPosition;
                    }
                    catch
                    {
                    }
                    // find selected video from list and change start-end position
                    try
                    {
                        int iSelected = listViewVideoDVD.SelectedIndex;
                        var videos = listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>;
                        VideoDVDListItem tempVF = videos[iSelected];
                        tempVF.dCutStartPosition = dStartPosition;
                    }
                    catch
                    {
                    }


                    try
                    {
                        int iSelected = listViewVideoDVD.SelectedIndex;
                        var videos = listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>;
                        VideoDVDListItem tempVF = videos[iSelected];
                        tempVF.CutString = tbStartTime.Text + " - " + tbEndTime.Text;
                    }
                    catch
                    {
                    }
                }
            }

            // The order is: hide the cut grid, close the cut player's window, then show the main
            // video window again.
            gridCut.Visibility = System.Windows.Visibility.Hidden;
            contrCutPlayer.ClosePlayerWindow();
            ShowVideoWindow();
        }

        /// <summary>
        /// Leaves the selected item and the shared cut positions untouched, so they are still there
        /// when the cut view is next opened.
        /// </summary>
        private void btnCancelCut_Click(object sender, RoutedEventArgs e)
        {
            gridCut.Visibility = System.Windows.Visibility.Hidden;
            contrCutPlayer.ClosePlayerWindow();
            ShowVideoWindow();
        }

        /// <summary>
        /// Zeros the labels and the shared positions, then clears the selected item's stored cut.
        /// CutString is set to "-", a one-character placeholder that ConvertFileList does not treat
        /// as a cut. The cut view stays open.
        /// </summary>
        private void btnResetCut_Click(object sender, RoutedEventArgs e)
        {
            tbStartTime.Text = "00:00:00";
            tbEndTime.Text = "00:00:00";
            tbDurationTime.Text = "00:00:00";

            dStartPosition = 0;
            dStopPosition = 0;
            dDuration = 0;

            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                // find selected video from list and reset all cut settings (can cut each file individually)
                try
                {
                    int iSelected = listViewVideoFiles.SelectedIndex;
                    var videos = listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>;
                    VideoFileListItem tempVF = videos[iSelected];
                    tempVF.dCutStopPosition = 0;
                    tempVF.dCutStartPosition = 0;
                }
                catch
                {
                }
            }
            else
            {
                // find selected video from list and reset all cut settings (can cut each file individually)
                try
                {
                    int iSelected = listViewVideoDVD.SelectedIndex;
                    var videos = listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>;
                    VideoDVDListItem tempVF = videos[iSelected];
                    tempVF.dCutStopPosition = 0;
                    tempVF.dCutStartPosition = 0;
                }
                catch
                {
                }
            }

            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                // find selected video from list and reset all cut settings (can cut each file individually)
                try
                {
                    int iSelected = listViewVideoFiles.SelectedIndex;
                    var videos = listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>;
                    VideoFileListItem tempVF = videos[iSelected];
                    tempVF.CutString = "-";
                }
                catch
                {
                }
            }
            else
            {
                // find selected video from list and reset all cut settings (can cut each file individually)
                try
                {
                    int iSelected = listViewVideoDVD.SelectedIndex;
                    var videos = listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>;
                    VideoDVDListItem tempVF = videos[iSelected];
                    tempVF.CutString = "-";
                }
                catch
                {
                }
            }
        }

        private void btnCutPlayerPause_Click(object sender, RoutedEventArgs e)
        {
            // Forwards to the cut player's own button handler with null args. The same applies to
            // Play and Stop below.
            contrCutPlayer.btnPlayerPause_Click(null, null);
        }

        private void btnCutPlayerPlay_Click(object sender, RoutedEventArgs e)
        {
            contrCutPlayer.btnPlayerPlay_Click(null, null);
        }

        private void btnCutPlayerStop_Click(object sender, RoutedEventArgs e)
        {
            contrCutPlayer.btnPlayerStop_Click(null, null);
        }

        private void playerCutSlider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The flag stays raised while the mouse button is held on the slider and is cleared on
            // release, after the seek.
            bPositionChanged = true;
        }

        private void playerCutSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Seeks once, when the mouse button is released, to wherever the slider was
                // dragged.
                contrCutPlayer.SetCurrentPosition(playerCutSlider.Value);
            }
            catch (Exception ex)
            {
            }

            bPositionChanged = false;
        }

        private void gridCut_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Rejects clicks while a batch is running. It checks that the list is not empty, that the
        /// target folder exists and that at least one item is selected, showing an XML message and
        /// returning if any check fails. It then sets the progress total, marks the batch as
        /// running, shows the demo notice if unregistered and starts the first item. Finally it
        /// records the start time, stops the preview and shows the conversion view.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            if (bConverting == true)
            {
                return;
            }

            string sXMLPath = System.AppDomain.CurrentDomain.BaseDirectory;
            sXMLPath = sXMLPath + "MakeMe3D.xml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(sXMLPath);
            XmlElement root = doc.DocumentElement;

            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                if (listViewVideoFiles.Items.Count <= 0)
                {
                    XmlNode XMLnode = root.SelectSingleNode("/MakeMe3D/Messages/@TXT_NO_ENTRYS");
                    wndMessage errMessage = new wndMessage(XMLnode.Value);
                    errMessage.ShowDialog();
                    return;
                }
            }
            else if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
            {
                if (listViewVideoDVD.Items.Count <= 0)
                {
                    XmlNode XMLnode = root.SelectSingleNode("/MakeMe3D/Messages/@TXT_NO_ENTRYS");
                    wndMessage errMessage = new wndMessage(XMLnode.Value);
                    errMessage.ShowDialog();
                    return;
                }
            }

            DirectoryInfo dirInfo = new DirectoryInfo(TextboxConvertPath.Text);
            if (!dirInfo.Exists)
            {
                XmlNode XMLnode = root.SelectSingleNode("/MakeMe3D/Messages/@TXT_INVALID_PATH");
                wndMessage errMessage = new wndMessage(XMLnode.Value);
                errMessage.ShowDialog();
                return;
            }

            // During a run only the cancel button is visible. ConvertFileList swaps the buttons
            // back when the batch ends.
            btnConvertDone.Visibility = System.Windows.Visibility.Hidden;
            btnCancelConvert.Visibility = System.Windows.Visibility.Visible;

            // reset information
            sConvertCut = "";
            txtInfoFile.Text = "";
            txtInfoOutput.Text = "";
            txtInfoFormat.Text = "";
            txtInfoResolution.Text = "";
            txtInfoQuality.Text = "";
            txtInfo3DMode.Text = "";
            progConvertCurrent.Value = 0;
            progConvertAll.Value = 0;
            txtConvertAll.Text = "0%";

            XmlNode node0 = root.SelectSingleNode("/MakeMe3D/Convert/Progress/@TXT_INFO_WORKING");
            txtConvertStatus.Text = node0.Value;

            // Resets the state ConvertFileList works through: the total, the count of items
            // queued, the path of the current output and the index to search from.
            iSelectedAll = 0;
            iSelectedCur = 0;
            sCurConvertPath = null;
            iCurConvertIndex = 0;

            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                // Check items and build plannings (count bar)
                for (int i = 0; i < listViewVideoFiles.Items.Count; i++)
                {
                    var videos = listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>;
                    if (videos[i].IsSelected == true)
                    {
                        iSelectedAll++;
                    }
                }

                if (iSelectedAll <= 0)
                {
                    //no elements selected
                    XmlNode XMLnode = root.SelectSingleNode("/MakeMe3D/Messages/@TXT_NO_ENTRYS_SEL");
                    wndMessage errMessage = new wndMessage(XMLnode.Value);
                    errMessage.ShowDialog();
                    return;
                }

                // also check if 3d mode is left eye / right eye
                if ((EBEPF3DMode)((ucComboItem)combo3DMode.Items[combo3DMode.SelectedIndex]).Tag == EBEPF3DMode.BEPF_NOSTEREO_LH ||
                    (EBEPF3DMode)((ucComboItem)combo3DMode.Items[combo3DMode.SelectedIndex]).Tag == EBEPF3DMode.BEPF_NOSTEREO_RH)
                {
                    // splits 2 by 2
                    iSelectedAll = iSelectedAll * 2;
                }
            }
            else if ( eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
            {
                for (int i = 0; i < listViewVideoDVD.Items.Count; i++)
                {
                    var videos = listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>;
                    if (videos[i].IsSelected == true)
                    {
                        iSelectedAll++;
                    }
                }

                if (iSelectedAll <= 0)
                {
                    // no elements selected
                    XmlNode XMLnode = root.SelectSingleNode("/MakeMe3D/Messages/@TXT_NO_ENTRYS_SEL");
                    wndMessage errMessage = new wndMessage(XMLnode.Value);
                    errMessage.ShowDialog();
                    return;
                }

                // also check if 3d mode is left eye / right eye
                if ((EBEPF3DMode)((ucComboItem)combo3DMode.Items[combo3DMode.SelectedIndex]).Tag == EBEPF3DMode.BEPF_NOSTEREO_LH ||
                    (EBEPF3DMode)((ucComboItem)combo3DMode.Items[combo3DMode.SelectedIndex]).Tag == EBEPF3DMode.BEPF_NOSTEREO_RH)
                {
                    // splits 2 by 2
                    iSelectedAll = iSelectedAll * 2;
                }
            }

            // Convert all selected items
            bConverting = true;
            // Cleared before the first item so that ConvertFileList does not take the finishing
            // path at once.
            bConvertCanceled = false;

            // stop the preview player (fixes crash issue)
            try
            {
                perfTimer.Stop();
            }
            catch
            {
            }


            // This only informs the user. The actual limit on unregistered runs is the stop cap
            // applied per item in ConvertFileList.
            if ( mainWindow.g_bIsRegistered == false )
            {
                // CONVERTING ONLY DEMO
                try
                {
                    XmlNode XMLnode = root.SelectSingleNode("/MakeMe3D/Input3D/@MSG_DEMO");
                    wndMessage errMessage = new wndMessage(XMLnode.Value);
                    errMessage.ShowDialog();
                }
                catch
                {
                }
            }

            // Only the first selected item is dispatched from here. The start time and the
            // conversion view are set after this call returns.
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                ConvertFileList();
            }
            else
            {
                ConvertDVDList();
            }

            dtConStartTime = DateTime.Now;

            // Uses the 24-hour clock, so 9:05:03 shows as "09 : 05 : 03".
            string sSeconds = String.Format("{0:D2}", dtConStartTime.Second);
            string sMinutes = String.Format("{0:D2}", dtConStartTime.Minute);
            string sHours = String.Format("{0:D2}", dtConStartTime.Hour);

            txtConvertStartTime.Text = sHours + " : " + sMinutes + " : " + sSeconds;

            btnPlayerStop_Click(null, null);

            gridConvert.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Lets the user pick the output folder, starting at stdUserFolder. The stored path always
        /// ends in a backslash, so output code can append a file name directly.
        /// </summary>
        private void btnTargetPath_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog fdDialog = new FolderBrowserDialog();
            fdDialog.SelectedPath = stdUserFolder;

            DialogResult result = fdDialog.ShowDialog();
            if (result != DialogResult.OK)
            {
                // dialog was aborted
                return;
            }

            string path = fdDialog.SelectedPath;

            // Removing everything before the last index leaves only the final character. For
            // example, "D:\Videos" gives "s", so a backslash is appended. A drive root such as
            // "D:\" already ends in one and is kept as it is.
            string sLastChar = path.Remove(0, (path.Length - 1));
            if (sLastChar != "\\")
            {
                path += "\\";
            }

            TextboxConvertPath.Text = path;
        }

        private void convertQualitySlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            // ValueChanged can fire while the control is still being set up. Until bAppInitialized
            // is true, the video profile is not synced.
            if (bAppInitialized == false)
            {
                return;
            }

            SyncVideoProfile();
        }

        /// <summary>
        /// Moves iCurConvertIndex forward to the first selected item at or after it. If one is
        /// found and the batch was not cancelled, it builds that item's settings and output name,
        /// queues it on cEncoder and runs it. Otherwise it ends the batch: counters and UI are
        /// reset, a partial file may be deleted, and the beep or shutdown options are applied. The
        /// index is not moved past the queued item, so a second call without advancing
        /// iCurConvertIndex finds the same item again.
        /// </summary>
        private void ConvertFileList()
        {
            bool bDone = false;

            // For example, with selection flags [no, yes, no, yes] and the index at 0, the loop
            // stops at 1. If no selected item remains, it ends with the index equal to the item
            // count.
            while (bDone == false)
            {
                if (listViewVideoFiles.Items.Count > iCurConvertIndex)
                {
                    var vf = listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>;
                    if (vf[iCurConvertIndex].IsSelected == true)
                    {
                        // always take first found video from incex as new one to convert.
                        break;
                    }
                    else
                    {
                        iCurConvertIndex++;
                    }
                }
                else
                {
                    bDone = true;
                    break;
                }
            }

            // A cancelled batch takes the finishing path even when selected items remain.
            if (listViewVideoFiles.Items.Count > iCurConvertIndex && bConvertCanceled == false)
            {
                // get all settings from selected video
                var videos = listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>;
                VideoFileListItem tempVF = videos[iCurConvertIndex];

                // set ALL the stuff
                if (checkAutoFormat.IsChecked == true)
                {
                    SetXMLIn2OutProfile();
                }
                else
                {
                    SetXMLVideoProfile();
                }

                bConvertCanceled = false;

                // the video is converted without enhancement
                bool bEnhance = false;
                // Enhancement and auto color are always off for this path.
                int iEnhanceLevel = 0;
                bool bAutoColor = false;
                bool bKeepName = false;
                if (mainWindow.ucSettings.radioKeepName.IsChecked == true)
                {
                    bKeepName = true;
                }

                string App3DString = null;
                if (mainWindow.ucSettings.radioAddCustom.IsChecked == true)
                {
                    App3DString = mainWindow.ucSettings.txtCustomString.Text;

                    // letz check for false file names (cant create file)
                    App3DString = App3DString.Replace(@"\", @"");
                    // Removes the characters \ / : * ? " < > |, which Windows does not allow in
                    // file names. For example, "my:3D?" becomes "my3D".
                    App3DString = App3DString.Replace(@"/", @"");
                    App3DString = App3DString.Replace(":", @"");
                    App3DString = App3DString.Replace("*", @"");
                    App3DString = App3DString.Replace("?", @"");
                    App3DString = App3DString.Replace(@"""", @"");
                    App3DString = App3DString.Replace("<", @"");
                    App3DString = App3DString.Replace(">", @"");
                    App3DString = App3DString.Replace("|", @"");
                }

                // Take filename from list.
                string fileName = tempVF.FileName;
                if (App3DString != null)
                {
                    // The custom text is appended to the list's FileName, so "clip" plus "_3D"
                    // gives "clip_3D" before any mode suffix.
                    fileName = tempVF.FileName + App3DString;
                }

                // get rotation angle from arrach data
                int iAngle = tempVF.Angle;

                // Only strings longer than one character are copied, so the "-" placeholder from
                // reset is skipped.
                if (tempVF.CutString.Length > 1)
                {
                    sConvertCut = tempVF.CutString;
                }

                double dStart = tempVF.dCutStartPosition;
                double dStop = tempVF.dCutStopPosition;

                // The convert-only setting replaces any stored cut with the range from 0 to the
                // settings slider value.
                if (mainWindow.ucSettings.checkBoxConvertOnly.IsChecked == true)
                {
                    // only extract slected seconds of stream without even open player.
                    dStart = 0;
                    dStop = mainWindow.ucSettings.sliderConvert.Value;
                }

                // Vertical modes add "-ab" or "-abq", and single-eye modes add "-L" or "-R". The
                // mode matches at most one of these, so "clip" in left-eye mode becomes "clip-L".
                if ((EBEPF3DMode)((ucComboItem)combo3DMode.Items[combo3DMode.SelectedIndex]).Tag == EBEPF3DMode.BEPF_STEREO_VERTICAL)
                {
                    fileName = fileName + "-ab";
                }
                else if ((EBEPF3DMode)((ucComboItem)combo3DMode.Items[combo3DMode.SelectedIndex]).Tag == EBEPF3DMode.BEPF_STEREO_VERTICAL_HALF)
                {
                    fileName = fileName + "-abq";
                }

                if ((EBEPF3DMode)((ucComboItem)combo3DMode.Items[combo3DMode.SelectedIndex]).Tag == EBEPF3DMode.BEPF_NOSTEREO_LH)
                {
                    fileName = fileName + "-L";
                }
                else if ((EBEPF3DMode)((ucComboItem)combo3DMode.Items[combo3DMode.SelectedIndex]).Tag == EBEPF3DMode.BEPF_NOSTEREO_RH)
                {
                    fileName = fileName + "-R";
                }

                // Unregistered runs cap the stop at 300, whatever the cut or convert-only settings
                // say. The start is left as it was.
                if( mainWindow.g_bIsRegistered == false )
                {
                    // TEST VERSION LIMIT
                    dStop = 300;
                }


                cEncoder.AddVideoFile(this, bKeepName, tempVF.FileLink, fileName, TextboxConvertPath.Text, g_sExtension, g_sProfile, dStart, dStop, bEnhance, iEnhanceLevel, bAutoColor, iAngle);
                // Counts items handed to the encoder. btnStart_Click resets it to 0.
                iSelectedCur++;
                try
                {
                    // Any exception from Run is caught and dropped, and the method returns
                    // normally.
                    cEncoder.Run();
                }
                catch
                {
                }
            }
            else
            {
                // done
                iCurConvertIndex = 0;
                // The batch is over, either because no selected item remains or because it was
                // cancelled, so the shared progress state is reset for the next run.
                iSelectedAll = 0;
                iSelectedCur = 0;
                progConvertCurrent.Value = 0;
                progConvertAll.Value = 0;
                string sXMLPath = System.AppDomain.CurrentDomain.BaseDirectory;
                sXMLPath = sXMLPath + "MakeMe3D.xml";
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(sXMLPath);
                XmlElement root = doc.DocumentElement;
                XmlNode node0 = root.SelectSingleNode("/MakeMe3D/Convert/Progress/@TXT_INFO_DONE");
                txtConvertStatus.Text = node0.Value;

                txtInfoFile.Text = "";
                txtInfoOutput.Text = "";
                txtInfoFormat.Text = "";
                txtInfoResolution.Text = "";
                txtInfoQuality.Text = "";
                txtInfo3DMode.Text = "";

                txtConvertAll.Text = "100%";

                btnConvertDone.Visibility = System.Windows.Visibility.Visible;
                btnCancelConvert.Visibility = System.Windows.Visibility.Hidden;
                // Only a cancelled batch offers to delete the partial output. A completed one
                // instead gets the optional beep and shutdown.
                if (bConvertCanceled == true)
                {
                    // Cleared here so the next batch does not start out as cancelled.
                    bConvertCanceled = false;
                    // delete last file as it is not complete !!!!!
                    // ask for deletion. if user want to, he can continue later!

                    wndDelResolution wndDelFile = new wndDelResolution(null);
                    // Deletion happens only when the dialog returns true and a path was reported.
                    // A false or closed dialog keeps the partial file.
                    if (wndDelFile.ShowDialog().Value && sCurConvertPath != null)
                    {
                        File.Delete(sCurConvertPath);
                    }
                }
                else
                {
                    // ask for signal after last stream
                    if (mainWindow.ucSettings.checkBoxAudioSignal.IsChecked == true)
                    {
                        System.Media.SystemSounds.Beep.Play();
                    }

                    if (checkBoxShutdown.IsChecked == true)
                    {
                        // Runs Windows shutdown with -s to power off, -f to force applications
                        // closed and -t 0 for no delay.
                        System.Diagnostics.Process.Start("Shutdown", "-s -f -t 0");
                    }
                }

                sCurConvertPath = null;
                // Clearing this lets btnStart_Click accept the next batch.
                bConverting = false;
                txtConvertStartTime.Text = "00 : 00 : 00";
                txtConvertStopTime.Text = "00 : 00 : 00";
            }
        }
    }
}
