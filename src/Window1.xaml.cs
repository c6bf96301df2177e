/*
 * Sets up the main window around two user controls, ucConvertVideo and ucSettings. The constructor
 * hooks window moves and resizes to ucConvertVideo. Window_Loaded fills the public g_ fields,
 * initializes both controls, opens command-line files and runs the service checks. Window_Closing
 * closes both controls, and the button handlers swap the settings overlay or open the shop page.
 * The g_ fields are set only in Window_Loaded, so anything that reads them earlier sees their
 * defaults.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using Microsoft.Win32;
using Ralbevel.Common;

namespace MakeMe3D
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// These limits go to every RegSys here and to ServiceManager.Init, so all registration
        /// queries use the same values.
        /// </summary>
        private const int iMaxDemoDays = 30;
        private const int iMaxTrialDays = 30;

        public string g_sAppTitle;
        public string g_sAppRegKey;
        public bool g_bIsWindows7;
        public bool g_bQTFound;
        public bool g_bIsRegistered;

        public Window1()
        {
            this.InitializeComponent();
            // The handlers belong to ucConvertVideo, which exists only after InitializeComponent,
            // so these subscriptions must follow it.
            this.LocationChanged += new EventHandler(ucConvertVideo.mainWindow_LocationChanged);
            this.SizeChanged += new SizeChangedEventHandler(ucConvertVideo.mainWindow_SizeChanged);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // the title names the profile, thumbs and registry folders
            AssemblyTitleAttribute myAssemblyTitle = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            g_sAppTitle = myAssemblyTitle.Title;
            // The key path ends in the assembly title, so a different title gives a different key.
            g_sAppRegKey = "Software\\Ralbevel Media\\" + g_sAppTitle;
            // Windows 7 reports version 6.1, and later versions compare greater, so they also set
            // the flag.
            g_bIsWindows7 = Environment.OSVersion.Version >= new Version(6, 1);
            using (RegistryKey qtKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Apple Computer, Inc.\\QuickTime"))
            {
                // Only whether this local-machine key opens matters: OpenSubKey gives null for a
                // missing key, and no value inside it is read.
                g_bQTFound = (qtKey != null);
            }
            // The RegSys object is disposed as soon as this one value is read.
            using (RegSys regSys = new RegSys(iMaxDemoDays, iMaxTrialDays))
            {
                g_bIsRegistered = regSys.IsRegistered;
            }

            ucConvertVideo.InitControl();
            ucSettings.InitControl();

            // This checkbox is read only after ucSettings.InitControl has run.
            if (ucSettings.checkBoxStartMaximized.IsChecked == true)
            {
                this.WindowState = WindowState.Maximized;
            }

            // files named on the command line
            string[] aArgs = Environment.GetCommandLineArgs();
            // The loop starts at 1 because element 0 of GetCommandLineArgs is the program itself.
            // Each remaining argument is opened in order.
            for (int i = 1; i < aArgs.Length; i++)
            {
                ucConvertVideo.OpenCmdFile(aArgs[i]);
            }

            // Init gets the same day limits before any check runs. The upgrade check runs here
            // only when auto update is ticked.
            ServiceManager.Instance.Init(iMaxDemoDays, iMaxTrialDays);
            ServiceManager.Instance.CheckForService();
            ServiceManager.Instance.CheckForPlugin();
            if (ucSettings.checkBoxAutoUpdate.IsChecked == true)
            {
                ServiceManager.Instance.CheckForUpgrade();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ucConvertVideo.CloseControl();
            ucSettings.CloseControl();
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            // btnHideSettings_Click undoes exactly these three steps.
            ucSettings.Visibility = Visibility.Visible;
            ucConvertVideo.HideVideoWindow();
            ucConvertVideo.HideCutVideoWindow();
        }

        public void btnHideSettings_Click(object sender, RoutedEventArgs e)
        {
            ucSettings.Visibility = Visibility.Collapsed;
            ucConvertVideo.ShowVideoWindow();
            ucConvertVideo.ShowCutVideoWindow();
        }

        public void Update_Click(object sender, RoutedEventArgs e)
        {
            // This runs the upgrade check whatever the auto update setting, which gates it only in
            // Window_Loaded.
            ServiceManager.Instance.CheckForUpgrade();
        }

        public void btnBuyNow_Click(object sender, RoutedEventArgs e)
        {
            string sShopUrl;
            using (RegSys regSys = new RegSys(iMaxDemoDays, iMaxTrialDays))
            {
                sShopUrl = regSys.ShopUrl;
            }
            // The page opens only when the library returned a URL, and a null or empty one ends
            // the click silently.
            if (!string.IsNullOrEmpty(sShopUrl))
            {
                new WebWindow().ShowDialog(sShopUrl);
            }
        }
    }
}
