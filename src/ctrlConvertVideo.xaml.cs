/*
 * The code below is a WPF user control that sets up a video-to-3D conversion page. The constructor
 * builds the media and encoder helpers and picks default folders. InitControl must run later and
 * in a fixed order: it prepares a once-a-second CPU-load check, the two mini players and a
 * thumbnail folder. It then fills the 3D-mode combo from a language XML file and loads profiles
 * and settings. CloseControl undoes the session by aborting the encoder, deleting the thumbnail
 * folder and saving settings. The timer handler warns once when total CPU load reaches 99 percent.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Keys = System.Windows.Forms.Keys;
using EMRegSysLib;

namespace MakeMe3D
{
	/// <summary>
	/// Interaction logic for ctrlConvertVideo.xaml
	/// </summary>
	public partial class ctrlConvertVideo : System.Windows.Controls.UserControl
	{
        /// <summary>
        /// Dialog filter made of description|pattern pairs: the first pair lists the video
        /// extensions, separated by semicolons in the pattern part, and the second pair matches all
        /// files.
        /// </summary>
        public string stdFileFilter = "*.avi, *.asf, *.flv, *.divx, *.wmv, *.mkv, *.mov, *.mpg, *.mpeg, *.ts, *.mts, *.m2ts, *.mp4, *.3gp, *.3g2, *.dvr, *.pvr, *.tp0, *.tod, *.vro, *.mod|*.avi;*.asf;*.flv;*.divx;*.wmv;*.mkv;*.mov;*.mpg;*.mpeg;*.ts;*.mts;*.m2ts;*.mp4;*.3gp;*.3g2;*.dvr;*.pvr;*.tp0;*.tod;*.vro;*.mod|*.*|*.*";
        /// <summary>
        /// Taken from Application.Current.MainWindow in the constructor; InitControl and the timer
        /// handler read the app title and the settings page through it.
        /// </summary>
        private Window1 mainWindow;
        private bool bAppInitialized;
        
        /// <summary>
        /// Both helpers are created in the constructor, so they exist before InitControl runs;
        /// CloseControl calls Abort on the encoder.
        /// </summary>
        MediaReveal cMedia;
        BatchEncoder cEncoder;

        private string g_sExtension;
        private string g_sProfile;
        /// <summary>
        /// Ends with a backslash; points at the per-user profile folder, or the all-users one when
        /// the per-user folder does not exist.
        /// </summary>
        private string stdProfilePath;
        /// <summary>
        /// Always ends with a backslash once the constructor has run, so a file name can be
        /// appended directly.
        /// </summary>
        private string stdUserFolder;
        private string sLastFileDir;
        private string sLastFolderDir;
        private string sLastDVDDir;
        public bool bConverting;
        private bool bConvertCanceled;
        private string sCurConvertPath;
        private int iCurConvertIndex;
        private int iListFileCount;
        private int iSelectedAll;
        private int iSelectedCur;
        private double tLastSecRemaining;
        private int iVminBitrate;
        private int iVmedBitrate;
        private int iVmaxBitrate;
        private string sScrMinSize;
        private string sScrMedSize;
        private string sScrMaxSize;
        private double dMinFps;
        private double dMedFps;
        private double dMaxFps;
        private int iAminBitrate;
        private int iAmedBitrate;
        private int iAmaxBitrate;
        /// <summary>
        /// Per-session thumbnail folder; it is created in InitControl and deleted with all its
        /// contents in CloseControl.
        /// </summary>
        private string sThumbPath;
        private double dStartPosition;
        private double dStopPosition;
        private double dDuration;
        private DateTime dtConStartTime;
        private DateTime dtConCurTime;
        private DateTime dtConStopTime;
        public bool bPositionChanged;
        private eSOURCE_TYPE eSourceType;
        /// <summary>
        /// Starts at -1, which lies below any valid list index.
        /// </summary>
        private int iDVDLastSelectedIndex = -1;
        private bool bDVDSelectionChanged;
        private bool bFILESelectionChanged;
        private bool bDeleteEntries;
        private string sConvertCut = "";
        /// <summary>
        /// Windows Forms timer, so its Tick runs on the thread that pumps messages rather than on a
        /// worker thread.
        /// </summary>
        private System.Windows.Forms.Timer perfTimer;
        private System.Diagnostics.PerformanceCounter cpuCounter;
        /// <summary>
        /// Filled from Environment.ProcessorCount; the tick handler does nothing while it is zero
        /// or less.
        /// </summary>
        private int iCoreCount;
        private int iCpuLoad;
        

        /// <summary>
        /// InitializeComponent must come first, because the last lines write to named controls that
        /// it creates.
        /// </summary>
        public ctrlConvertVideo()
        {
            this.InitializeComponent();
            cMedia = new MediaReveal();
            cEncoder = new BatchEncoder();

            mainWindow = System.Windows.Application.Current.MainWindow as Window1;

            // get profile path
            stdProfilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            // The profile folder is named after the assembly's title attribute, while the
            // thumbnail folder in InitControl uses the main window's title.
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.Reflection.AssemblyTitleAttribute myAssemblyTitle = (System.Reflection.AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(assembly, typeof(System.Reflection.AssemblyTitleAttribute));
            stdProfilePath = stdProfilePath + "\\Ralbevel Media\\" + myAssemblyTitle.Title + "\\Profiles\\";
            DirectoryInfo dirInfo = new DirectoryInfo(stdProfilePath);
            // Only the per-user folder is tested; the all-users fallback is used without checking
            // that it exists.
            if (dirInfo.Exists == false)
            {
                stdProfilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                stdProfilePath = stdProfilePath + "\\Ralbevel Media\\" + myAssemblyTitle.Title + "\\Profiles\\";
            }

            // user folder
            stdUserFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // Removing everything but the last character leaves only that character, e.g.
            // "C:\Users\x\Documents" gives "s", so a backslash is appended in the else branch.
            String sLastChar = stdUserFolder.Remove(0, stdUserFolder.Length - 1);

            if (sLastChar == "\\")
            {
                stdUserFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }
            else
            {
                stdUserFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\";
            }

            this.TextboxConvertPath.Text = stdUserFolder;
            this.btnTargetPath.ToolTip = stdUserFolder;
        }

        /// <summary>
        /// Must run after the main window is assigned, since it reads mainWindow.g_sAppTitle, and
        /// before the timer handler can fire, since that handler uses cpuCounter.
        /// </summary>
        public void InitControl()
        {
            // init performance timer
            iCoreCount = Environment.ProcessorCount;
            // Any error while naming the counter is swallowed, so the counter may stay
            // unconfigured; reads in the tick handler are wrapped in their own try block.
            cpuCounter = new PerformanceCounter();
            try
            {
                cpuCounter.CategoryName = "Processor";
                cpuCounter.CounterName = "% Processor Time";
                cpuCounter.InstanceName = "_Total";
            }
            catch
            {
            }
            perfTimer = new System.Windows.Forms.Timer();
            perfTimer.Tick += new EventHandler(perfTimer_Tick);
            // One reading per second; the timer handler stops the timer after the first warning.
            perfTimer.Interval = 1000; //ms

            // init flag
            this.bAppInitialized = true;

            // init cutting player
            this.contrCutPlayer.InitMiniPlayer();

            // init preview player
            this.ctrlPreviewPlayer.InitMiniPlayer();

            // thumb path
            sThumbPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            sThumbPath = sThumbPath + "\\Ralbevel Media\\" + mainWindow.g_sAppTitle + "\\Thumbs\\";
            try
            {
                // CreateDirectory does nothing if the folder already exists; other failures are
                // ignored, and thumbnails would then have no folder.
                Directory.CreateDirectory(sThumbPath);
            }
            catch
            {
            }

            // language	
            XmlElement root = null;
            // The language file is read from the application's base directory; if it is missing or
            // malformed, root stays null.
            try
            {
                string stdXMLSourcePath = AppDomain.CurrentDomain.BaseDirectory;
                stdXMLSourcePath += "MakeMe3D.xml";
                XmlDocument dox = new XmlDocument();
                // With no resolver, external DTDs or entities referenced by the file are not
                // fetched.
                dox.XmlResolver = null;
                dox.Load(stdXMLSourcePath);
                root = dox.DocumentElement;
            }
            catch 
            {
            }

            // Set before the settings are loaded further down in this method.
            this.checkAutoFormat.IsChecked = true;

            // init combo3DMode
            try
            {
                // Clearing first lets a repeated call rebuild the list rather than append
                // duplicate entries.
                combo3DMode.Items.Clear();
            }
            catch
            {
            }

            // Every entry follows one pattern: Tag holds the 3D mode enum value, the text comes
            // from an attribute under /MakeMe3D/Mode3D, the main image shows the viewing glasses
            // and the sub-image shows the frame layout. The order of the Add calls fixes each
            // mode's combo index.
            ucComboItem item = new ucComboItem();
            item.Tag = HDX4MediaConverter2.EBEPF3DMode.BEPF_STEREO_HORIZONTAL;
            XmlNode text = root.SelectSingleNode("/MakeMe3D/Mode3D/@STEREO_HORIZONTAL");
            item.cbText.Text = text.Value;
            item.cbImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/glasNVIDIA.jpg"));
            item.cbSubImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/view3d_horizontal.png"));
            this.combo3DMode.Items.Add(item);

            // Index 1; the half-width variant of the side-by-side layout.
            item = new ucComboItem();
            item.Tag = HDX4MediaConverter2.EBEPF3DMode.BEPF_STEREO_HORIZONTAL_HALF;
            text = root.SelectSingleNode("/MakeMe3D/Mode3D/@STEREO_HORIZONTAL_HALF");
            item.cbText.Text = text.Value;
            item.cbImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/glasNVIDIA.jpg"));
            item.cbSubImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/view3d_horizontal_half.png"));
            this.combo3DMode.Items.Add(item);

            item = new ucComboItem();
            item.Tag = HDX4MediaConverter2.EBEPF3DMode.BEPF_STEREO_VERTICAL;
            text = root.SelectSingleNode("/MakeMe3D/Mode3D/@STEREO_VERTICAL");
            item.cbText.Text = text.Value;
            item.cbImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/glasPOL.jpg"));
            item.cbSubImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/view3d_vertical.png"));
            this.combo3DMode.Items.Add(item);

            item = new ucComboItem();
            item.Tag = HDX4MediaConverter2.EBEPF3DMode.BEPF_STEREO_VERTICAL_HALF;
            text = root.SelectSingleNode("/MakeMe3D/Mode3D/@STEREO_VERTICAL_HALF");
            item.cbText.Text = text.Value;
            item.cbImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/glasPOL.jpg"));
            item.cbSubImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/view3d_vertical_half.png"));
            this.combo3DMode.Items.Add(item);

            // Index 4; this entry and the next one share the display image rather than a glasses
            // image.
            item = new ucComboItem();
            item.Tag = HDX4MediaConverter2.EBEPF3DMode.BEPF_STEREO_INTERLACED;
            text = root.SelectSingleNode("/MakeMe3D/Mode3D/@STEREO_INTERLACED");
            item.cbText.Text = text.Value;
            item.cbImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/glasDISPLAY.jpg"));
            item.cbSubImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/view3d_interlaced.png"));
            this.combo3DMode.Items.Add(item);

            item = new ucComboItem();
            item.Tag = HDX4MediaConverter2.EBEPF3DMode.BEPF_COLUMN_INTERLEAVED;
            text = root.SelectSingleNode("/MakeMe3D/Mode3D/@COLUMN_INTERLEAVED");
            item.cbText.Text = text.Value;
            item.cbImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/glasDISPLAY.jpg"));
            item.cbSubImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/view3d_column.png"));
            this.combo3DMode.Items.Add(item);

            // Indexes 6 to 11 are the anaglyph modes, each color pair followed by its inverted
            // variant, and all of them share the single-view sub-image.
            item = new ucComboItem();
            item.Tag = HDX4MediaConverter2.EBEPF3DMode.BEPF_ANG_YELLOW_BLUE;
            text = root.SelectSingleNode("/MakeMe3D/Mode3D/@ANG_YELLOW_BLUE");
            item.cbText.Text = text.Value;
            item.cbImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/glasYB.jpg"));
            item.cbSubImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/view3d_single.png"));
            this.combo3DMode.Items.Add(item);

            item = new ucComboItem();
            item.Tag = HDX4MediaConverter2.EBEPF3DMode.BEPF_ANG_YELLOW_BLUE_INV;
            text = root.SelectSingleNode("/MakeMe3D/Mode3D/@ANG_YELLOW_BLUE_INV");
            item.cbText.Text = text.Value;
            item.cbImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/glasYB.jpg"));
            item.cbSubImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/view3d_single.png"));
            this.combo3DMode.Items.Add(item);

            item = new ucComboItem();
            item.Tag = HDX4MediaConverter2.EBEPF3DMode.BEPF_ANG_RED_CYAN;
            text = root.SelectSingleNode("/MakeMe3D/Mode3D/@ANG_RED_CYAN");
            item.cbText.Text = text.Value;
            item.cbImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/glasRC.jpg"));
            item.cbSubImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/view3d_single.png"));
            this.combo3DMode.Items.Add(item);

            item = new ucComboItem();
            item.Tag = HDX4MediaConverter2.EBEPF3DMode.BEPF_ANG_RED_CYAN_INV;
            text = root.SelectSingleNode("/MakeMe3D/Mode3D/@ANG_RED_CYAN_INV");
            item.cbText.Text = text.Value;
            item.cbImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/glasRC.jpg"));
            item.cbSubImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/view3d_single.png"));
            this.combo3DMode.Items.Add(item);

            item = new ucComboItem();
            item.Tag = HDX4MediaConverter2.EBEPF3DMode.BEPF_ANG_GREEN_MAGENTA;
            text = root.SelectSingleNode("/MakeMe3D/Mode3D/@ANG_GREEN_MAGENTA");
            item.cbText.Text = text.Value;
            item.cbImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/glasGM.jpg"));
            item.cbSubImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/view3d_single.png"));
            this.combo3DMode.Items.Add(item);

            item = new ucComboItem();
            item.Tag = HDX4MediaConverter2.EBEPF3DMode.BEPF_ANG_GREEN_MAGENTA_INV;
            text = root.SelectSingleNode("/MakeMe3D/Mode3D/@ANG_GREEN_MAGENTA_INV");
            item.cbText.Text = text.Value;
            item.cbImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/glasGM.jpg"));
            item.cbSubImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/view3d_single.png"));
            this.combo3DMode.Items.Add(item);

            // Index 12; the enum value ends in LH but the text attribute is named LEFT_EYE, so the
            // two names differ.
            item = new ucComboItem();
            item.Tag = HDX4MediaConverter2.EBEPF3DMode.BEPF_NOSTEREO_LH;
            text = root.SelectSingleNode("/MakeMe3D/Mode3D/@LEFT_EYE");
            item.cbText.Text = text.Value;
            item.cbImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/eye_l.jpg"));
            item.cbSubImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/view3d_eye_left.png"));
            this.combo3DMode.Items.Add(item);

            item = new ucComboItem();
            item.Tag = HDX4MediaConverter2.EBEPF3DMode.BEPF_NOSTEREO_RH;
            text = root.SelectSingleNode("/MakeMe3D/Mode3D/@RIGHT_EYE");
            item.cbText.Text = text.Value;
            item.cbImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/eye_r.jpg"));
            item.cbSubImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/view3d_eye_right.png"));
            // The right-eye entry stays in Items as index 13, the last of 14 entries, but is
            // collapsed, so it is hidden in the dropdown while still existing in the list.
            item.Visibility = Visibility.Collapsed;
            this.combo3DMode.Items.Add(item);

            // select first
            this.combo3DMode.SelectedIndex = 0;

            // init profile combo
            LoadVideoProfiles();

            // init in 2 out profiles
            LoadIn2OutProfiles();

            // settings
            LoadSettings();

            // init info line
            EnhanceInformation();


        }

        /// <summary>
        /// Each cleanup step has its own try block, so a failed abort or a locked thumbnail file
        /// does not stop the settings from being saved.
        /// </summary>
        public void CloseControl()
        {

            // abort encoding
            try
            {
                cEncoder.Abort();
            }
            catch
            {
            }

            // delete previews and thumbs
            try
            {
                // Recursive delete removes the folder together with every thumbnail left in it.
                Directory.Delete(sThumbPath, true);
            }
            catch
            {
            }

            // Not wrapped, so an exception from saving settings reaches the caller.
            SaveSettings();
        }

        /// <summary>
        /// Runs once per second; it shows a warning and stops the timer the first time the total
        /// load reaches the threshold.
        /// </summary>
        private void perfTimer_Tick(object sender, EventArgs e)
        {
            if (iCoreCount <= 0)
            {
                return;
            }

            // IsChecked is a nullable bool: only an explicit false skips the check, while true and
            // the indeterminate null both let it run.
            if (mainWindow.ucSettings.checkBoxCPUMessage.IsChecked == false && mainWindow.ucSettings.checkBoxCPUMessage.IsChecked != null)
            {
                return;
            }

            // A PerformanceCounter returns 0 from its first NextValue call after creation, so the
            // first tick never warns.
            try
            {
                // The "_Total" instance is already averaged over all cores on a 0 to 100 scale, so
                // the reading is compared with the 99 threshold as it is.
                iCpuLoad = (int)cpuCounter.NextValue();

                // The cast truncates, e.g. 99.7 becomes 99 and warns, while 98.9 becomes 98 and
                // does not.
                if (iCpuLoad >= 99)
                {
                    // The language file is loaded again here to fetch the warning text at the
                    // moment it is needed.
                    string stdXMLSourcePath = AppDomain.CurrentDomain.BaseDirectory;
                    stdXMLSourcePath += "MakeMe3D.xml";
                    XmlDocument dox = new XmlDocument();
                    dox.XmlResolver = null;
                    dox.Load(stdXMLSourcePath);
                    XmlElement root = dox.DocumentElement;
                    XmlNode text = null;
                    text = root.SelectSingleNode("/MakeMe3D/Messages/@TXT_CPU_FULL");

                    // Show rather than ShowDialog keeps the window modeless, so the handler
                    // returns at once.
                    wndAddResolution winCPUWarning = new wndAddResolution(text.Value);
                    winCPUWarning.Show();

                    // Stopping the timer means the warning appears once; the timer must be started
                    // again for further checks.
                    perfTimer.Stop();
                    return;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// P/Invoke declaration of the COM function CoGetClassObject; with PreserveSig false, a
        /// failing HRESULT is raised as an exception and the returned interface comes back as the
        /// result.
        /// </summary>
        [DllImport("ole32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern object CoGetClassObject([In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, CLSCTX dwClsContext, IntPtr pServerInfo, [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);
    }
		
}
