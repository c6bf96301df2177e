/*
 * Saves the video conversion tab's control values under a per-user registry key, loads them back,
 * and builds the conversion profile from XML files. LoadVideoProfiles and LoadIn2OutProfiles fill
 * comboFormat and comboType from XML files on disk, and each item's Tag holds that file's path.
 * SyncVideoProfile reads the selected video profile and fills the bitrate slider and the screen
 * size, frame rate, audio bitrate, sample rate and channel combos, choosing values by the quality
 * slider. SetXMLVideoProfile reads those controls back into a freshly loaded copy of the same file
 * and leaves the resulting XML and extension in g_sProfile and g_sExtension. The remaining
 * handlers show or hide the advanced panel and adapt the preview and list areas to their width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.IO;
using Microsoft.Win32;
using System.Xml;
using System.Xml.Schema;

namespace MakeMe3D
{
    public partial class ctrlConvertVideo : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Restores the tab's controls from the Video subkey of the application's per-user registry
        /// key, or creates that subkey from the current control values when reading fails, then
        /// reads the three remembered browse folders separately.
        /// </summary>
        private void LoadSettings()
        {
            string registryKey = mainWindow.g_sAppRegKey + "\\Video";
            // A missing key gives a null videoKey, and a missing value gives a null that fails
            // the casts. Either way the catch runs and stores the current control values as the
            // defaults. If the failure happens partway, the controls set before it keep their
            // stored values and are written back together with the rest.
            try
            {
                Microsoft.Win32.RegistryKey videoKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryKey);

                // Each value is unboxed straight to int, so a value stored with another registry
                // type also fails the cast and sends control to the catch.
                this.combo3DMode.SelectedIndex = (int)videoKey.GetValue("3DMode");
                this.comboFormat.SelectedIndex = (int)videoKey.GetValue("Format");
                this.comboType.SelectedIndex = (int)videoKey.GetValue("Type");
                this.convertQualitySlider.Value = (int)videoKey.GetValue("ConvertQuality");
                this.slider3Dbrightness.Value = (int)videoKey.GetValue("BrightnessLevel");
                this.slider3Ddepth.Value = (int)videoKey.GetValue("DepthLevel");
                this.slider3Dframes.Value = (int)videoKey.GetValue("FramesLevel");
                this.volSlider.Value = (int)videoKey.GetValue("Volume");
                
                // Stored flags are DWORDs; only exactly 1 checks the box, and any other number
                // unchecks it.
                if ((int)videoKey.GetValue("flip3D") == 1)
                {
                    this.check3DFlip.IsChecked = true;
                }
                else
                {
                    this.check3DFlip.IsChecked = false;
                }

                if ((int)videoKey.GetValue("AutoFormat") == 1)
                {
                    this.checkAutoFormat.IsChecked = true;
                }
                else
                {
                    this.checkAutoFormat.IsChecked = false;
                }

                this.TextboxConvertPath.Text = (string)videoKey.GetValue("Path");
                
                // NoFlow and SwitchDirection go through IntToBool, unlike flip3D and AutoFormat,
                // which are compared with 1 inline.
                int iNoFlow = (int)videoKey.GetValue("NoFlow");
                this.checkBoxNoFlow.IsChecked = IntToBool(iNoFlow);

                int iSwitchDirection = (int)videoKey.GetValue("SwitchDirection");
                this.checkBoxSwitchDirection.IsChecked = IntToBool(iSwitchDirection);
                videoKey.Close();
            }
            catch
            {
                // CreateSubKey opens the key if it already exists, so this branch also overwrites
                // values that were present but unreadable.
                Microsoft.Win32.RegistryKey videoKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registryKey);
                videoKey.SetValue("3DMode", this.combo3DMode.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                videoKey.SetValue("Format", this.comboFormat.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                videoKey.SetValue("Type", this.comboType.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
                videoKey.SetValue("ConvertQuality", this.convertQualitySlider.Value, Microsoft.Win32.RegistryValueKind.DWord);
                videoKey.SetValue("BrightnessLevel", this.slider3Dbrightness.Value, Microsoft.Win32.RegistryValueKind.DWord);
                videoKey.SetValue("DepthLevel", this.slider3Ddepth.Value, Microsoft.Win32.RegistryValueKind.DWord);
                videoKey.SetValue("FramesLevel", this.slider3Dframes.Value, Microsoft.Win32.RegistryValueKind.DWord);
                videoKey.SetValue("Volume", this.volSlider.Value, Microsoft.Win32.RegistryValueKind.DWord);

                if (this.check3DFlip.IsChecked == true)
                {
                    videoKey.SetValue("flip3D", 1, Microsoft.Win32.RegistryValueKind.DWord);
                }
                else
                {
                    videoKey.SetValue("flip3D", 0, Microsoft.Win32.RegistryValueKind.DWord);
                }

                if (this.checkAutoFormat.IsChecked == true)
                {
                    videoKey.SetValue("AutoFormat", 1, Microsoft.Win32.RegistryValueKind.DWord);
                }
                else
                {
                    videoKey.SetValue("AutoFormat", 0, Microsoft.Win32.RegistryValueKind.DWord);
                }

                videoKey.SetValue("Path", this.TextboxConvertPath.Text);
                
                // Unlike the other entries, these two defaults are fixed (NoFlow on,
                // SwitchDirection off) rather than taken from the check boxes.
                videoKey.SetValue("NoFlow", 1, Microsoft.Win32.RegistryValueKind.DWord);
                videoKey.SetValue("SwitchDirection", 0, Microsoft.Win32.RegistryValueKind.DWord);
                videoKey.Close();
            }
            // Each remembered folder has its own try, so a missing LastFilePath does not stop
            // LastFolderPath or LastDVDPath from loading; on failure the field keeps whatever
            // value it had.
            try
            {
                Microsoft.Win32.RegistryKey videoKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryKey);
                this.sLastFileDir = (string)videoKey.GetValue("LastFilePath");
                videoKey.Close();
            }
            catch
            {
            }
            try
            {
                Microsoft.Win32.RegistryKey videoKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryKey);
                this.sLastFolderDir = (string)videoKey.GetValue("LastFolderPath");
                videoKey.Close();
            }
            catch
            {
            }
            try
            {
                Microsoft.Win32.RegistryKey videoKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryKey);
                this.sLastDVDDir = (string)videoKey.GetValue("LastDVDPath");
                videoKey.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the current control values to the same registry values that LoadSettings reads,
        /// creating the Video subkey if needed.
        /// </summary>
        private void SaveSettings()
        {
            string registryKey = mainWindow.g_sAppRegKey + "\\Video";
            Microsoft.Win32.RegistryKey videoKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registryKey);
            videoKey.SetValue("3DMode", this.combo3DMode.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
            videoKey.SetValue("Format", this.comboFormat.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
            videoKey.SetValue("Type", this.comboType.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
            videoKey.SetValue("ConvertQuality", this.convertQualitySlider.Value, Microsoft.Win32.RegistryValueKind.DWord);
            videoKey.SetValue("BrightnessLevel", this.slider3Dbrightness.Value, Microsoft.Win32.RegistryValueKind.DWord);
            videoKey.SetValue("DepthLevel", this.slider3Ddepth.Value, Microsoft.Win32.RegistryValueKind.DWord);
            videoKey.SetValue("FramesLevel", this.slider3Dframes.Value, Microsoft.Win32.RegistryValueKind.DWord);
            videoKey.SetValue("Volume", this.volSlider.Value, Microsoft.Win32.RegistryValueKind.DWord);
            if (this.check3DFlip.IsChecked == true)
            {
                videoKey.SetValue("flip3D", 1, Microsoft.Win32.RegistryValueKind.DWord);
            }
            else
            {
                videoKey.SetValue("flip3D", 0, Microsoft.Win32.RegistryValueKind.DWord);
            }
            if (this.checkAutoFormat.IsChecked == true)
            {
                videoKey.SetValue("AutoFormat", 1, Microsoft.Win32.RegistryValueKind.DWord);
            }
            else
            {
                videoKey.SetValue("AutoFormat", 0, Microsoft.Win32.RegistryValueKind.DWord);
            }
            videoKey.SetValue("Path", this.TextboxConvertPath.Text);
            // A null folder skips the write, so a folder remembered by an earlier run stays in the
            // registry until a new one is chosen.
            if (sLastFileDir != null)
            {
                videoKey.SetValue("LastFilePath", sLastFileDir);
            }
            if (sLastFolderDir != null)
            {
                videoKey.SetValue("LastFolderPath", sLastFolderDir);
            }
            if (sLastDVDDir != null)
            {
                videoKey.SetValue("LastDVDPath", sLastDVDDir);
            }
            // The check box states are converted through BoolToInt so they round-trip with
            // IntToBool in LoadSettings.
            videoKey.SetValue("NoFlow", BoolToInt((bool)this.checkBoxNoFlow.IsChecked), Microsoft.Win32.RegistryValueKind.DWord);
            videoKey.SetValue("SwitchDirection", BoolToInt((bool)this.checkBoxSwitchDirection.IsChecked), Microsoft.Win32.RegistryValueKind.DWord);
            videoKey.Close();
        }

        /// <summary>
        /// Fills comboFormat with one item per XML file in the Video folder under stdProfilePath,
        /// then selects the default profile and syncs the controls to it. The item shows the root's
        /// sName attribute and keeps the full file path in Tag for SyncVideoProfile and
        /// SetXMLVideoProfile.
        /// </summary>
        private void LoadVideoProfiles()
        {
            // Clearing first keeps the list from growing on repeated calls; the emptied combo has
            // SelectedIndex -1, which comboFormat_SelectionChanged tolerates.
            comboFormat.Items.Clear();
            String sPath;

            sPath = stdProfilePath + "Video\\";
            int i = 0;
            int iDefault = 0;

            DirectoryInfo di = new DirectoryInfo(sPath);

            // Without the folder the combo stays empty, and no default is selected or synced.
            if (di.Exists == false)
            {
                return;
            }

            foreach (FileInfo fi in di.GetFiles("*.xml"))
            {
                String path = sPath + fi.Name;

                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                XmlElement root = doc.DocumentElement;
                XmlNode nodeName = root.SelectSingleNode("@sName");
                String sName = nodeName.Value;

                XmlNode nodeDefault = root.SelectSingleNode("@m_dwDefaultProfile");
                String sDefault = nodeDefault.Value;
                // Files are scanned in GetFiles order and the index is overwritten each time, so
                // if several profiles are marked "1" the last one wins; with none marked, the
                // first file (index 0) is selected.
                if (sDefault == "1")
                {
                    // i is the position this item will take in the combo, because it is
                    // incremented only after the check.
                    iDefault = i;
                }

                i++;
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Content = sName;
                comboBoxItem.Tag = path;
                comboFormat.Items.Add(comboBoxItem);
            }
            comboFormat.SelectedIndex = iDefault;
            // The quality is reset to the middle step (1) before syncing, so every profile loads
            // with its medium bitrate, screen size and frame rate.
            convertQualitySlider.Value = 1.0;
            SyncVideoProfile();
        }

        /// <summary>
        /// Before bAppInitialized is set, selection changes from startup loading are ignored. After
        /// that, each new format shows its name in txtTabOutput and reloads the profile's options.
        /// </summary>
        private void comboFormat_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (bAppInitialized == false)
            {
                return;
            }
            // Items[SelectedIndex] throws when the index is -1, as happens after the items are
            // cleared; the empty catch skips the label update in that case.
            try
            {
                txtTabOutput.Text = (String)((ComboBoxItem)comboFormat.Items[comboFormat.SelectedIndex]).Content;                
            }
            catch
            {
            }
            SyncVideoProfile();
        }

        /// <summary>
        /// Swaps which audio bitrate entries are visible when the channel choice changes. It acts
        /// only while the bitrate combo is enabled and holds exactly six items; channel index 1
        /// shows entries 3 to 5 and selects 4, any other index shows entries 0 to 2 and selects 1.
        /// </summary>
        private void comboChannels_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (bAppInitialized == false)
            {
                return;
            }
            if (comboAudioBitrate.IsEnabled == false)
            {
                return;
            }
            if (comboAudioBitrate.Items.Count != 6)
            {
                return;
            }
            if (comboChannels.SelectedIndex == 1)
            {
                (comboAudioBitrate.Items[0] as ComboBoxItem).Visibility = System.Windows.Visibility.Collapsed;
                (comboAudioBitrate.Items[1] as ComboBoxItem).Visibility = System.Windows.Visibility.Collapsed;
                (comboAudioBitrate.Items[2] as ComboBoxItem).Visibility = System.Windows.Visibility.Collapsed;
                (comboAudioBitrate.Items[3] as ComboBoxItem).Visibility = System.Windows.Visibility.Visible;
                (comboAudioBitrate.Items[4] as ComboBoxItem).Visibility = System.Windows.Visibility.Visible;
                (comboAudioBitrate.Items[5] as ComboBoxItem).Visibility = System.Windows.Visibility.Visible;
                comboAudioBitrate.SelectedIndex = 4;
            }
            else
            {
                (comboAudioBitrate.Items[0] as ComboBoxItem).Visibility = System.Windows.Visibility.Visible;
                (comboAudioBitrate.Items[1] as ComboBoxItem).Visibility = System.Windows.Visibility.Visible;
                (comboAudioBitrate.Items[2] as ComboBoxItem).Visibility = System.Windows.Visibility.Visible;
                (comboAudioBitrate.Items[3] as ComboBoxItem).Visibility = System.Windows.Visibility.Collapsed;
                (comboAudioBitrate.Items[4] as ComboBoxItem).Visibility = System.Windows.Visibility.Collapsed;
                (comboAudioBitrate.Items[5] as ComboBoxItem).Visibility = System.Windows.Visibility.Collapsed;
                comboAudioBitrate.SelectedIndex = 1;
            }     
        }

        private void comboKeepResolution_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        private void comboKeepFramerate_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Reads the profile file in the selected comboFormat item's Tag and sets the advanced
        /// controls from it. Each list (screen sizes, frame rates, audio bitrates) is reduced to
        /// min, medium and max, and convertQualitySlider 0, 1 or 2 picks among them. It also stores
        /// the min/medium/max values in the class's iV, sScr, dFps and iA fields.
        /// </summary>
        private void SyncVideoProfile()
        {
            if (comboFormat.Items.Count <= 0)
            {
                return;
            }
            String sProfilePath = null;
            // Only the first encoder under vEncoders is consulted here and in SetXMLVideoProfile,
            // so both read and write the same node.
            sProfilePath = (String)((ComboBoxItem)comboFormat.Items[comboFormat.SelectedIndex]).Tag;
            if (sProfilePath == null)
            {
                return;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(sProfilePath);
            XmlElement root = doc.DocumentElement;
               
            XmlNode node = null;

            node = root.SelectSingleNode("m_CmFile/m_CmVideo/vEncoders"); 
            node = node.FirstChild;
            String sBitMax = node.SelectSingleNode("iBitrate/@maxValue").Value;
            int iMax = Convert.ToInt32(sBitMax, 10);
            String sBitMin = node.SelectSingleNode("iBitrate/@minValue").Value;
            int iMin = Convert.ToInt32(sBitMin, 10);
            // A profile with a fixed bitrate pins the slider's minimum, maximum and value to that
            // one number.
            if (iMin == iMax)
            {
                iVminBitrate = iMin;
                iVmaxBitrate = iMax;
                iVmedBitrate = iMax;
                videorateSlider.Minimum = iMin;
                videorateSlider.Maximum = iMax;
                videorateSlider.Value = iMax;
            }
            else
            {
                // Medium is the midpoint rounded down by integer division, e.g. min 1000 and max
                // 5000 give 1000 + 4000 / 2 = 3000.
                int iMedium = iMin + (iMax - iMin) / 2;
                iVminBitrate = iMin;
                iVmaxBitrate = iMax;
                iVmedBitrate = iMedium;
                videorateSlider.Minimum = iMin;
                videorateSlider.Maximum = iMax;
                if ((int)convertQualitySlider.Value == 0)
                {
                    videorateSlider.Value = iMin;
                }
                else if ((int)convertQualitySlider.Value == 1)
                {
                    videorateSlider.Value = iMedium;
                }
                else if ((int)convertQualitySlider.Value == 2)
                {
                    videorateSlider.Value = iMax; 
                }
            }

         
            // Each child of vDeviceScreenSizes contributes its sName label; the labels are later
            // parsed into width and height by SetXMLVideoProfile.
            node = root.SelectSingleNode("m_CmDevice/vDeviceScreenSizes");
            int i = node.ChildNodes.Count;
            String[] sScrSizes = new String[i];
            for (int j = 0; j < i; j++)
            {
                XmlNode nodeScr = node.ChildNodes[j];
                String sScrName = nodeScr.SelectSingleNode("@sName").Value;
                sScrSizes[j] = sScrName;
            }
            // minSize
            sScrMinSize = sScrSizes[0];
            // maxSize
            sScrMaxSize = sScrSizes[i - 1];
            // medSize
            int iScrHalf = i / 2;
            // The medium size uses i / 2, so with 4 sizes it is entry 2; the combo selection for
            // quality 1 below uses (i - 1) / 2, which is entry 1 for 4 sizes and the same entry as
            // here for odd counts.
            sScrMedSize = sScrSizes[iScrHalf];


            if (i == 1)
            {
                comboScreensize.Items.Clear();                
                comboScreensize.Items.Add(sScrMinSize);
                comboScreensize.SelectedIndex = 0;
            }
            else if (i == 2)
            {
                comboScreensize.Items.Clear();                
                comboScreensize.Items.Add(sScrMinSize);
                comboScreensize.Items.Add(sScrMaxSize);
                // With two sizes, quality 0 and 1 both take the smaller size and only quality 2
                // takes the larger.
                if (convertQualitySlider.Value <= 1)
                {
                    comboScreensize.SelectedIndex = 0;
                }
                else
                {
                    comboScreensize.SelectedIndex = 1;
                }
            }
            else
            {
                comboScreensize.Items.Clear();
                for (int j = 0; j < sScrSizes.Length; j++)
                {                    
                    comboScreensize.Items.Add(sScrSizes[j]);
                }

                if (convertQualitySlider.Value == 0)
                {
                    comboScreensize.SelectedIndex = 0;
                }
                else if (convertQualitySlider.Value == 1)
                {
                    comboScreensize.SelectedIndex = (sScrSizes.Length - 1) / 2;
                }
                else if (convertQualitySlider.Value == 2)
                {
                    comboScreensize.SelectedIndex = sScrSizes.Length - 1;
                }
                else
                {
                    // A quality value other than 0, 1 or 2 falls back to the third entry.
                    comboScreensize.SelectedIndex = 2;
                }
            }

            // vlValues is a semicolon-separated list; the regex takes each run that begins with a
            // word character up to the next ';', e.g. "25000;29970" gives "25000" and "29970".
            String List = root.SelectSingleNode("m_CmDevice/vDeviceFrameRate/@vlValues").Value;
            MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(List, "(\\w)([^;]*)");
            double[] dFps = new double[matches.Count];
            for (int j = 0; j < matches.Count; j++)
            {
                String sFps = matches[j].Value;
                double dFpsValue = Convert.ToInt32(sFps, 10);
                // Each value is divided by 1000, so 29970 becomes 29.97 and 25000 becomes 25.
                dFpsValue = dFpsValue / 1000;
                dFps[j] = dFpsValue;
            }
            // minFps
            dMinFps = dFps[0];
            // maxFps
            dMaxFps = dFps[matches.Count - 1];
            // medFps
            int iHalf = matches.Count / 2;        
            dMedFps = dFps[iHalf];

            if (matches.Count == 1)
            {
                comboFramerate.Items.Clear();
                comboFramerate.Items.Add(dMinFps);
                comboFramerate.SelectedIndex = 0;
            }
            else if (matches.Count == 2)
            {
                comboFramerate.Items.Clear();
                comboFramerate.Items.Add(dMinFps);
                comboFramerate.Items.Add(dMaxFps);
                // Unlike the screen size case, two frame rates choose the larger one already at
                // quality 1.
                if (convertQualitySlider.Value < 1)
                {
                    comboFramerate.SelectedIndex = 0;
                }
                else
                {
                    comboFramerate.SelectedIndex = 1;
                }
            }
            else
            {
                comboFramerate.Items.Clear();
                comboFramerate.Items.Add(dMinFps);
                comboFramerate.Items.Add(dMedFps);
                comboFramerate.Items.Add(dMaxFps);
                // With three or more rates the combo still lists only min, medium and max, so the
                // quality value 0, 1 or 2 is used directly as the index.
                comboFramerate.SelectedIndex = (int)convertQualitySlider.Value;
            }

            node = root.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            node = node.FirstChild;
            String sabList = null;

            // A profile without an audio bitrate list leaves sabList null; the catch absorbs the
            // access to Value on a missing node.
            try
            {            
                sabList = node.SelectSingleNode("vBitrate/@vlValues").Value;

            }
            catch
            {
            }

            // With no list the combo is emptied and disabled, and SetXMLVideoProfile then leaves
            // the profile's audio bitrate untouched.
            if (sabList == null)
            {
                comboAudioBitrate.Items.Clear();                
                comboAudioBitrate.IsEnabled  = false;
            }
            else
            {
                MatchCollection abmatches = System.Text.RegularExpressions.Regex.Matches(sabList, "(\\w)([^;]*)");
                int[] ibitArray = new Int32[abmatches.Count];
                for (int j = 0; j < abmatches.Count; j++)
                {
                    String sabRate = abmatches[j].Value;
                    ibitArray[j] = Convert.ToInt32(sabRate, 10);
                }

                // minBitrate
                iAminBitrate = ibitArray[0];
                // maxBitrate
                iAmaxBitrate = ibitArray[abmatches.Count - 1];
                // medBitrate
                int iabRateHalf = abmatches.Count / 2;
                // Medium is entry count / 2, e.g. 5 bitrates give entry 2; SetXMLVideoProfile maps
                // the medium choice back with the same rule.
                iAmedBitrate = ibitArray[iabRateHalf];
                
                comboAudioBitrate.IsEnabled = true;
                if (abmatches.Count == 1)
                {
                    comboAudioBitrate.Items.Clear();
                    comboAudioBitrate.Items.Add(iAminBitrate);
                    comboAudioBitrate.SelectedIndex = 0;
                }
                else if (abmatches.Count == 2)
                {
                    comboAudioBitrate.Items.Clear();
                    comboAudioBitrate.Items.Add(iAminBitrate);
                    comboAudioBitrate.Items.Add(iAmaxBitrate);                    
                    if (convertQualitySlider.Value < 1)
                    {
                        comboAudioBitrate.SelectedIndex = 0;
                    }
                    else
                    {
                        comboAudioBitrate.SelectedIndex = 1;
                    }
                }
                else
                {
                    comboAudioBitrate.Items.Clear();
                    comboAudioBitrate.Items.Add(iAminBitrate);
                    comboAudioBitrate.Items.Add(iAmedBitrate);
                    comboAudioBitrate.Items.Add(iAmaxBitrate);
                    // The combo holds three items here, so quality 0, 1 or 2 selects min, medium
                    // or max.
                    comboAudioBitrate.SelectedIndex = (int)convertQualitySlider.Value;
                }
            }
            comboSamplerate.Items.Clear();
            node = root.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            node = node.FirstChild;
            String sasList = null;

            try
            {
                sasList = node.SelectSingleNode("vSampletrate/@vlValues").Value;

            }
            catch
            {
            }
            if (sasList == null)
            {
                comboSamplerate.IsEnabled = false;
            }
            else
            {
                MatchCollection asmatches = System.Text.RegularExpressions.Regex.Matches(sasList, "(\\w)([^;]*)");
                comboSamplerate.Items.Clear();
                comboSamplerate.IsEnabled = true;
                // Every listed sample rate is shown, and SelectedIndex is set inside the loop, so
                // the last rate ends up selected.
                for (int j = 0; j < asmatches.Count; j++)
                {
                    String sasRate = asmatches[j].Value;
                    comboSamplerate.Items.Add(sasRate);
                    comboSamplerate.SelectedIndex = j;
                }
            }
            node = root.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            node = node.FirstChild;
            String sChannels = null;
            try
            {
                 sChannels = node.SelectSingleNode("eStereoMode/@dwUserChoice").Value;            

            }
            catch
            {
            }
            if (sChannels == null)
            {
                comboChannels.SelectedIndex = 0;
                comboChannels.IsEnabled = false;
            }
            else
            {
                comboChannels.IsEnabled = true;
                // The profile value "3" maps to channel index 0 and anything else to index 1, the
                // reverse of the mapping SetXMLVideoProfile writes back.
                if (sChannels != "3")
                {
                    // Selecting the other index first guarantees a real change to the final index,
                    // so SelectionChanged is raised and comboChannels_SelectionChanged runs even
                    // when the combo already showed that index.
                    comboChannels.SelectedIndex = 0;
                    comboChannels.SelectedIndex = 1;

                }
                else
                {
                    comboChannels.SelectedIndex = 1;
                    comboChannels.SelectedIndex = 0;
                }
            }

            // These advanced combos are not read from the profile; each sync resets them to the
            // same fixed choices.
            comboResizeMode.SelectedIndex = 0;
            comboStretch.SelectedIndex = 1;
            comboKeepResolution.SelectedIndex = 1;
            comboKeepFramerate.SelectedIndex = 1;
            comboSplitSize.SelectedIndex = 0;
        }

        /// <summary>
        /// Loads a fresh copy of the selected video profile, writes the current control choices
        /// into it in memory, and publishes the whole XML in g_sProfile and its default extension
        /// in g_sExtension. The file on disk is not written. g_sProfile is emptied first, so it is
        /// left empty if the method throws before the end.
        /// </summary>
        private void SetXMLVideoProfile()
        {
            g_sProfile = "";
            XmlDocument doc = new XmlDocument();
            String sProfile = (String)(( ComboBoxItem)comboFormat.Items[comboFormat.SelectedIndex]).Tag;
            doc.Load(sProfile);
            XmlElement root = doc.DocumentElement;

            XmlNode node = root.SelectSingleNode("m_CmFile/m_CmVideo/vEncoders");
            node = node.FirstChild;
            int iRate = (int)videorateSlider.Value;
            node.SelectSingleNode("iBitrate/@value").Value = iRate.ToString();

            String sScr = comboScreensize.Text;
            int iWidth = 0;
            int iHeight = 0;

            // Screen size labels are split on spaces: without a colon, "720 x 480" gives width 720
            // from the text before the first space and height 480 from the text after the last. A
            // label with a colon first has its last space-separated word removed, e.g. "1280 x 720
            // 16:9" becomes "1280 x 720".
            if (sScr.Contains(":"))
            {
                sScr = sScr.Remove(sScr.LastIndexOf(" "));
                String sXsize = sScr.Remove(sScr.IndexOf(" "));
                iWidth = Convert.ToInt32(sXsize, 10);
                String sYsize = sScr.Remove(0, sScr.LastIndexOf(" ") + 1);
                iHeight = Convert.ToInt32(sYsize, 10);
            }
            else
            {
                String sXsize = sScr.Remove(sScr.IndexOf(" "));
                iWidth = Convert.ToInt32(sXsize, 10);
                String sYsize = sScr.Remove(0, sScr.LastIndexOf(" ") + 1);
                iHeight = Convert.ToInt32(sYsize, 10);
            }
            node.SelectSingleNode("iResize_height/@value").Value = iHeight.ToString();
            node.SelectSingleNode("iResize_width/@value").Value = iWidth.ToString();

            XmlNode nodeFps = null;
            nodeFps = root.SelectSingleNode("m_CmFile/dFrameRate/@value");
            String strFps = comboFramerate.Text;
            // A decimal comma from culture formatting is turned into a dot, e.g. "29,97" becomes
            // "29.97".
            nodeFps.Value = strFps.Replace(",", ".");                
            

            node = root.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            node = node.FirstChild;

            XmlNode nodeCh = null;
            try
            {
                nodeCh = node.SelectSingleNode("eStereoMode/@dwUserChoice");
            }
            catch
            {

            }
            if (nodeCh != null)
            {              
                // The channel combo is enabled exactly when the profile has a stereo setting.
                if (comboChannels.IsEnabled)
                {
                    // Channel index 0 is written back as "3" and any other index as "0".
                    if (comboChannels.SelectedIndex == 0)
                    {
                        nodeCh.Value = "3";
                    }
                    else
                    {
                        nodeCh.Value = "0";
                    }
                }
            }
            try
            {
                // The stored sample rate choice is the combo index, which matches the profile's
                // list order because SyncVideoProfile adds every rate in order.
                nodeFps = node.SelectSingleNode("vSampletrate/@lUserChoice");
                nodeFps.Value = comboSamplerate.SelectedIndex.ToString();
            }
            catch
            {

            }
            XmlNode nodeAb = node.SelectSingleNode("vBitrate/@vlValues");
            XmlNode nodeAbRate = null;
            if (nodeAb != null)
            {
                nodeAbRate = node.SelectSingleNode("vBitrate/@lUserChoice");
                // The combo offers only min, medium and max, while the stored choice is an index
                // into the whole list, so medium and max are mapped back by SyncVideoProfile's rule.
                int iAbCount = System.Text.RegularExpressions.Regex.Matches(nodeAb.Value, "(\\w)([^;]*)").Count;
                int iAbChoice = comboAudioBitrate.SelectedIndex;
                if (iAbChoice > 0)
                {
                    // E.g. for a list of 5 bitrates the combo holds min, medium and max: choice 0
                    // stays 0, the last item becomes 4, and the middle item becomes 5 / 2 = 2.
                    // With two entries the last item becomes 1.
                    iAbChoice = (iAbChoice == comboAudioBitrate.Items.Count - 1) ? iAbCount - 1 : iAbCount / 2;
                }
                nodeAbRate.Value = iAbChoice.ToString();
            }

            XmlNode nodeRes = root.SelectSingleNode("m_CmFile/eImageEnhanceMode/@dwUserChoice");
            int iRes;
            if (nodeRes != null)
            {                
                // The profile values are one-based, so combo index 0 is written as 1.
                iRes = comboResizeMode.SelectedIndex + 1;
                nodeRes.Value = iRes.ToString();
            }

            XmlNode nodeStr = root.SelectSingleNode("m_CmFile/eResizeMode/@dwUserChoice");
            int iStr;
            if (nodeStr != null)
            {
                iStr = comboStretch.SelectedIndex + 1;
                nodeStr.Value = iStr.ToString();
            }

            // This is the same eResizeMode attribute set from comboStretch just above; when
            // keep-resolution index 0 is chosen, "0" replaces the stretch value, so this step must
            // come after it.
            XmlNode nodeKp = root.SelectSingleNode("m_CmFile/eResizeMode/@dwUserChoice");
            if (nodeKp != null)
            {
                if (comboKeepResolution.SelectedIndex == 0)
                {
                    nodeKp.Value = "0";
                }
            }

            XmlNode nodeKFps = root.SelectSingleNode("m_CmFile/bChangeFrameRate/@value");
            if (nodeKFps != null )
            {                
                if (comboKeepFramerate.SelectedIndex == 0)
                {
                    nodeKFps.Value = "0";
                }
                else
                {
                    nodeKFps.Value = "1";
                }
            }

            // Split index 0 means no splitting; otherwise the chosen number is scaled by 0.7 and
            // truncated, e.g. 700 becomes 490, and hrChangeable is set to "1".
            if (comboSplitSize.SelectedIndex != 0)
            {
                int iSplit = 0;
                iSplit = Convert.ToInt32(comboSplitSize.Text, 10);
                iSplit = (int)(iSplit * 0.7);

                XmlNode nodeSplit = root.SelectSingleNode("m_CmFile/llSplittingSize/@value");
                if (nodeSplit != null)
                {
                    nodeSplit.Value = iSplit.ToString();
                }
                XmlNode nodeSplitset = root.SelectSingleNode("m_CmFile/llSplittingSize/@hrChangeable");
                if (nodeSplitset != null)
                {
                    nodeSplitset.Value = "1";
                }
            }

            String sExtension = null;
            XmlNode nodeExt = root.SelectSingleNode("m_CmFile/sFileExt/@defValue");
            sExtension = nodeExt.Value;
            // InnerXml is taken after all edits, so g_sProfile carries every change made above.
            g_sProfile = doc.InnerXml;
            g_sExtension = sExtension;
        }








        /// <summary>
        /// Fills comboType from the XML files in the In2Out folder next to the application, with
        /// the same sName label, Tag path and default rule as LoadVideoProfiles, but without a
        /// controls sync afterwards.
        /// </summary>
        private void LoadIn2OutProfiles()
        {
            comboType.Items.Clear();
            String startPath = AppDomain.CurrentDomain.BaseDirectory;

            String sPath = startPath + "In2Out\\";
            int i = 0;
            int iDefault = 0;
            
            DirectoryInfo di = new DirectoryInfo(sPath);


            foreach (FileInfo fi in di.GetFiles("*.xml"))
            {
                String path = sPath + fi.Name;

                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                XmlElement root = doc.DocumentElement;
                XmlNode nodeName = root.SelectSingleNode("@sName");
                String sName = nodeName.Value;

                XmlNode nodeDefault = root.SelectSingleNode("@m_dwDefaultProfile");
                String sDefault = nodeDefault.Value;
                if (sDefault == "1")
                {
                    iDefault = i;
                }

                i++;
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Content = sName;
                comboBoxItem.Tag = path;
                comboType.Items.Add(comboBoxItem);
            }
            comboType.SelectedIndex = iDefault;
        }

        /// <summary>
        /// Publishes the selected In2Out profile unchanged in g_sProfile, with its default
        /// extension in g_sExtension, replacing whatever SetXMLVideoProfile stored.
        /// </summary>
        private void SetXMLIn2OutProfile()
        {
            g_sProfile = "";
            XmlDocument doc = new XmlDocument();
            String sProfile = (String)((ComboBoxItem)comboType.Items[comboType.SelectedIndex]).Tag;
            doc.Load(sProfile);
            XmlElement root = doc.DocumentElement;
            String sExtension = null;
            XmlNode nodeExt = root.SelectSingleNode("m_CmFile/sFileExt/@defValue");
            sExtension = nodeExt.Value;
            g_sProfile = doc.InnerXml;
            g_sExtension = sExtension;
        }


        /// <summary>
        /// The video window is hidden before the advanced grid is shown, and the save and cancel
        /// handlers show it again.
        /// </summary>
        private void btnAdvanced_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            HideVideoWindow();
            gridAdvanced.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Closing with save keeps the edited control values for SetXMLVideoProfile to read.
        /// </summary>
        private void btnSaveAdvanced_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            gridAdvanced.Visibility = Visibility.Hidden;
            ShowVideoWindow();
        }

        private void btnCancelAdvanced_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Cancel discards edits by re-reading the profile file, so the controls return to the
            // values the current quality setting selects.
            SyncVideoProfile();

            gridAdvanced.Visibility = Visibility.Hidden;

            ShowVideoWindow();
        }

        /// <summary>
        /// Resets the advanced controls to the profile's values for the current quality setting
        /// without closing the panel.
        /// </summary>
        private void btnDefaultSettings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SyncVideoProfile();
        }

        /// <summary>
        /// Adapts the preview area to its width: at 300 or less the cut button, volume and 3D mode
        /// controls are hidden, and at 200 or less the video window is hidden and the preview fades
        /// out.
        /// </summary>
        private void gridPreview_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Resizing the player has its own try, so a failure there still lets the visibility
            // updates below run.
            try
            {
                ctrlPreviewPlayer.ResizePlayerWindow();
            }
            catch
            {
            }
            try
            {
                if (gridPreview.ActualWidth <= 300)
                {
                    btnCut.Visibility = Visibility.Hidden;
                    stackVolume.Visibility = Visibility.Hidden;
                    combo3DMode.Visibility = Visibility.Hidden;
                    
                }
                else
                {
                    btnCut.Visibility = Visibility.Visible;
                    stackVolume.Visibility = Visibility.Visible;
                    combo3DMode.Visibility = Visibility.Visible;
                }

                if (gridPreview.ActualWidth <= 200)
                {
                    HideVideoWindow();

                    // Testing Opacity for exactly 1 or 0 starts a fade only from a finished state,
                    // so repeated size events do not restart an animation already under way.
                    if (gridPreview.Opacity == 1)
                    {                        
                        Storyboard newStoryboard = (Storyboard)FindResource("TimelineViewOut");
                        newStoryboard.Begin(this);
                    }
                }
                else
                {
                    if (gridPreview.Opacity == 0)
                    {
                        Storyboard newStoryboard = (Storyboard)FindResource("TimelineViewIn");
                        newStoryboard.Begin(this);
                    }
                    // The video window returns only when none of the registration, advanced, cut
                    // or convert panels is visible.
                    if (mainWindow.Register_Border.IsVisible == false && this.gridAdvanced.IsVisible == false && this.gridCut.IsVisible == false && this.gridConvert.IsVisible == false)
                    {
                        ShowVideoWindow();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hides list-area buttons as the width shrinks: the DVD button at 368 or less, the
        /// subfolder box at 320, the folder button at 240, and at 200 the whole list fades out.
        /// </summary>
        private void gridListview_SizeChanged(object sender, SizeChangedEventArgs e)
        {           
            if (gridListview.ActualWidth <= 368)
            {
                btnOpenVideoDVD.Visibility = Visibility.Hidden;
            }
            else
            {
                btnOpenVideoDVD.Visibility = Visibility.Visible;
            }
            if (gridListview.ActualWidth <= 320)
            {
                // A control already Collapsed is left alone, so resizing never brings back a
                // control that was collapsed elsewhere; Hidden keeps its layout space.
                if (checkSubFolder.Visibility != Visibility.Collapsed)
                {
                    checkSubFolder.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (checkSubFolder.Visibility != Visibility.Collapsed)
                {
                    checkSubFolder.Visibility = Visibility.Visible;
                }
            }
            if (gridListview.ActualWidth <= 240)
            {
                if (btnOpenFolder.Visibility != Visibility.Collapsed)
                {
                    btnOpenFolder.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (btnOpenFolder.Visibility != Visibility.Collapsed)
                {
                    btnOpenFolder.Visibility = Visibility.Visible;
                }
            }
            if (gridListview.ActualWidth <= 200)
            {
                // As in the preview, the fade starts only from fully visible or fully transparent.
                if (gridListview.Opacity == 1)
                {
                    Storyboard newStoryboard = (Storyboard)FindResource("TimelineListOut");
                    newStoryboard.Begin(this);
                }
            }
            else
            {
                if (gridListview.Opacity == 0)
                {
                    Storyboard newStoryboard = (Storyboard)FindResource("TimelineListIn");
                    newStoryboard.Begin(this);
                }
            }
        }
    }
}
