/*
 * A WPF user control that loads the program's settings from a subkey under the current user's
 * registry hive into check boxes, radio buttons, sliders and a text box, saves them back, and can
 * reset the controls to built-in defaults. InitControl must run after construction: it sets the
 * flag the 3D-icon handlers test, picks a preview quality from the processor count, then reads
 * three groups of values, each in its own try. When a read fails, the catch writes that group's
 * current control values back to the key. btnSave_Click writes every value again under the same
 * names and kinds, then asks the main window to hide the settings. Cancel hides them without
 * writing. The preview slider's value selects one of three profile XML files in the program's base
 * directory, published through sPreviewProfileLink.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Media.Effects;

namespace MakeMe3D
{
    public partial class ctrlSettings : UserControl
    {
        /// <summary>
        /// Taken from Application.Current.MainWindow at construction with an as-cast, so it is null
        /// if that window is not a Window1. Every later use dereferences it without a check.
        /// </summary>
        private Window1 mainWindow;
        /// <summary>
        /// Stays false until InitControl starts. The 3D-icon handlers return early while it is
        /// false.
        /// </summary>
        private bool bAppInitialized = false;

        /// <summary>
        /// The program's base directory. The slider handler refreshes it before building a profile
        /// path.
        /// </summary>
        private string sPreviewProfilePath;
        /// <summary>
        /// Set only by previewQualitySlider_ValueChanged for values 0, 1 or 2. Until that happens
        /// it stays null.
        /// </summary>
        public string sPreviewProfileLink;
        private int iCoreCount;

        /// <summary>
        /// Reads the main window once, so this control must be created when MainWindow already
        /// holds the Window1 instance.
        /// </summary>
        public ctrlSettings()
        {
            this.InitializeComponent();
            this.mainWindow = System.Windows.Application.Current.MainWindow as Window1;
        }

        /// <summary>
        /// Must be called once the main window is set up, since it reads mainWindow.g_sAppRegKey to
        /// build the registry path.
        /// </summary>
        public void InitControl()
        {
            bAppInitialized = true;

            // The processor count is shown in txtCoreCount and drives the default preview quality
            // below.
            iCoreCount = Environment.ProcessorCount;
            txtCoreCount.Text = iCoreCount.ToString();

            // The two tests cover every count. One core gives 0; four cores give 2. Value 1 is
            // never chosen here, and a stored PreviewValue read later replaces either one.
            if (iCoreCount <= 1) { previewQualitySlider.Value = 0; }
            if (iCoreCount >= 2) { previewQualitySlider.Value = 2; }

            sPreviewProfilePath = AppDomain.CurrentDomain.BaseDirectory;

            //
            // Get settings from registry
            //
            string mySubKey = mainWindow.g_sAppRegKey + @"\Settings";
            RegistryKey myKey;
            // CreateSubKey opens the key if it exists and creates it otherwise, so the first run
            // gets an empty key and every read below falls into its catch.
            myKey = Registry.CurrentUser.CreateSubKey(mySubKey);

            //
            // Get/Set General settings
            //
            try
            {
                // GetValue returns null for a missing name, and unboxing null to Int32 throws, as
                // does a value of another kind. Either failure sends the whole group to the catch,
                // which writes the controls back: those already loaded keep their values, the rest
                // their defaults.
                int _autoMaximize = (Int32)myKey.GetValue("AutoMaximize");
                checkBoxStartMaximized.IsChecked = IntToBool(_autoMaximize);
                int _autoUpdate = (Int32)myKey.GetValue("AutoUpdate");
                checkBoxAutoUpdate.IsChecked = IntToBool(_autoUpdate);
                int _createThumb = (Int32)myKey.GetValue("CreateThumb");
                checkBoxThumbs.IsChecked = IntToBool(_createThumb);
                int _thumbValue = (Int32)myKey.GetValue("ThumbValue");
                thumbSlider.Value = _thumbValue;
                int _featureCount = (Int32)myKey.GetValue("FeatureCount");
                featureSlider.Value = _featureCount;
                int _drawMotion = (Int32)myKey.GetValue("DrawMotion");
                checkBoxDraw.IsChecked = IntToBool(_drawMotion);
                int _use3DIcons = (Int32)myKey.GetValue("Use3DIcons");
                checkBoxIcons.IsChecked = IntToBool(_use3DIcons);
            }
            catch
            {
                // defaults
                myKey.SetValue("AutoMaximize", BoolToInt((bool)checkBoxStartMaximized.IsChecked), RegistryValueKind.DWord);
                myKey.SetValue("AutoUpdate", BoolToInt((bool)checkBoxAutoUpdate.IsChecked), RegistryValueKind.DWord);
                myKey.SetValue("CreateThumb", BoolToInt((bool)checkBoxThumbs.IsChecked), RegistryValueKind.DWord);
                // Taken from the slider, so this is the XAML default 1 unless ThumbValue was
                // already read before the failure. The check boxes are taken the same way.
                myKey.SetValue("ThumbValue", (int)thumbSlider.Value, RegistryValueKind.DWord);
                myKey.SetValue("FeatureCount", (int)featureSlider.Value, RegistryValueKind.DWord);
                myKey.SetValue("DrawMotion", BoolToInt((bool)checkBoxDraw.IsChecked), RegistryValueKind.DWord);
                myKey.SetValue("Use3DIcons", BoolToInt((bool)checkBoxIcons.IsChecked), RegistryValueKind.DWord);
            }

            //
            // Get/Set Preview settings
            //
            try
            {
                // If PreviewValue is missing, the core-based slider value set above survives, and
                // the catch stores it as the new registry value.
                int _previewValue = (Int32)myKey.GetValue("PreviewValue");
                previewQualitySlider.Value = _previewValue;
                int _cpuMessage = (Int32)myKey.GetValue("CPUMessage");
                checkBoxCPUMessage.IsChecked = IntToBool(_cpuMessage);
                int _scrSingle = (Int32)myKey.GetValue("ScrSingle");
                radioScrSingle.IsChecked = IntToBool(_scrSingle);
                int _scrEvery = (Int32)myKey.GetValue("ScrEvery");
                radioScrEvery.IsChecked = IntToBool(_scrEvery);
                int _scrValue = (Int32)myKey.GetValue("ScrValue");
                sliderScreenshot.Value = _scrValue;
                int _allowDualView = (Int32)myKey.GetValue("AllowDualView");
                checkBoxAllowDualView.IsChecked = IntToBool(_allowDualView);
            }
            catch
            {
                // defaults
                myKey.SetValue("PreviewValue", (int)previewQualitySlider.Value, RegistryValueKind.DWord);
                myKey.SetValue("CPUMessage", BoolToInt((bool)checkBoxCPUMessage.IsChecked), RegistryValueKind.DWord);
                myKey.SetValue("ScrSingle", BoolToInt((bool)radioScrSingle.IsChecked), RegistryValueKind.DWord);
                myKey.SetValue("ScrEvery", BoolToInt((bool)radioScrEvery.IsChecked), RegistryValueKind.DWord);
                myKey.SetValue("ScrValue", (int)sliderScreenshot.Value, RegistryValueKind.DWord);
                myKey.SetValue("AllowDualView", BoolToInt((bool)checkBoxAllowDualView.IsChecked), RegistryValueKind.DWord);
            }


            //
            // Get/Set Convert settings
            //
            try
            {
                int _audioSignal = (Int32)myKey.GetValue("AudioSignal");
                checkBoxAudioSignal.IsChecked = IntToBool(_audioSignal);
                int _keepDate = (Int32)myKey.GetValue("KeepDate");
                checkBoxKeepDate.IsChecked = IntToBool(_keepDate);
                int _addNumber = (Int32)myKey.GetValue("AddNumber");
                radioAddNumber.IsChecked = IntToBool(_addNumber);
                int _addCustom = (Int32)myKey.GetValue("AddCustom");
                radioAddCustom.IsChecked = IntToBool(_addCustom);
                int _keepName = (Int32)myKey.GetValue("KeepName");
                radioKeepName.IsChecked = IntToBool(_keepName);
                // A missing CustomString gives null, and casting null to string does not throw, so
                // unlike the integer reads it does not by itself send the group to the catch.
                txtCustomString.Text = (string)myKey.GetValue("CustomString");
                int _useBlackBorder = (Int32)myKey.GetValue("UseBlackBorder");
                radioUseBlackBorder.IsChecked = IntToBool(_useBlackBorder);
                int _useWhiteBorder = (Int32)myKey.GetValue("UseWhiteBorder");
                radioUseWhiteBorder.IsChecked = IntToBool(_useWhiteBorder);
                int _convertOnly = (Int32)myKey.GetValue("ConvertOnly");
                checkBoxConvertOnly.IsChecked = IntToBool(_convertOnly);
                int _convOnlyValue = (Int32)myKey.GetValue("ConvOnlyValue");
                sliderConvert.Value = _convOnlyValue;
            }
            catch
            {
                // As in the other groups, the (bool) casts need each IsChecked to be true or false
                // rather than null.
                myKey.SetValue("AudioSignal", BoolToInt((bool)checkBoxAudioSignal.IsChecked), RegistryValueKind.DWord);
                myKey.SetValue("KeepDate", BoolToInt((bool)checkBoxKeepDate.IsChecked), RegistryValueKind.DWord);
                myKey.SetValue("AddNumber", BoolToInt((bool)radioAddNumber.IsChecked), RegistryValueKind.DWord);
                myKey.SetValue("AddCustom", BoolToInt((bool)radioAddCustom.IsChecked), RegistryValueKind.DWord);
                myKey.SetValue("KeepName", BoolToInt((bool)radioKeepName.IsChecked), RegistryValueKind.DWord);
                // No kind is given, so the string is stored as a plain registry string value,
                // which matches the (string) cast on the read side.
                myKey.SetValue("CustomString", txtCustomString.Text);
                myKey.SetValue("UseBlackBorder", BoolToInt((bool)radioUseBlackBorder.IsChecked), RegistryValueKind.DWord);
                myKey.SetValue("UseWhiteBorder", BoolToInt((bool)radioUseWhiteBorder.IsChecked), RegistryValueKind.DWord);
                myKey.SetValue("ConvertOnly", BoolToInt((bool)checkBoxConvertOnly.IsChecked), RegistryValueKind.DWord);
                myKey.SetValue("ConvOnlyValue", (int)sliderConvert.Value, RegistryValueKind.DWord);
            }
            // Closes the key after all three groups, including any writes made by the catches.
            myKey.Close();
        }

        public void CloseControl()
        {

        }

        /// <summary>
        /// Any non-zero value counts as true, so a stored 2 or -1 checks the box, while only 0
        /// clears it.
        /// </summary>
        private bool IntToBool(int i)
        {
            if (i == 0)
            {
                return false;
            }
            else
            {
                return true;
            }            
        }

        /// <summary>
        /// Maps false to 0 and true to 1, the only values this control writes for its flags.
        /// </summary>
        private int BoolToInt(bool b)
        {
            if (b == false)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Hides the settings without touching the registry, so nothing changed on screen since the
        /// last save is stored.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.btnHideSettings_Click(null, null);
        }

        /// <summary>
        /// Writes the same names and value kinds that InitControl reads, so the next InitControl
        /// restores what was saved here.
        /// </summary>
        public void btnSave_Click(object sender, RoutedEventArgs e)
        {
            //
            // Save settings to registry
            //
            string mySubKey = mainWindow.g_sAppRegKey + @"\Settings";
            RegistryKey myKey;
            myKey = Registry.CurrentUser.CreateSubKey(mySubKey);

            myKey.SetValue("AutoMaximize", BoolToInt((bool)checkBoxStartMaximized.IsChecked), RegistryValueKind.DWord);
            myKey.SetValue("AutoUpdate", BoolToInt((bool)checkBoxAutoUpdate.IsChecked), RegistryValueKind.DWord);
            myKey.SetValue("CreateThumb", BoolToInt((bool)checkBoxThumbs.IsChecked), RegistryValueKind.DWord);
            // The (int) casts truncate slider values toward zero, so a slider at 2.7 is stored as
            // 2.
            myKey.SetValue("ThumbValue", (int)thumbSlider.Value, RegistryValueKind.DWord);
            myKey.SetValue("FeatureCount", (int)featureSlider.Value, RegistryValueKind.DWord);
            myKey.SetValue("DrawMotion", BoolToInt((bool)checkBoxDraw.IsChecked), RegistryValueKind.DWord);
            myKey.SetValue("Use3DIcons", BoolToInt((bool)checkBoxIcons.IsChecked), RegistryValueKind.DWord);
            
            myKey.SetValue("PreviewValue", (int)previewQualitySlider.Value, RegistryValueKind.DWord);
            myKey.SetValue("CPUMessage", BoolToInt((bool)checkBoxCPUMessage.IsChecked), RegistryValueKind.DWord);
            // Spelled out as if/else, but it stores the same 1 or 0 that BoolToInt would give.
            if ((bool)radioScrSingle.IsChecked == true) { myKey.SetValue("ScrSingle", 1, RegistryValueKind.DWord); }
            else { myKey.SetValue("ScrSingle", 0, RegistryValueKind.DWord); }
            if ((bool)radioScrEvery.IsChecked == true) { myKey.SetValue("ScrEvery", 1, RegistryValueKind.DWord); }
            else { myKey.SetValue("ScrEvery", 0, RegistryValueKind.DWord); }
            myKey.SetValue("ScrValue", (int)sliderScreenshot.Value, RegistryValueKind.DWord);
            myKey.SetValue("AllowDualView", BoolToInt((bool)checkBoxAllowDualView.IsChecked), RegistryValueKind.DWord);

            myKey.SetValue("AudioSignal", BoolToInt((bool)checkBoxAudioSignal.IsChecked), RegistryValueKind.DWord);
            myKey.SetValue("KeepDate", BoolToInt((bool)checkBoxKeepDate.IsChecked), RegistryValueKind.DWord);
            if ((bool)radioAddNumber.IsChecked == true) { myKey.SetValue("AddNumber", 1, RegistryValueKind.DWord); }
            else { myKey.SetValue("AddNumber", 0, RegistryValueKind.DWord); }
            if ((bool)radioAddCustom.IsChecked == true) { myKey.SetValue("AddCustom", 1, RegistryValueKind.DWord); }
            else { myKey.SetValue("AddCustom", 0, RegistryValueKind.DWord); }
            if ((bool)radioKeepName.IsChecked == true) { myKey.SetValue("KeepName", 1, RegistryValueKind.DWord); }
            else { myKey.SetValue("KeepName", 0, RegistryValueKind.DWord); }
            myKey.SetValue("CustomString", txtCustomString.Text);
            if ((bool)radioUseBlackBorder.IsChecked == true) { myKey.SetValue("UseBlackBorder", 1, RegistryValueKind.DWord); }
            else { myKey.SetValue("UseBlackBorder", 0, RegistryValueKind.DWord); }
            if ((bool)radioUseWhiteBorder.IsChecked == true) { myKey.SetValue("UseWhiteBorder", 1, RegistryValueKind.DWord); }
            else { myKey.SetValue("UseWhiteBorder", 0, RegistryValueKind.DWord); }
            myKey.SetValue("ConvertOnly", BoolToInt((bool)checkBoxConvertOnly.IsChecked), RegistryValueKind.DWord);
            myKey.SetValue("ConvOnlyValue", (int)sliderConvert.Value, RegistryValueKind.DWord);
            // The key is closed before the main window hides the settings panel.
            myKey.Close();

            mainWindow.btnHideSettings_Click(null, null);
        }

        /// <summary>
        /// Maps slider value 0 to preview_1.xml, 1 to preview_2.xml and 2 to preview_3.xml in the
        /// base directory. Any other value, such as 1.5, leaves the previous link in place.
        /// </summary>
        private void previewQualitySlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            sPreviewProfilePath = AppDomain.CurrentDomain.BaseDirectory;
            if (previewQualitySlider.Value == 0) { sPreviewProfileLink = sPreviewProfilePath + "preview_1.xml"; }
            if (previewQualitySlider.Value == 1) { sPreviewProfileLink = sPreviewProfilePath + "preview_2.xml"; }
            if (previewQualitySlider.Value == 2) { sPreviewProfileLink = sPreviewProfilePath + "preview_3.xml"; }
        }

        private void checkBoxAllowDualView_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void checkBoxAllowDualView_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void checkBoxAllowDualView_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void checkBoxAllowDualView_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Hands the update check to the main window, passing null for the sender and the event
        /// arguments.
        /// </summary>
        private void btnSearchUpdate_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.Update_Click(null, null);
        }

        /// <summary>
        /// Checked and Unchecked both call Switch3DIcons, which takes no argument, so the icon
        /// state follows the number of flips and not the box's value. The flag is set at the start
        /// of InitControl, so a change made by its Use3DIcons read does reach Switch3DIcons; only
        /// changes before InitControl are skipped.
        /// </summary>
        private void checkBoxIcons_Checked(object sender, RoutedEventArgs e)
        {
            // if app is loading, check boxes are set to default!
            if (bAppInitialized == false) { return; }

            mainWindow.ucConvertVideo.Switch3DIcons();
        }

        /// <summary>
        /// Same call as the Checked handler; each state change of the box counts as one switch.
        /// </summary>
        private void checkBoxIcons_Unchecked(object sender, RoutedEventArgs e)
        {
            // if app is loading, check boxes are set to default!
            if (bAppInitialized == false) { return; }

            mainWindow.ucConvertVideo.Switch3DIcons();
        }


        private void checkBoxNoFlow_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void checkBoxNoFlow_Unchecked(object sender, RoutedEventArgs e)
        {
            
        }

        private void checkBoxDraw_Checked(object sender, RoutedEventArgs e)
        {
            
        }

        private void checkBoxDraw_Unchecked(object sender, RoutedEventArgs e)
        {
            
        }

        private void previewQualitySlider_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void featureSlider_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void featureSlider_ValueChanged(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Resets the controls only. Nothing reaches the registry until Save is pressed.
        /// </summary>
        private void btnDefaultSettings_Click(object sender, RoutedEventArgs e)
        {
            iCoreCount = Environment.ProcessorCount;
            // The 1 set here is always replaced, because the two tests that follow cover every
            // core count; the result is 0 for one core and 2 otherwise.
            previewQualitySlider.Value = 1;
            if (iCoreCount <= 1) { previewQualitySlider.Value = 0; }
            if (iCoreCount >= 2) { previewQualitySlider.Value = 2; }
            checkBoxStartMaximized.IsChecked = false;
            checkBoxAutoUpdate.IsChecked = true;
            checkBoxThumbs.IsChecked = true;
            thumbSlider.Value = 1;
            featureSlider.Value = 32;
            checkBoxDraw.IsChecked = false;
            // After InitControl, changing this box from unchecked to checked raises Checked, which
            // calls Switch3DIcons.
            checkBoxIcons.IsChecked = true;
            checkBoxCPUMessage.IsChecked = true;
            radioScrSingle.IsChecked = true;
            radioScrEvery.IsChecked = false;
            sliderScreenshot.Value = 1;
            checkBoxAudioSignal.IsChecked = false;
            // KeepDate, the border radio buttons and AllowDualView are not reset here and keep
            // their current values.
            radioAddNumber.IsChecked = true;
            radioAddCustom.IsChecked = false;
            radioKeepName.IsChecked = false;
            // The same text lands in the registry at the next save, through the CustomString
            // value.
            txtCustomString.Text = "_makeme3D";
            checkBoxConvertOnly.IsChecked = false;
            sliderConvert.Value = 0;
        }

    }
}
