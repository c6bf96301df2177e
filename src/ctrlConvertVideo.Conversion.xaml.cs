/*
 * Runs a batch conversion of the selected DVD titles one at a time, shows its progress, and
 * handles the option controls around it. ConvertDVDList skips unselected rows from
 * iCurConvertIndex, builds an encoder job for the next selected title and runs it, or resets the
 * batch when none remain or it was canceled. OnConvertProgress takes a percentage and output path
 * and updates labels, bars and a remaining-time estimate. OnConvertStop moves the index on,
 * handles the two left-eye/right-eye passes, and re-enters the list converter, so the batch goes
 * on as a chain of calls. These methods share iCurConvertIndex, iSelectedCur, iSelectedAll,
 * bConvertCanceled, sCurConvertPath and tLastSecRemaining.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Forms;
using HDX4MediaPlayer2;
using HDX4MediaRevealLib;
using HDX4VideoExplorer;
using System.Diagnostics;
using Microsoft.Win32;
using System.Xml;
using System.Windows.Interop;
using HDX4MediaConverter2;
using System.Media;
using System.IO;


namespace MakeMe3D
{
    /// <summary>
    /// Interaction logic for ctrlConvertVideo.xaml
    /// </summary>

    public partial class ctrlConvertVideo : System.Windows.Controls.UserControl
    {
        #region convert from DVD list
        /// <summary>
        /// Starts the job for the next selected title at or after iCurConvertIndex, or ends the
        /// batch. It is called again from OnConvertStop after each output, and calls itself when a
        /// title's file is missing.
        /// </summary>
        private void ConvertDVDList()
        {
            // forward to next selected
            bool bFound = false;
            // bFound is never set, so only the break ends this loop. Example: with rows
            // [unselected, selected] and index 0, the index stops at 1.
            while (bFound == false)
            {
                // The Count test comes first, so the short-circuit || keeps the indexer from
                // reading past the end of the list.
                if (listViewVideoDVD.Items.Count <= iCurConvertIndex || ((ObservableCollection<VideoDVDListData.VideoDVDListItem>)listViewVideoDVD.ItemsSource)[iCurConvertIndex].IsSelected)
                {
                    break;
                }
                iCurConvertIndex++;
            }
            
            // A cancel sends control to the else branch even when selected titles remain, so the
            // batch is reset and deletion is offered.
            if (listViewVideoDVD.Items.Count > iCurConvertIndex && !bConvertCanceled)
            {
                // get selected item
                VideoDVDListData.VideoDVDListItem curItem = ((ObservableCollection<VideoDVDListData.VideoDVDListItem>)listViewVideoDVD.ItemsSource)[iCurConvertIndex];
                FileInfo fileinfo = new FileInfo(curItem.FileLink);

                // test if drive is inserted
                if (!fileinfo.Exists)
                {
                    // If the title's file is missing, a message is shown before the title is
                    // skipped.
                    string sXMLPath = AppDomain.CurrentDomain.BaseDirectory;
                    // Message text is read from MakeMe3D.xml in the application directory, and the
                    // file is loaded again on each use.
                    sXMLPath += @"MakeMe3D.xml";
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(sXMLPath);
                    XmlElement xRoot = xmlDoc.DocumentElement;

                    XmlNode node;
                    node = xRoot.SelectSingleNode("/MakeMe3D/Messages/@TXT_DVD_NOT_FOUND");

                    wndMessage msg = new wndMessage(node.Value);
                    msg.ShowDialog();
                    // The title is skipped and the batch goes on with the next selected one, so
                    // the last call still resets the batch.
                    iCurConvertIndex++;
                    ConvertDVDList();
                    return;
                }

                // auto convert selected?
                if (checkAutoFormat.IsChecked == true)
                {
                    // One of the two profile setters runs before the job is added, chosen by the
                    // auto-format check box.
                    SetXMLIn2OutProfile();
                }
                else
                {
                    SetXMLVideoProfile();
                }

                bConvertCanceled = false;
                // These enhancement options are fixed at off, zero and false here and are passed
                // to AddVideoDVD as they are.
                bool bEnhance = false;
                int iEnhanceLevel = 0;
                bool bAutoColor = false;
                bool bDefaultName = false;
                if (mainWindow.ucSettings.radioKeepName.IsChecked == true)
                    bDefaultName = true;

                string sCustom = null;
                if (mainWindow.ucSettings.radioAddCustom.IsChecked == true)
                {
                    sCustom = mainWindow.ucSettings.txtCustomString.Text;
                    // Removes the characters Windows does not allow in file names. For example,
                    // "my:cut?" becomes "mycut".
                    sCustom = sCustom.Replace("\\", "");
                    sCustom = sCustom.Replace("/", "");
                    sCustom = sCustom.Replace(":", "");
                    sCustom = sCustom.Replace("*", "");
                    sCustom = sCustom.Replace("?", "");
                    sCustom = sCustom.Replace("\"", "");
                    sCustom = sCustom.Replace("<", "");
                    sCustom = sCustom.Replace(">", "");
                    sCustom = sCustom.Replace("|", "");
                }

                string sFileName = curItem.FileName;
                if (sCustom != null)
                {
                    // The custom text goes after the title's name. An empty text box gives "", not
                    // null, so the name stays the same.
                    sFileName = curItem.FileName + sCustom;
                }
                
                double fStartTime = 0;
                double fDuration = 0;

                // Without chapters, tick values are turned into seconds (TicksPerSecond is
                // 10,000,000). fDuration holds the end position, not the length: a start of 60 s
                // and a duration of 120 s give fStartTime 60 and fDuration 180.
                if (curItem.iNumberOfChapters == 0)
                {
                    // test if movie
                    fStartTime = curItem.lStartTime / TimeSpan.TicksPerSecond;
                    fDuration = (curItem.lStartTime + curItem.lDuration) / TimeSpan.TicksPerSecond;
                }
                else
                {
                    // cut by chapter
                    fStartTime = 0;
                    // Titles with chapters pass start 0 and duration -1 in place of real times.
                    fDuration = -1;
                }

                // The selected indexes pick the stream IDs from the title's collections, so each
                // index must be within its collection.
                int iLanguage = curItem.ColLanguageIDs[curItem.iSelectedLanguage];
                int iSubpicture = curItem.ColSubpictureIDs[curItem.iSelectedSubpicture];

                // sConvertCut is set only when the title's cut string is longer than one
                // character.
                if (curItem.CutString.Length > 1)
                {
                    sConvertCut = curItem.CutString;
                }
                double fCutStartPos = curItem.dCutStartPosition;
                double fCutStopPos = curItem.dCutStopPosition;

                // set only video option
                if (mainWindow.ucSettings.checkBoxConvertOnly.IsChecked == true)
                {
                    // Convert-only mode ignores the title's cut range and uses the slider value as
                    // the stop position.
                    fCutStartPos = 0;
                    fCutStopPos = mainWindow.ucSettings.sliderConvert.Value;
                }

                if ((HDX4MediaConverter2.EBEPF3DMode)((ucComboItem)combo3DMode.Items[combo3DMode.SelectedIndex]).Tag == EBEPF3DMode.BEPF_STEREO_VERTICAL)
                {
                    // The name suffix depends on the 3D mode: "-ab", "-abq", "-L" or "-R", added
                    // after any custom text. Example: "Title1" with custom "x" in left-eye mode
                    // becomes "Title1x-L".
                    sFileName += "-ab";
                }
                else if ((HDX4MediaConverter2.EBEPF3DMode)((ucComboItem)combo3DMode.Items[combo3DMode.SelectedIndex]).Tag == EBEPF3DMode.BEPF_STEREO_VERTICAL_HALF)
                {
                    sFileName += "-abq";
                }
                // add postfix for the left-eye and right-eye outputs
                if ((HDX4MediaConverter2.EBEPF3DMode)((ucComboItem)combo3DMode.Items[combo3DMode.SelectedIndex]).Tag == EBEPF3DMode.BEPF_NOSTEREO_LH)
                {
                    sFileName += "-L";
                }
                else if ((HDX4MediaConverter2.EBEPF3DMode)((ucComboItem)combo3DMode.Items[combo3DMode.SelectedIndex]).Tag == EBEPF3DMode.BEPF_NOSTEREO_RH)
                {
                    sFileName += "-R";
                }

                // limit in unregistered version to 5 minutes
                if (!mainWindow.g_bIsRegistered)
                    fCutStopPos = 300;
                
                // The job takes this control, the output folder from TextboxConvertPath, and all
                // the values gathered above. iSelectedCur then counts the titles started, which
                // the progress text shows as "n / total".
                cEncoder.AddVideoDVD(this, bDefaultName, curItem.FileLink, curItem.iTitle, TextboxConvertPath.Text, fStartTime, fDuration, iLanguage, iSubpicture, sFileName, g_sExtension, g_sProfile, fCutStartPos, fCutStopPos, bEnhance, iEnhanceLevel, bAutoColor, curItem.Angle);
                iSelectedCur++;

                //Run Converter
                try
                {
                    // If Run throws, the method returns without moving the index or resetting the
                    // batch.
                    cEncoder.Run();
                }
                catch
                {
                    return;
                }
            }
            else
            {
                // convert list is finished
                iCurConvertIndex = 0;
                iSelectedAll = 0;
                iSelectedCur = 0;
                progConvertCurrent.Value = 0;
                progConvertAll.Value = 0;

                string sXMLPath = AppDomain.CurrentDomain.BaseDirectory;
                sXMLPath += @"MakeMe3D.xml";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(sXMLPath);
                XmlElement xRoot = xmlDoc.DocumentElement;

                XmlNode node;
                node = xRoot.SelectSingleNode("/MakeMe3D/Convert/Progress/@TXT_INFO_DONE");

                txtConvertStatus.Text = node.Value;
                txtInfoFile.Text = "";
                txtInfoOutput.Text = "";
                txtInfoFormat.Text = "";
                txtInfoResolution.Text = "";
                txtInfoQuality.Text = "";
                txtInfo3DMode.Text = "";

                // The overall label reads 100% on this branch even after a cancel.
                txtConvertAll.Text = "100%";
                btnConvertDone.Visibility = Visibility.Visible;
                btnCancelConvert.Visibility = Visibility.Hidden;

                // On cancel, the user is offered deletion of the last output path reported by
                // OnConvertProgress, which is the partly written file. Before the first report
                // there is no path and nothing is deleted.
                if (bConvertCanceled)
                {
                    bConvertCanceled = false;
                    //Remove last Converted Files
                    wndDelResolution wndDel = new wndDelResolution(null);
                    if ((bool)wndDel.ShowDialog() && sCurConvertPath != null)
                    {
                        System.IO.File.Delete(sCurConvertPath);
                    }
                }
                else
                {
                    // audio signal?
                    if (mainWindow.ucSettings.checkBoxAudioSignal.IsChecked == true)
                        SystemSounds.Beep.Play();
                    // shutdown?
                    if (checkBoxShutdown.IsChecked == true)
                        Process.Start("Shutdown", "-s -f -t 0");
                }
                // Clearing the path keeps a later cancel from offering to delete this batch's
                // file.
                sCurConvertPath = null;
                bConverting = false;

                txtConvertStartTime.Text = "00 : 00 : 00";
                txtConvertStopTime.Text = "00 : 00 : 00";
            }
        }
        #endregion

        /// <summary>
        /// The video window is shown only while the conversion grid is hidden, and hidden while it
        /// is visible.
        /// </summary>
        private void gridConvert_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (gridConvert.IsVisible == false)
            {
                ShowVideoWindow();
            }
            else
            {
                HideVideoWindow();
            }
        }

        /// <summary>
        /// iProgressValue is the current output's percentage, 0 to 100, as the per-title arithmetic
        /// below expects. The output path is saved on each call so that cancel and date stamping
        /// can find the file.
        /// </summary>
        public void OnConvertProgress(int iProgressValue, string outputfile)
        {
            sCurConvertPath = outputfile;
            //Progress Notification

            string sXMLPath = AppDomain.CurrentDomain.BaseDirectory;
            sXMLPath += @"MakeMe3D.xml";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(sXMLPath);
            XmlElement xRoot = xmlDoc.DocumentElement;

            XmlNode node = null;

            // Keeps the text after the last backslash. Example: "C:\out\movie.mp4" gives
            // "movie.mp4". With no backslash, LastIndexOf gives -1, and removing 0 characters
            // keeps the whole string.
            string sTruncatedFile = outputfile.Remove(0, outputfile.LastIndexOf(@"\") + 1);
            // Names longer than 50 characters are cut to 50, and "..." is added, giving 53
            // characters.
            if (sTruncatedFile.Length > 50)
            {
                // limit to max characters
                sTruncatedFile = sTruncatedFile.Remove(50);
                sTruncatedFile += @"...";
            }

            txtInfoFile.Text = iSelectedCur + " / " + iSelectedAll + @", " + sTruncatedFile;

            if (checkAutoFormat.IsChecked == true)
            {
                txtInfoFormat.Text = comboType.Text;
            }
            else
            {
                txtInfoFormat.Text = comboFormat.Text;
            }

            // convert into output
            String sChannels = "";
            // Index 0 of the channel combo is shown as mono, and any other index as stereo.
            if (comboChannels.SelectedIndex == 0)
            {
                node = xRoot.SelectSingleNode("/MakeMe3D/Globals/@TXT_MONO");
                sChannels = node.Value;
            }
            else
            {
                node = xRoot.SelectSingleNode("/MakeMe3D/Globals/@TXT_STEREO");
                sChannels = node.Value;
            }

            // use original resolution if selected
            string sResolution = comboScreensize.Text;
            // Index 0 of a keep combo means the source value is kept, shown as "-".
            if (comboKeepResolution.SelectedIndex == 0)
            {
                sResolution = "-";
            }

            // use original framerate if selected
            string sFramerate = comboFramerate.Text;
            if (comboKeepFramerate.SelectedIndex == 0)
            {
                sFramerate = "-";
            }

            int quality = (int)videorateSlider.Value;
            txtInfoOutput.Text = "Video: " + sResolution + ", " + quality + " kbps, " + sFramerate + " fps; " + "Audio: " + sChannels + ", " + comboAudioBitrate.Text + " kbps, " + comboSamplerate.Text + " Hz";
            // In auto-format mode the built summary is replaced by the auto-optimize text.
            if (checkAutoFormat.IsChecked == true)
            {
                node = xRoot.SelectSingleNode("/MakeMe3D/Convert/Photo/@TXT_ENHANCE_AUTO_OPTIMIZE");
                txtInfoOutput.Text = node.Value;
            }
            
            txtInfoQuality.Text = txtTabOptimize.Text;
            txtInfo3DMode.Text = txtTabView.Text;

            // set progresses
            progConvertCurrent.Value = iProgressValue;

            progConvertAll.Minimum = 0;
            // The overall bar holds 100 units per selected title. Example: 3 titles, second title
            // at 40% gives a value of 140 of 300, and 140 / 3 gives a label of "46 %".
            progConvertAll.Maximum = iSelectedAll * 100;
            progConvertAll.Value = (iSelectedCur - 1) * 100 + iProgressValue;

            int iProgressTotal = (int)(progConvertAll.Value / iSelectedAll);
            txtConvertAll.Text = iProgressTotal + " %";

            // calulate remaining time
            dtConCurTime = DateTime.Now;
            // The start time minus now is a negative elapsed time, and fSpeed is the overall
            // percentage, so secRemain comes out negative and is negated below. Example: 60 s
            // elapsed at 25% gives (-60 / 25) * 75 = -180, which shows as "00 : 03 : 00".
            TimeSpan tsDiff = dtConStartTime - dtConCurTime;

            double fSeconds = tsDiff.TotalSeconds;
            double fSpeed = (progConvertAll.Value / iSelectedAll);
            if (fSpeed > 0)
            {
                // calculate remaining time
                double secRemain = ((fSeconds / fSpeed) * (100 - fSpeed));
                int iSeconds = (int)(secRemain * -1);
                int iMins = iSeconds / 60;
                iSeconds = iSeconds % 60;
                int iHours = iMins / 60;
                iMins = iMins % 60;
                string sHours = string.Format("{0:D2}", iHours);
                string sMins = string.Format("{0:D2}", iMins);
                string sSeconds = string.Format("{0:D2}", iSeconds);
                string sStopTime = sHours + " : " + sMins + " : " + sSeconds;

                // set final time
                if (tLastSecRemaining < secRemain || tLastSecRemaining == 0)
                {
                    txtConvertStopTime.Text = sStopTime;
                    tLastSecRemaining = secRemain;
                }
            }
        }

        /// <summary>
        /// This is called when one output finishes or stops. It stamps file dates, moves to the
        /// next item, handles the two-pass left-eye/right-eye mode, and continues the batch.
        /// </summary>
        public void OnConvertStop()
        {
            // Runs when one output ends. It stamps file dates, advances the index, switches
            // between the left-eye and right-eye passes, and continues the batch.
            progConvertCurrent.Value = 0;

            if (bConvertCanceled == false)
            {
                // set original date
                if (mainWindow.ucSettings.checkBoxKeepDate.IsChecked == true && eSOURCE_TYPE.SOURCE_TYPE_FILE == eSourceType)
                {
                    // For file sources, the output gets the creation, write and access times of
                    // the source row at iCurConvertIndex. A missing path, bad index or IO error is
                    // swallowed.
                    try
                    {
                        FileInfo file = new FileInfo(sCurConvertPath);

                        VideoFileListData.VideoFileListItem curItem = ((ObservableCollection<VideoFileListData.VideoFileListItem>)listViewVideoFiles.ItemsSource)[iCurConvertIndex];

                        file.CreationTime = curItem.CreateTime;
                        file.LastWriteTime = curItem.WriteTime;
                        file.LastAccessTime = curItem.AccessTime;
                    }
                    catch
                    {
                    }
                }
            }
            // The index moves on before the 3D-mode check, so the left-eye branch can take it
            // back.
            iCurConvertIndex++;

            // reset last second time
            tLastSecRemaining = 0;

            if (((EBEPF3DMode)((ucComboItem)combo3DMode.Items[combo3DMode.SelectedIndex]).Tag) == EBEPF3DMode.BEPF_NOSTEREO_LH)
            {
                // The left-eye pass undoes the increment and switches to the right eye, so the same
                // title is converted a second time and gets the "-R" name. When canceled, the mode
                // is left unchanged.
                iCurConvertIndex--;
                // Changing SelectedIndex fires combo3DMode_SelectionChanged, which returns early
                // while the conversion grid is visible, so the preview is not refreshed during the
                // batch.
                for (int i = 0; i < combo3DMode.Items.Count; i++)
                {
                    if (((EBEPF3DMode)((ucComboItem)combo3DMode.Items[i]).Tag) == EBEPF3DMode.BEPF_NOSTEREO_RH && !bConvertCanceled)
                    {
                        combo3DMode.SelectedIndex = i;
                    }
                }
            }
            else if (((EBEPF3DMode)((ucComboItem)combo3DMode.Items[combo3DMode.SelectedIndex]).Tag) == EBEPF3DMode.BEPF_NOSTEREO_RH)
            {
                // After the right-eye pass, the mode goes back to left eye, so the next title
                // again starts with its "-L" pass.
                for (int i = 0; i < combo3DMode.Items.Count; i++)
                {
                    if (((EBEPF3DMode)((ucComboItem)combo3DMode.Items[i]).Tag) == EBEPF3DMode.BEPF_NOSTEREO_LH)
                    {
                        combo3DMode.SelectedIndex = i;
                    }
                }
            }

            // convert next entry if available
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                // ConvertFileList or ConvertDVDList is chosen by source type, and each picks up
                // from the updated iCurConvertIndex.
                ConvertFileList();
            }
            else
            {
                ConvertDVDList();
            }
            return;
        }


        #region EventHandler : btnOpenOutputPath_Click
        private void btnOpenOutputPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the output folder through the shell. Any failure, such as an empty or
                // missing path, is ignored.
                System.Diagnostics.Process.Start(TextboxConvertPath.Text);
            }
            catch
            {
                return;
            }
        }
        #endregion

        #region EventHandler : btnCancelConvert_Click
        private void btnCancelConvert_Click(object sender, RoutedEventArgs e)
        {
            bConverting = false;
            // The flags are set before Abort, so a later OnConvertStop skips date stamping and the
            // next list call takes the reset branch. Hiding the grid brings the video window back
            // through gridConvert_IsVisibleChanged.
            bConvertCanceled = true;

            cEncoder.Abort();
            
            gridConvert.Visibility = Visibility.Hidden;
        }
        #endregion

        #region EventHandler : btnConvertDone_Click
        private void btnConvertDone_Click(object sender, RoutedEventArgs e)
        {
            bConverting = false;
            // Hiding the grid also shows the video window again through the visibility handler.
            gridConvert.Visibility = Visibility.Hidden;
        }
        #endregion

        private void checkAutoFormat_Checked(object sender, RoutedEventArgs e)
        {
            // Auto format swaps the quality, advanced and format controls for the type selector.
            stackQuality.Visibility = Visibility.Collapsed;
            btnAdvanced.Visibility = Visibility.Collapsed;
            stackFormat.Visibility = Visibility.Collapsed;
            stackType.Visibility = Visibility.Visible;

            try
            {
                // just get some XML status strings
                string sXMLPath = AppDomain.CurrentDomain.BaseDirectory;
                sXMLPath += @"MakeMe3D.xml";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(sXMLPath);
                XmlElement xRoot = xmlDoc.DocumentElement;

                XmlNode node;
                node = xRoot.SelectSingleNode("/MakeMe3D/Convert/Photo/@TXT_ENHANCE_AUTO_OPTIMIZE");
                // The tab label reads "<auto-optimize text> - <type>". A missing XML node or an
                // empty selection (index -1) throws, and the label is left unchanged.
                txtTabOutput.Text = node.Value + " - " + (string)((ComboBoxItem)comboType.Items[comboType.SelectedIndex]).Content;
            }
            catch
            {
                return;
            }
        }

        private void checkAutoFormat_Unchecked(object sender, RoutedEventArgs e)
        {
            stackQuality.Visibility = Visibility.Visible;
            btnAdvanced.Visibility = Visibility.Visible;
            stackFormat.Visibility = Visibility.Visible;
            stackType.Visibility = Visibility.Collapsed;

            try
            {
                // The tab label takes the format combo's selected text. Errors, such as no
                // selection, leave the old label.
                txtTabOutput.Text = (string)((ComboBoxItem)comboFormat.Items[comboFormat.SelectedIndex]).Content;
            }
            catch
            {
            }
        }

        #region EventHandler : btnBuy_Click
        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.btnBuyNow_Click(null, null);
        }
        #endregion

        private void comboType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes made before the application sets bAppInitialized do not update the label.
            if (bAppInitialized == false)
            {
                return;
            }
            try
            {
                // just get some XML status strings
                string sXMLPath = AppDomain.CurrentDomain.BaseDirectory;
                sXMLPath += @"MakeMe3D.xml";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(sXMLPath);
                XmlElement xRoot = xmlDoc.DocumentElement;

                XmlNode node;
                node = xRoot.SelectSingleNode("/MakeMe3D/Convert/Photo/@TXT_ENHANCE_AUTO_OPTIMIZE");
                txtTabOutput.Text = node.Value + " - " + (string)((ComboBoxItem)comboType.Items[comboType.SelectedIndex]).Content;
            }
            catch
            {
            }
        }

        private void combo3DMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // skip while converting
                if (gridConvert.Visibility == Visibility.Visible)
                    return;
            }
            catch
            {
            }
            EnhanceInformation();
            EnhancePlayer();
            try
            {
                Switch3DIcons();
            }
            catch
            {
            }
        }

        #region EventHandler : btnDefault3DSettings_Click
        private void btnDefault3DSettings_Click(object sender, RoutedEventArgs e)
        {
            // Restores the default 3D settings: brightness 0, depth 0, frames 1, no-flow on,
            // switch direction and flip off. These controls may raise their own change handlers,
            // which also refresh the player.
            slider3Dbrightness.Value = 0;
            slider3Ddepth.Value = 0;
            slider3Dframes.Value = 1;
            checkBoxNoFlow.IsChecked = true;
            checkBoxSwitchDirection.IsChecked = false;
            check3DFlip.IsChecked = false;
            
            try
            {
                EnhanceInformation();
                EnhancePlayer();
            }
            catch
            {
            }
        }
        #endregion

        private void checkBoxNoFlow_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no-flow on, switch direction is turned off and locked. Unchecking no-flow
                // unlocks it but does not check it again.
                checkBoxSwitchDirection.IsEnabled = false;
                checkBoxSwitchDirection.IsChecked = false;
            }
            catch
            {
            }

            // test if 3D Plyer properties have changed
            try
            {
                EnhanceInformation();
                EnhancePlayer();
            }
            catch
            {
            }
        }

        private void checkBoxNoFlow_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                checkBoxSwitchDirection.IsEnabled = true;
            }
            catch
            {
            }

            // test if 3D Plyer properties have changed
            try
            {
                EnhanceInformation();
                EnhancePlayer();
            }
            catch
            {
            }
        }

        private void checkBoxNoFlow_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void checkBoxNoFlow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void checkBoxSwitchDirection_Checked(object sender, RoutedEventArgs e)
        {
            // test if 3D Plyer properties have changed
            try
            {
                EnhanceInformation();
                EnhancePlayer();
            }
            catch
            {
            }
        }

        private void checkBoxSwitchDirection_Unchecked(object sender, RoutedEventArgs e)
        {
            // test if 3D Plyer properties have changed
            try
            {
                EnhanceInformation();
                EnhancePlayer();
            }
            catch
            {
            }
        }

        private void checkBoxSwitchDirection_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void checkBoxSwitchDirection_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private bool IntToBool(int i)
        {
            // Any value other than zero is true. For example, -1 and 5 both give true.
            if (i == 0)
            {
                return false;
            }
            return true;
        }

        private int BoolToInt(bool b)
        {
            // true maps to 1 and false to 0, so IntToBool(BoolToInt(b)) always returns b.
            if (b)
            {
                return 1;
            }
            return 0;
        }
    }
}
