/*
 * Builds the whole converter control in code and keeps a field for every element.
 * InitializeComponent creates each element, wires its events to handlers, parents it with
 * AddLayoutChildren, places grid children with SetLayoutCells, and registers fade storyboards and
 * brushes as resources. SplitGrid holds the preview, list and settings areas. The conversion,
 * advanced and cut grids are white overlays in the same root cell, and they start Hidden. The
 * static helpers turn compact strings into grid cells, list columns, combo items and context
 * menus. The order of children matters, because SetLayoutCells matches its cell list to children
 * by index.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using MakeMe3D.VideoDVDListData;
using MakeMe3D.VideoFileListData;

namespace MakeMe3D
{
    public partial class ctrlConvertVideo : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// These bit values mirror the Windows CLSCTX constants, so they must not be renumbered.
        /// [Flags] lets them be combined with "|".
        /// </summary>
        [Flags]
        private enum CLSCTX : uint
        {
            CLSCTX_INPROC_SERVER = 1u,
            CLSCTX_INPROC_HANDLER = 2u,
            CLSCTX_LOCAL_SERVER = 4u,
            CLSCTX_INPROC_SERVER16 = 8u,
            CLSCTX_REMOTE_SERVER = 16u,
            CLSCTX_INPROC_HANDLER16 = 32u,
            CLSCTX_RESERVED1 = 64u,
            CLSCTX_RESERVED2 = 128u,
            CLSCTX_RESERVED3 = 256u,
            CLSCTX_RESERVED4 = 512u,
            CLSCTX_NO_CODE_DOWNLOAD = 1024u,
            CLSCTX_RESERVED5 = 2048u,
            CLSCTX_NO_CUSTOM_MARSHAL = 4096u,
            CLSCTX_ENABLE_CODE_DOWNLOAD = 8192u,
            CLSCTX_NO_FAILURE_LOG = 16384u,
            CLSCTX_DISABLE_AAA = 32768u,
            CLSCTX_ENABLE_AAA = 65536u,
            /// <summary>
            /// Each single flag is a distinct power of two, from 1 up to 131072, so any combination
            /// can be taken apart again by bit tests.
            /// </summary>
            CLSCTX_FROM_DEFAULT_CONTEXT = 131072u,
            /// <summary>
            /// In-process server plus handler: 1 | 2 = 3.
            /// </summary>
            CLSCTX_INPROC = 3u,
            /// <summary>
            /// In-process, local and remote server: 1 | 4 | 16 = 21.
            /// </summary>
            CLSCTX_SERVER = 21u,
            /// <summary>
            /// CLSCTX_SERVER plus the in-process handler: 21 | 2 = 23.
            /// </summary>
            CLSCTX_ALL = 23u,
        }

        /// <summary>
        /// The methods must stay in this order, because COM calls them by vtable slot.
        /// CreateInstance and LockServer come first since interop does not carry over
        /// IClassFactory's slots. Reordering or removing any of them would call the wrong native
        /// method.
        /// </summary>
        [ComImport]
        [Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IClassFactory2
        {
            /// <summary>
            /// The Guid goes in by reference (LPStruct), as COM's REFIID expects, and the result
            /// comes back as a COM interface pointer wrapped in an object.
            /// </summary>
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance([In] [MarshalAs(UnmanagedType.Interface)] object unused, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid iid);

            /// <summary>
            /// The Win32 BOOL is four bytes, so an int matches it. A nonzero value locks the server
            /// and zero unlocks it.
            /// </summary>
            void LockServer(int fLock);

            /// <summary>
            /// The result comes back as a bare IntPtr, so the marshaller converts nothing, and any
            /// data it points to must be read by hand.
            /// </summary>
            IntPtr GetLicInfo();

            /// <summary>
            /// The key comes back as a BSTR, which the marshaller frees after it copies it into the
            /// string.
            /// </summary>
            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([In] [MarshalAs(UnmanagedType.U4)] int reserved);

            /// <summary>
            /// The key passed here is the kind that RequestLicKey returns. A null outer object
            /// means the new instance is not aggregated.
            /// </summary>
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic([In] [MarshalAs(UnmanagedType.Interface)] object pUnkOuter, [In] [MarshalAs(UnmanagedType.Interface)] object pUnkReserved, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid iid, [In] [MarshalAs(UnmanagedType.BStr)] string bstrKey);
        }

        /// <summary>
        /// The explicit int base keeps -1, 0 and 1 unchanged when values are cast to and from int.
        /// </summary>
        private enum eSOURCE_TYPE : int
        {
            /// <summary>
            /// -1 marks that no source is chosen, which keeps it apart from the real sources that
            /// start at 0.
            /// </summary>
            SOURCE_TYPE_NONE = -1,
            SOURCE_TYPE_FILE = 0,
            SOURCE_TYPE_DVD = 1,
        }

        // # # # LAYOUT ELEMENTS # # #
        internal ctrlConvertVideo UserControl;
        /// <summary>
        /// LayoutRoot gets no row or column definitions, so SplitGrid and the three overlays all
        /// fill its single cell.
        /// </summary>
        internal Grid LayoutRoot;
        /// <summary>
        /// Has two rows, star and Auto, and two star columns. The cells "0,0 0,1 1" put the preview
        /// top left, the lists top right and the settings across the whole bottom row.
        /// </summary>
        internal Grid SplitGrid;

        // # Preview area
        internal Grid gridPreview;
        internal TextBlock txtTabView;
        internal DockPanel stackFormat_Copy;
        internal CheckBox check3DFlip;
        internal Image icon3D_flip;
        internal ComboBox combo3DMode;
        internal Grid gridCompareView;
        internal TextBlock txtCompareEnhanced;
        internal Border borderComparePreview;
        /// <summary>
        /// Sits inside borderComparePreview, which shares gridCompareView with txtCompareEnhanced,
        /// the text in row 0 and the player in the star row 1.
        /// </summary>
        internal controlMiniPlayer ctrlPreviewPlayer;
        internal Grid gridWorking;
        internal Border playerControl;
        /// <summary>
        /// Docked to the top of playerPanel, above the time, the buttons and the volume. Only its
        /// preview left-button down and up are handled, not ValueChanged.
        /// </summary>
        internal Slider playerSlider;
        internal TextBlock txtTime;
        internal StackPanel dockPlayerButton;
        internal Button btnPlayerCut;
        internal Image iconPlayerCut;
        internal Button btnPlayerBackward;
        internal Image iconPlayerBackward;
        internal Button btnPlayerPause;
        internal Image iconPlayerPause;
        internal Button btnPlayerPlay;
        internal Image iconPlayerPlay;
        internal Button btnPlayerStop;
        internal Image iconPlayerStop;
        internal Button btnPlayerForward;
        internal Image iconPlayerForward;
        internal Button btnPlayerCapture;
        internal Image iconPlayerCapture;
        internal Border stackVolume;
        /// <summary>
        /// Runs from 0 to 100 and starts at 100. The four volSlider brush resources are looked up
        /// by their key strings, so those keys must stay as they are.
        /// </summary>
        internal Slider volSlider;
        internal Button btnCapture;
        internal Image iconCapturePlayer;
        internal Button btnCut;
        internal Image iconCutPlayer;

        // # Video list area
        internal Grid gridListview;
        internal TextBlock txtTabList;
        internal TextBlock txtTabImageCount;
        internal Button btnOpenVideoDVD;
        internal Image icon3D_dvd;
        internal Button btnOpenFile;
        internal Image icon3D_file;
        internal Button btnOpenFolder;
        internal Image icon3D_folder;
        internal CheckBox checkSubFolder;
        /// <summary>
        /// Its ItemsSource is an ObservableCollection&lt;VideoFileListItem&gt;, so adding or
        /// removing rows updates the view. AllowDrop is set so that listViewVideoFiles_Drop
        /// receives dropped data.
        /// </summary>
        internal ListView listViewVideoFiles;
        /// <summary>
        /// The first column, a CheckBox bound to IsSelected. IsChecked binds two-way by default, so
        /// ticking writes back to the row.
        /// </summary>
        internal GridViewColumn lvCheckColumn;
        /// <summary>
        /// Shares row 1 of gridListview with listViewVideoFiles, both spanning all six columns, and
        /// starts Hidden. Its row style binds each ListViewItem's Visibility to the item's
        /// Visibility, which keeps collapsed chapter rows out of view. Its ItemsSource is the
        /// ObservableCollection&lt;VideoDVDListItem&gt; that MediaReveal.AnalyzeVideoDVD casts and
        /// appends to.
        /// </summary>
        internal ListView listViewVideoDVD;

        // # Settings area
        internal Grid MainGrid;
        internal TextBlock txtTabOptimize;
        internal Button btnDefault3DSettings;
        internal TextBlock txtTabOutput;
        internal CheckBox checkBoxNoFlow;
        internal CheckBox checkBoxSwitchDirection;
        internal DockPanel dock3Dlabels;
        internal Grid stackEnhance1;
        internal DockPanel dock3Dsettings;
        internal Grid stackEnhance;
        internal DockPanel stackBrightness;
        internal Image icon3D_bright_min;
        internal Image icon3D_bright_max;
        /// <summary>
        /// Runs from -100 to 100 in whole steps, as set up by CreateLayout3DSlider. slider3Ddepth
        /// has the same range, and slider3Dframes runs from 0 to 10.
        /// </summary>
        internal Slider slider3Dbrightness;
        internal DockPanel stackDepthEffect;
        internal Image icon3D_depth_min;
        internal Image icon3D_depth_max;
        internal Slider slider3Ddepth;
        internal DockPanel stackFrameOffset;
        internal Image icon3D_frame_min;
        internal TextBlock textPlusMinus;
        internal Image icon3D_frame_max;
        internal Slider slider3Dframes;
        internal WrapPanel settingsPanel;
        internal CheckBox checkAutoFormat;
        internal StackPanel stackType;
        internal ComboBox comboType;
        internal StackPanel stackFormat;
        internal ComboBox comboFormat;
        internal StackPanel stackQuality;
        /// <summary>
        /// Snaps to three positions, 0, 1 and 2.
        /// </summary>
        internal Slider convertQualitySlider;
        internal Button btnAdvanced;
        internal Button btnTargetPath;
        /// <summary>
        /// This is a TextBlock, so the path cannot be typed in. It only changes through the
        /// handlers wired to btnTargetPath_Click.
        /// </summary>
        internal TextBlock TextboxConvertPath;
        internal Button btnStart;
        internal Image icon3D_start;
        internal Button btnBuy;

        // # Conversion area
        internal Grid gridConvert;
        internal TextBlock txtInfoFile;
        internal TextBlock txtInfo3DMode;
        internal TextBlock txtInfoQuality;
        internal TextBlock txtInfoFormat;
        internal TextBlock txtInfoOutput;
        internal TextBlock txtInfoResolution;
        /// <summary>
        /// gridConvert places this bar in row 6, a fixed 20 pixels high, across all four columns.
        /// progConvertAll fills columns 0 to 2 of the next 20-pixel row, with txtConvertAll beside
        /// it in column 3.
        /// </summary>
        internal ProgressBar progConvertCurrent;
        internal ProgressBar progConvertAll;
        internal TextBlock txtConvertAll;
        internal TextBlock txtConvertStatus;
        internal Button btnOpenOutputPath;
        internal Button btnCancelConvert;
        internal Button btnConvertDone;
        internal CheckBox checkBoxShutdown;
        internal Path GroupSeperatorLine_Copy2;
        internal TextBlock txtConvertStartTime;
        internal TextBlock txtConvertStopTime;

        // # Advanced settings area
        internal Grid gridAdvanced;
        internal TextBlock settingsAdvancedLabel;
        internal WrapPanel settingsVideoPanel;
        /// <summary>
        /// Its SelectionChanged is wired to comboChannels_SelectionChanged, the same handler that
        /// comboChannels uses, so that handler gets either combo as sender.
        /// </summary>
        internal ComboBox comboScreensize;
        internal DockPanel dockSlider_Copy;
        internal Slider videorateSlider;
        internal ComboBox comboFramerate;
        internal WrapPanel settingsAudioPanel;
        internal ComboBox comboChannels;
        internal ComboBox comboAudioBitrate;
        internal ComboBox comboSamplerate;
        internal WrapPanel settingsAdvancedPanel;
        internal ComboBox comboStretch;
        internal StackPanel stackKeepResolution;
        /// <summary>
        /// Its items are "Original resolution" at index 0 and "Selected resolution" at index 1.
        /// comboKeepFramerate follows the same pattern.
        /// </summary>
        internal ComboBox comboKeepResolution;
        internal StackPanel stackEnhanceMode;
        internal ComboBox comboResizeMode;
        internal StackPanel stackKeepFramerate;
        internal ComboBox comboKeepFramerate;
        /// <summary>
        /// Index 0 is the "No split" text, and the other three items are plain number strings, so
        /// code that reads the choice gets a string.
        /// </summary>
        internal ComboBox comboSplitSize;
        internal Button btnSaveAdvanced;
        internal Button btnCancelAdvanced;
        internal Path GroupSeperatorLine_Copy1;
        internal Button btnDefaultSettings;

        // # Cut area
        internal Grid gridCut;
        /// <summary>
        /// The cut overlay has its own player, separate from ctrlPreviewPlayer, with its own slider
        /// and buttons.
        /// </summary>
        internal controlMiniPlayer contrCutPlayer;
        internal Border playerControl_Copy;
        /// <summary>
        /// Like playerSlider, it is docked to the top, and only its preview left-button down and up
        /// are handled.
        /// </summary>
        internal Slider playerCutSlider;
        internal StackPanel dockPlayerButton1;
        internal Button btnPlayerCut1;
        internal Image iconPlayerCut1;
        internal Button btnPlayerBackward1;
        internal Image iconPlayerBackward1;
        internal Button btnCutPlayerPause;
        internal Image iconPlayerPause1;
        internal Button btnCutPlayerPlay;
        internal Image iconPlayerPlay1;
        internal Button btnCutPlayerStop;
        internal Image iconPlayerStop1;
        internal Button btnPlayerForward1;
        internal Image iconPlayerForward1;
        internal Button btnPlayerCapture1;
        internal Image iconPlayerCapture1;
        internal TextBlock txtCutTime;
        /// <summary>
        /// gridCut puts Set start at row 3, column 0, beside tbStartTime at 3,1. Set stop and
        /// tbEndTime fill row 4 the same way.
        /// </summary>
        internal Button btnSetStart;
        internal Button btnSetStop;
        /// <summary>
        /// tbStartTime, tbEndTime and TextboxCutDuration are TextBoxes, so unlike tbDurationTime
        /// they can be typed into.
        /// </summary>
        internal TextBox tbStartTime;
        internal TextBox tbEndTime;
        internal TextBox TextboxCutDuration;
        internal TextBlock tbDurationTime;
        internal Button btnSaveCut;
        internal Button btnCancelCut;
        internal Path GroupSeperatorLine_Copy;
        internal Button btnResetCut;

        // # # # LAYOUT CONSTRUCTION # # #
        public void InitializeComponent()
        {
            UserControl = this;

            // # Chapter entries react on a click
            Style chapterStyle = new Style(typeof(ContentControl));
            chapterStyle.Setters.Add(new EventSetter(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(btnChapter_MouseLeftButtonUp)));
            Resources.Add(typeof(ContentControl), chapterStyle);

            LayoutRoot = new Grid();
            SplitGrid = new Grid();

            // # Preview area
            gridPreview = new Grid();
            gridPreview.SizeChanged += new SizeChangedEventHandler(gridPreview_SizeChanged);
            txtTabView = new TextBlock();

            stackFormat_Copy = new DockPanel();
            check3DFlip = new CheckBox { ToolTip = "Flip" };
            check3DFlip.Checked += new RoutedEventHandler(check3DFlip_Checked);
            check3DFlip.Unchecked += new RoutedEventHandler(check3DFlip_Unchecked);
            icon3D_flip = new Image();
            check3DFlip.Content = icon3D_flip;
            combo3DMode = new ComboBox();
            combo3DMode.SelectionChanged += new SelectionChangedEventHandler(combo3DMode_SelectionChanged);
            AddLayoutChildren(stackFormat_Copy, check3DFlip, combo3DMode);

            gridCompareView = new Grid();
            txtCompareEnhanced = new TextBlock();
            borderComparePreview = new Border();
            ctrlPreviewPlayer = new controlMiniPlayer();
            borderComparePreview.Child = ctrlPreviewPlayer;
            AddLayoutChildren(gridCompareView, txtCompareEnhanced, borderComparePreview);

            gridWorking = new Grid();

            playerControl = new Border();
            playerSlider = new Slider();
            DockPanel.SetDock(playerSlider, Dock.Top);
            playerSlider.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(slider_PreviewMouseLeftButtonDown);
            playerSlider.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(slider_PreviewMouseLeftButtonUp);
            txtTime = new TextBlock();

            dockPlayerButton = new StackPanel();
            dockPlayerButton.Orientation = Orientation.Horizontal;
            btnPlayerCut = CreateLayoutIconButton(out iconPlayerCut, "Cut");
            btnPlayerBackward = CreateLayoutIconButton(out iconPlayerBackward, "Backward");
            btnPlayerPause = CreateLayoutIconButton(out iconPlayerPause, "Pause");
            btnPlayerPause.Click += new RoutedEventHandler(btnPlayerPause_Click);
            btnPlayerPlay = CreateLayoutIconButton(out iconPlayerPlay, "Play");
            btnPlayerPlay.Click += new RoutedEventHandler(btnPlayerPlay_Click);
            btnPlayerStop = CreateLayoutIconButton(out iconPlayerStop, "Stop");
            btnPlayerStop.Click += new RoutedEventHandler(btnPlayerStop_Click);
            btnPlayerForward = CreateLayoutIconButton(out iconPlayerForward, "Forward");
            btnPlayerCapture = CreateLayoutIconButton(out iconPlayerCapture, "Capture");
            AddLayoutChildren(dockPlayerButton, btnPlayerCut, btnPlayerBackward, btnPlayerPause, btnPlayerPlay, btnPlayerStop, btnPlayerForward, btnPlayerCapture);

            stackVolume = new Border();
            volSlider = new Slider { Maximum = 100, Value = 100, Width = 80 };
            volSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(volSlider_ValueChanged);
            stackVolume.Child = volSlider;

            btnCapture = CreateLayoutIconButton(out iconCapturePlayer, "Capture");
            btnCapture.Click += new RoutedEventHandler(btnCapture_Click);
            btnCut = CreateLayoutIconButton(out iconCutPlayer, "Cut");
            btnCut.Click += new RoutedEventHandler(btnCut_Click);

            DockPanel playerPanel = new DockPanel();
            AddLayoutChildren(playerPanel, playerSlider, txtTime, dockPlayerButton, stackVolume, btnCapture, btnCut);
            playerControl.Child = playerPanel;

            AddLayoutChildren(gridPreview, txtTabView, stackFormat_Copy, gridCompareView, gridWorking, playerControl);

            // # Video list area
            gridListview = new Grid();
            gridListview.SizeChanged += new SizeChangedEventHandler(gridListview_SizeChanged);
            txtTabList = new TextBlock();
            txtTabImageCount = new TextBlock();
            btnOpenVideoDVD = CreateLayoutIconButton(out icon3D_dvd, "Open DVD");
            btnOpenVideoDVD.Click += new RoutedEventHandler(btnOpenVideoDVD_Click);
            btnOpenFile = CreateLayoutIconButton(out icon3D_file, "Open files");
            btnOpenFile.Click += new RoutedEventHandler(btnOpenFile_Click);
            btnOpenFolder = CreateLayoutIconButton(out icon3D_folder, "Open folder");
            btnOpenFolder.Click += new RoutedEventHandler(btnOpenFolder_Click);
            checkSubFolder = new CheckBox { Content = "Subfolders" };

            listViewVideoFiles = new ListView();
            listViewVideoFiles.Drop += new DragEventHandler(listViewVideoFiles_Drop);
            listViewVideoFiles.KeyDown += new KeyEventHandler(listViewVideoFiles_KeyDown);
            listViewVideoFiles.SelectionChanged += new SelectionChangedEventHandler(listViewVideoFiles_SelectionChanged);
            GridView videoFilesView = new GridView();
            lvCheckColumn = new GridViewColumn();
            lvCheckColumn.CellTemplate = CreateLayoutTemplate("<CheckBox IsChecked='{Binding IsSelected}'/>");
            videoFilesView.Columns.Add(lvCheckColumn);
            AddLayoutColumns(videoFilesView, "Name|FileName|Format|FileFormat|Duration|FileDuration|Size|FileSize|Cut|CutString");
            listViewVideoFiles.View = videoFilesView;
            listViewVideoFiles.ItemsSource = new ObservableCollection<VideoFileListItem>();
            listViewVideoFiles.AllowDrop = true;
            listViewVideoFiles.ContextMenu = CreateLayoutContextMenu("Information|Open folder|Cut|Check|Uncheck|Check all|Uncheck all|Delete|Delete all",
                new RoutedEventHandler(menuInformation_Click),
                new RoutedEventHandler(menuOpenPath_Click),
                new RoutedEventHandler(menuCut_Click),
                new RoutedEventHandler(menuCheckItem_Click),
                new RoutedEventHandler(menuUncheckItem_Click),
                new RoutedEventHandler(menuCheckAll_Click),
                new RoutedEventHandler(menuUncheckAll_Click),
                new RoutedEventHandler(menuDeleteItem_Click),
                new RoutedEventHandler(menuDeleteAll_Click));

            listViewVideoDVD = new ListView();
            GridView videoDVDView = new GridView();
            videoDVDView.Columns.Add(new GridViewColumn { CellTemplate = CreateLayoutTemplate("<ContentControl Content='{Binding TitleNode}' Width='12'/>") });
            videoDVDView.Columns.Add(new GridViewColumn { CellTemplate = CreateLayoutTemplate("<CheckBox IsChecked='{Binding IsSelected}'/>") });
            AddLayoutColumns(videoDVDView, "Name|FileName|Duration|FileDuration|Cut|CutString");
            listViewVideoDVD.View = videoDVDView;
            Style dvdRowStyle = new Style(typeof(ListViewItem));
            dvdRowStyle.Setters.Add(new Setter(UIElement.VisibilityProperty, new Binding("Visibility")));
            listViewVideoDVD.ItemContainerStyle = dvdRowStyle;
            listViewVideoDVD.ItemsSource = new ObservableCollection<VideoDVDListItem>();
            listViewVideoDVD.Visibility = Visibility.Hidden;
            listViewVideoDVD.KeyDown += new KeyEventHandler(listViewVideoDVD_KeyDown);
            listViewVideoDVD.SelectionChanged += new SelectionChangedEventHandler(listViewVideoDVD_SelectionChanged);
            listViewVideoDVD.ContextMenu = CreateLayoutContextMenu("Information|Open folder|Cut|Check|Uncheck|Check all|Uncheck all|Delete all",
                new RoutedEventHandler(menuDVDInformation_Click),
                new RoutedEventHandler(menuDVDOpenPath_Click),
                new RoutedEventHandler(menuCutDVDItem_Click),
                new RoutedEventHandler(menuDVDCheckItem_Click),
                new RoutedEventHandler(menuDVDUncheckItem_Click),
                new RoutedEventHandler(menuDVDCheckAll_Click),
                new RoutedEventHandler(menuDVDUncheckAll_Click),
                new RoutedEventHandler(DVDItemDelete_Click));

            AddLayoutChildren(gridListview, txtTabList, txtTabImageCount, btnOpenVideoDVD, btnOpenFile, btnOpenFolder, checkSubFolder, listViewVideoFiles, listViewVideoDVD);

            // # Settings area
            MainGrid = new Grid();
            txtTabOptimize = new TextBlock();
            btnDefault3DSettings = new Button { Content = "Default" };
            btnDefault3DSettings.Click += new RoutedEventHandler(btnDefault3DSettings_Click);
            txtTabOutput = new TextBlock();

            checkBoxNoFlow = new CheckBox { Content = "No flow" };
            checkBoxNoFlow.Checked += new RoutedEventHandler(checkBoxNoFlow_Checked);
            checkBoxNoFlow.Unchecked += new RoutedEventHandler(checkBoxNoFlow_Unchecked);
            checkBoxNoFlow.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(checkBoxNoFlow_PreviewMouseLeftButtonUp);
            checkBoxNoFlow.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(checkBoxNoFlow_PreviewMouseLeftButtonDown);

            checkBoxSwitchDirection = new CheckBox { Content = "Switch direction" };
            checkBoxSwitchDirection.Checked += new RoutedEventHandler(checkBoxSwitchDirection_Checked);
            checkBoxSwitchDirection.Unchecked += new RoutedEventHandler(checkBoxSwitchDirection_Unchecked);
            checkBoxSwitchDirection.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(checkBoxSwitchDirection_PreviewMouseLeftButtonUp);
            checkBoxSwitchDirection.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(checkBoxSwitchDirection_PreviewMouseLeftButtonDown);

            dock3Dlabels = new DockPanel();
            stackEnhance1 = new Grid();
            dock3Dlabels.Children.Add(stackEnhance1);

            dock3Dsettings = new DockPanel();
            stackEnhance = new Grid();

            stackBrightness = new DockPanel();
            icon3D_bright_min = new Image();
            icon3D_bright_max = new Image();
            slider3Dbrightness = CreateLayout3DSlider(-100, 100);
            AddLayoutChildren(stackBrightness, icon3D_bright_min, icon3D_bright_max, slider3Dbrightness);

            stackDepthEffect = new DockPanel();
            icon3D_depth_min = new Image();
            icon3D_depth_max = new Image();
            slider3Ddepth = CreateLayout3DSlider(-100, 100);
            AddLayoutChildren(stackDepthEffect, icon3D_depth_min, icon3D_depth_max, slider3Ddepth);

            stackFrameOffset = new DockPanel();
            icon3D_frame_min = new Image();
            textPlusMinus = new TextBlock();
            icon3D_frame_max = new Image();
            slider3Dframes = CreateLayout3DSlider(0, 10);
            AddLayoutChildren(stackFrameOffset, icon3D_frame_min, textPlusMinus, icon3D_frame_max, slider3Dframes);

            AddLayoutChildren(stackEnhance, stackBrightness, stackDepthEffect, stackFrameOffset);
            dock3Dsettings.Children.Add(stackEnhance);

            settingsPanel = new WrapPanel();
            checkAutoFormat = new CheckBox { Content = "Auto format" };
            checkAutoFormat.Checked += new RoutedEventHandler(checkAutoFormat_Checked);
            checkAutoFormat.Unchecked += new RoutedEventHandler(checkAutoFormat_Unchecked);

            stackType = new StackPanel();
            comboType = new ComboBox();
            comboType.SelectionChanged += new SelectionChangedEventHandler(comboType_SelectionChanged);
            stackType.Children.Add(comboType);

            stackFormat = new StackPanel();
            comboFormat = new ComboBox();
            comboFormat.SelectionChanged += new SelectionChangedEventHandler(comboFormat_SelectionChanged);
            stackFormat.Children.Add(comboFormat);

            stackQuality = new StackPanel();
            convertQualitySlider = new Slider { Minimum = 0, Maximum = 2, IsSnapToTickEnabled = true, TickFrequency = 1, Width = 100 };
            convertQualitySlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(convertQualitySlider_ValueChanged);
            stackQuality.Children.Add(convertQualitySlider);

            btnAdvanced = new Button { Content = "Advanced" };
            btnAdvanced.Click += new RoutedEventHandler(btnAdvanced_Click);

            // # Target path: icon, label and button open the folder dialog
            Image targetPathIcon = new Image();
            targetPathIcon.MouseLeftButtonUp += new MouseButtonEventHandler(btnTargetPath_Click);
            TextBlock targetPathLabel = new TextBlock { Text = "Output folder" };
            targetPathLabel.MouseLeftButtonUp += new MouseButtonEventHandler(btnTargetPath_Click);
            btnTargetPath = new Button { Content = "Browse" };
            btnTargetPath.Click += new RoutedEventHandler(btnTargetPath_Click);
            TextboxConvertPath = new TextBlock();

            btnStart = CreateLayoutIconButton(out icon3D_start, "Start");
            btnStart.Click += new RoutedEventHandler(btnStart_Click);
            btnBuy = new Button { Content = "Buy" };
            btnBuy.Click += new RoutedEventHandler(btnBuy_Click);

            AddLayoutChildren(settingsPanel, checkAutoFormat, stackType, stackFormat, stackQuality, btnAdvanced, targetPathIcon, targetPathLabel, btnTargetPath, TextboxConvertPath, btnStart, btnBuy);

            AddLayoutChildren(MainGrid, txtTabOptimize, btnDefault3DSettings, txtTabOutput, checkBoxNoFlow, checkBoxSwitchDirection, dock3Dlabels, dock3Dsettings, settingsPanel);

            AddLayoutChildren(SplitGrid, gridPreview, gridListview, MainGrid);

            // # Conversion area
            gridConvert = new Grid();
            gridConvert.IsVisibleChanged += new DependencyPropertyChangedEventHandler(gridConvert_IsVisibleChanged);
            txtInfoFile = new TextBlock();
            txtInfo3DMode = new TextBlock();
            txtInfoQuality = new TextBlock();
            txtInfoFormat = new TextBlock();
            txtInfoOutput = new TextBlock();
            txtInfoResolution = new TextBlock();
            progConvertCurrent = new ProgressBar();
            progConvertAll = new ProgressBar();
            txtConvertAll = new TextBlock();
            txtConvertStatus = new TextBlock();
            btnOpenOutputPath = new Button { Content = "Open folder" };
            btnOpenOutputPath.Click += new RoutedEventHandler(btnOpenOutputPath_Click);
            btnCancelConvert = new Button { Content = "Cancel" };
            btnCancelConvert.Click += new RoutedEventHandler(btnCancelConvert_Click);
            btnConvertDone = new Button { Content = "Done" };
            btnConvertDone.Click += new RoutedEventHandler(btnConvertDone_Click);
            checkBoxShutdown = new CheckBox { Content = "Shut down when done" };
            GroupSeperatorLine_Copy2 = new Path();
            txtConvertStartTime = new TextBlock();
            txtConvertStopTime = new TextBlock();
            AddLayoutChildren(gridConvert, txtInfoFile, txtInfo3DMode, txtInfoQuality, txtInfoFormat, txtInfoOutput, txtInfoResolution,
                progConvertCurrent, progConvertAll, txtConvertAll, txtConvertStatus, btnOpenOutputPath, btnCancelConvert, btnConvertDone,
                checkBoxShutdown, GroupSeperatorLine_Copy2, txtConvertStartTime, txtConvertStopTime);
            gridConvert.Visibility = Visibility.Hidden;

            // # Advanced settings area
            gridAdvanced = new Grid();
            settingsAdvancedLabel = new TextBlock { Text = "Advanced settings" };

            settingsVideoPanel = new WrapPanel();
            comboScreensize = new ComboBox();
            comboScreensize.SelectionChanged += new SelectionChangedEventHandler(comboChannels_SelectionChanged);
            dockSlider_Copy = new DockPanel();
            videorateSlider = new Slider { Width = 150 };
            dockSlider_Copy.Children.Add(videorateSlider);
            comboFramerate = new ComboBox();
            AddLayoutChildren(settingsVideoPanel, comboScreensize, dockSlider_Copy, comboFramerate);

            settingsAudioPanel = new WrapPanel();
            comboChannels = new ComboBox();
            comboChannels.SelectionChanged += new SelectionChangedEventHandler(comboChannels_SelectionChanged);
            comboAudioBitrate = new ComboBox();
            comboSamplerate = new ComboBox();
            AddLayoutChildren(settingsAudioPanel, comboChannels, comboAudioBitrate, comboSamplerate);
            AddLayoutItems(comboChannels, "Mono|Stereo");

            settingsAdvancedPanel = new WrapPanel();
            comboStretch = new ComboBox();
            stackKeepResolution = new StackPanel();
            comboKeepResolution = new ComboBox();
            comboKeepResolution.SelectionChanged += new SelectionChangedEventHandler(comboKeepResolution_SelectionChanged);
            stackKeepResolution.Children.Add(comboKeepResolution);
            stackEnhanceMode = new StackPanel();
            comboResizeMode = new ComboBox();
            stackEnhanceMode.Children.Add(comboResizeMode);
            stackKeepFramerate = new StackPanel();
            comboKeepFramerate = new ComboBox();
            comboKeepFramerate.SelectionChanged += new SelectionChangedEventHandler(comboKeepFramerate_SelectionChanged);
            stackKeepFramerate.Children.Add(comboKeepFramerate);
            comboSplitSize = new ComboBox();
            AddLayoutChildren(settingsAdvancedPanel, comboStretch, stackKeepResolution, stackEnhanceMode, stackKeepFramerate, comboSplitSize);
            AddLayoutItems(comboStretch, "Keep aspect ratio|Stretch|Crop");
            AddLayoutItems(comboKeepResolution, "Original resolution|Selected resolution");
            AddLayoutItems(comboResizeMode, "Standard resize|Sharp resize|Smooth resize");
            AddLayoutItems(comboKeepFramerate, "Original frame rate|Selected frame rate");
            AddLayoutItems(comboSplitSize, "No split|100|700|4480");

            btnSaveAdvanced = new Button { Content = "Save" };
            btnSaveAdvanced.Click += new RoutedEventHandler(btnSaveAdvanced_Click);
            btnCancelAdvanced = new Button { Content = "Cancel" };
            btnCancelAdvanced.Click += new RoutedEventHandler(btnCancelAdvanced_Click);
            GroupSeperatorLine_Copy1 = new Path();
            btnDefaultSettings = new Button { Content = "Default" };
            btnDefaultSettings.Click += new RoutedEventHandler(btnDefaultSettings_Click);

            AddLayoutChildren(gridAdvanced, settingsAdvancedLabel, settingsVideoPanel, settingsAudioPanel, settingsAdvancedPanel,
                btnSaveAdvanced, btnCancelAdvanced, GroupSeperatorLine_Copy1, btnDefaultSettings);
            gridAdvanced.Visibility = Visibility.Hidden;

            // # Cut area
            gridCut = new Grid();
            gridCut.IsVisibleChanged += new DependencyPropertyChangedEventHandler(gridCut_IsVisibleChanged);
            contrCutPlayer = new controlMiniPlayer();

            playerControl_Copy = new Border();
            playerCutSlider = new Slider();
            DockPanel.SetDock(playerCutSlider, Dock.Top);
            playerCutSlider.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(playerCutSlider_PreviewMouseLeftButtonDown);
            playerCutSlider.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(playerCutSlider_PreviewMouseLeftButtonUp);

            dockPlayerButton1 = new StackPanel();
            dockPlayerButton1.Orientation = Orientation.Horizontal;
            btnPlayerCut1 = CreateLayoutIconButton(out iconPlayerCut1, "Cut");
            btnPlayerBackward1 = CreateLayoutIconButton(out iconPlayerBackward1, "Backward");
            btnCutPlayerPause = CreateLayoutIconButton(out iconPlayerPause1, "Pause");
            btnCutPlayerPause.Click += new RoutedEventHandler(btnCutPlayerPause_Click);
            btnCutPlayerPlay = CreateLayoutIconButton(out iconPlayerPlay1, "Play");
            btnCutPlayerPlay.Click += new RoutedEventHandler(btnCutPlayerPlay_Click);
            btnCutPlayerStop = CreateLayoutIconButton(out iconPlayerStop1, "Stop");
            btnCutPlayerStop.Click += new RoutedEventHandler(btnCutPlayerStop_Click);
            btnPlayerForward1 = CreateLayoutIconButton(out iconPlayerForward1, "Forward");
            btnPlayerCapture1 = CreateLayoutIconButton(out iconPlayerCapture1, "Capture");
            AddLayoutChildren(dockPlayerButton1, btnPlayerCut1, btnPlayerBackward1, btnCutPlayerPause, btnCutPlayerPlay, btnCutPlayerStop, btnPlayerForward1, btnPlayerCapture1);

            DockPanel cutPlayerPanel = new DockPanel();
            AddLayoutChildren(cutPlayerPanel, playerCutSlider, dockPlayerButton1);
            playerControl_Copy.Child = cutPlayerPanel;

            txtCutTime = new TextBlock();
            btnSetStart = new Button { Content = "Set start" };
            btnSetStart.Click += new RoutedEventHandler(btnSetStart_Click);
            btnSetStop = new Button { Content = "Set stop" };
            btnSetStop.Click += new RoutedEventHandler(btnSetStop_Click);
            tbStartTime = new TextBox();
            tbEndTime = new TextBox();
            TextboxCutDuration = new TextBox();
            tbDurationTime = new TextBlock();
            btnSaveCut = new Button { Content = "Save" };
            btnSaveCut.Click += new RoutedEventHandler(btnSaveCut_Click);
            btnCancelCut = new Button { Content = "Cancel" };
            btnCancelCut.Click += new RoutedEventHandler(btnCancelCut_Click);
            GroupSeperatorLine_Copy = new Path();
            btnResetCut = new Button { Content = "Reset" };
            btnResetCut.Click += new RoutedEventHandler(btnResetCut_Click);

            AddLayoutChildren(gridCut, contrCutPlayer, playerControl_Copy, txtCutTime, btnSetStart, btnSetStop, tbStartTime, tbEndTime,
                TextboxCutDuration, tbDurationTime, btnSaveCut, btnCancelCut, GroupSeperatorLine_Copy, btnResetCut);
            gridCut.Visibility = Visibility.Hidden;

            AddLayoutChildren(LayoutRoot, SplitGrid, gridConvert, gridAdvanced, gridCut);
            Content = LayoutRoot;

            // # Placement: each child of a Grid gets its own cell, the two lists share one
            SetLayoutCells(SplitGrid, "* Auto", "* *", "0,0 0,1 1");
            SetLayoutCells(gridPreview, "Auto * Auto Auto", "* Auto", "0,0 0,1 1 2 3");
            SetLayoutCells(gridCompareView, "Auto *", "*", "0 1");
            SetLayoutCells(gridListview, "Auto *", "* Auto Auto Auto Auto Auto", "0,0 0,1 0,2 0,3 0,4 0,5 1 1");
            SetLayoutCells(MainGrid, "Auto Auto Auto Auto", "* Auto *", "0,0 0,1 0,2 1,0 1,1 2,0,1,2 3,0,1,2 1,2,3,1");
            SetLayoutCells(stackEnhance, "Auto Auto Auto", "*", "0 1 2");
            SetLayoutCells(gridConvert, "Auto Auto Auto Auto Auto Auto 20 20 Auto Auto Auto Auto", "* Auto Auto Auto",
                "0 1 2 3 4 5 6 7,0,1,3 7,3 8 11,1 11,2 11,3 11,0 9 10,0 10,1,1,3");
            SetLayoutCells(gridAdvanced, "Auto Auto Auto Auto * Auto", "* Auto Auto Auto", "0 1 2 3 5,2 5,3 4 5,1");
            SetLayoutCells(gridCut, "* Auto Auto Auto Auto Auto Auto Auto", "Auto * Auto Auto", "0 1 2 3,0 4,0 3,1 4,1 5,0 5,1 7,2 7,3 6 7,0");
            gridConvert.Background = Brushes.White;
            gridAdvanced.Background = Brushes.White;
            gridCut.Background = Brushes.White;

            // # Resources that the size and icon handlers look up
            Resources.Add("TimelineViewOut", CreateLayoutFade(gridPreview, 0));
            Resources.Add("TimelineViewIn", CreateLayoutFade(gridPreview, 1));
            Resources.Add("TimelineListOut", CreateLayoutFade(gridListview, 0));
            Resources.Add("TimelineListIn", CreateLayoutFade(gridListview, 1));
            Resources.Add("volSliderRectFillBrushBlue", new SolidColorBrush(Color.FromRgb(0x3A, 0x7B, 0xD5)));
            Resources.Add("volSliderRectStrokeBrushBlue", new SolidColorBrush(Color.FromRgb(0x1F, 0x4E, 0x8C)));
            Resources.Add("volSliderRectFillBrushGray", new SolidColorBrush(Color.FromRgb(0xA0, 0xA0, 0xA0)));
            Resources.Add("volSliderRectStrokeBrushGray", new SolidColorBrush(Color.FromRgb(0x60, 0x60, 0x60)));
        }

        /// <summary>
        /// Gives the grid its rows and columns ("Auto", "*" or pixels, separated by spaces) and
        /// puts its children, in the order they were added, into cells written as "row,column",
        /// "row,column,rowSpan,columnSpan", or "row" for a child that spans the whole row.
        /// </summary>
        private static void SetLayoutCells(Grid grid, string sRows, string sColumns, string sCells)
        {
            // ConvertFromInvariantString parses "Auto", "*" and plain pixel numbers such as "20"
            // the same way in every culture.
            GridLengthConverter lengthConverter = new GridLengthConverter();
            foreach (string sHeight in sRows.Split(' '))
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)lengthConverter.ConvertFromInvariantString(sHeight) });
            }
            foreach (string sWidth in sColumns.Split(' '))
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)lengthConverter.ConvertFromInvariantString(sWidth) });
            }
            string[] aCells = sCells.Split(' ');
            // Entry i is applied to grid.Children[i]. More entries than children throws out of
            // range, and children without an entry keep row 0, column 0.
            for (int i = 0; i < aCells.Length; i++)
            {
                string[] aCell = aCells[i].Split(',');
                UIElement child = grid.Children[i];
                // A non-numeric part makes Convert.ToInt32 throw.
                Grid.SetRow(child, Convert.ToInt32(aCell[0]));
                // A bare row number spans every column defined above. In gridPreview, "2"
                // stretches gridWorking across both columns of row 2.
                if (aCell.Length == 1)
                {
                    Grid.SetColumnSpan(child, grid.ColumnDefinitions.Count);
                    continue;
                }
                // A two-part entry keeps the default spans of 1.
                Grid.SetColumn(child, Convert.ToInt32(aCell[1]));
                // Only a four-part entry sets spans, and a three-part entry ignores its third
                // value. In MainGrid, "1,2,3,1" puts settingsPanel at row 1, column 2, spanning
                // three rows and one column.
                if (aCell.Length == 4)
                {
                    Grid.SetRowSpan(child, Convert.ToInt32(aCell[2]));
                    Grid.SetColumnSpan(child, Convert.ToInt32(aCell[3]));
                }
            }
        }

        // # Fades an area's opacity to the given value
        private static Storyboard CreateLayoutFade(UIElement target, double dOpacity)
        {
            // There is no From value, so the fade starts from the area's current opacity and
            // reaches dOpacity in 300 ms.
            DoubleAnimation fade = new DoubleAnimation(dOpacity, new Duration(TimeSpan.FromMilliseconds(300)));
            // Targeting the element object directly needs no name lookup, which elements built in
            // code cannot offer. Once a fade finishes it holds its value, so setting Opacity
            // directly has no effect while the storyboard holds it.
            Storyboard.SetTarget(fade, target);
            Storyboard.SetTargetProperty(fade, new PropertyPath(UIElement.OpacityProperty));
            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(fade);
            return storyboard;
        }

        // # Cell template of a list column, written in XAML
        private static DataTemplate CreateLayoutTemplate(string sXaml)
        {
            // The default namespace lets the snippet use plain WPF element names. Its bindings
            // resolve against each row's item, and malformed XAML makes Parse throw.
            return (DataTemplate)XamlReader.Parse("<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" + sXaml + "</DataTemplate>");
        }

        // # Cover column and text columns from "header|property" pairs
        private static void AddLayoutColumns(GridView view, string sColumns)
        {
            // Every list gets this 48 by 27 pixel cover column first, bound to CoverLink.
            view.Columns.Add(new GridViewColumn { CellTemplate = CreateLayoutTemplate("<Image Source='{Binding CoverLink}' Width='48' Height='27'/>") });
            string[] aColumns = sColumns.Split('|');
            // Parts are read two at a time, so "Name|FileName|Duration|FileDuration" gives Name
            // bound to FileName and Duration bound to FileDuration. An odd count throws at
            // aColumns[i + 1].
            for (int i = 0; i < aColumns.Length; i += 2)
            {
                // A misspelled property path leaves the cell empty and throws nothing.
                view.Columns.Add(new GridViewColumn { Header = aColumns[i], DisplayMemberBinding = new Binding(aColumns[i + 1]) });
            }
        }

        // # Fixed combo items, separated by "|"
        private static void AddLayoutItems(ComboBox combo, string sItems)
        {
            // Items are plain strings, so SelectedItem is the text and SelectedIndex follows the
            // order written.
            foreach (string sItem in sItems.Split('|'))
            {
                combo.Items.Add(sItem);
            }
        }

        // # Slider for the 3D settings with its shared handlers
        private Slider CreateLayout3DSlider(double dMinimum, double dMaximum)
        {
            // All three 3D sliders share these handlers, so the handlers must tell them apart by
            // sender. Their values are stored as whole numbers, so they move in whole steps.
            Slider slider = new Slider { Minimum = dMinimum, Maximum = dMaximum, IsSnapToTickEnabled = true, TickFrequency = 1 };
            // Handlers get values during a drag through ValueChanged, and again at mouse or key
            // release.
            slider.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(slider3D_PreviewMouseLeftButtonUp);
            slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider3D_ValueChanged);
            slider.KeyUp += new KeyEventHandler(slider3D_KeyUp);
            return slider;
        }

        /// <summary>
        /// The icon comes back through out so the caller can store it in a field and set its image
        /// later. The button only holds it as Content, and names itself in its tooltip.
        /// </summary>
        private static Button CreateLayoutIconButton(out Image icon, string sToolTip)
        {
            // The icon is fixed at 24 by 24 pixels, whatever the size of the image assigned later.
            icon = new Image { Width = 24, Height = 24 };
            Button button = new Button();
            button.Content = icon;
            button.ToolTip = sToolTip;
            return button;
        }

        /// <summary>
        /// One menu item is made per handler, in argument order, so an item's position is fixed by
        /// where its handler appears. The file list gets nine items and the DVD list gets eight.
        /// The captions, separated by "|", are given in the same order.
        /// </summary>
        private static ContextMenu CreateLayoutContextMenu(string sCaptions, params RoutedEventHandler[] handlers)
        {
            ContextMenu menu = new ContextMenu();
            string[] aCaptions = sCaptions.Split('|');
            // The loop runs over the handlers, so extra captions are ignored, while fewer captions
            // than handlers throws at aCaptions[i].
            for (int i = 0; i < handlers.Length; i++)
            {
                MenuItem item = new MenuItem();
                item.Header = aCaptions[i];
                // The sender a handler receives is this MenuItem, not the list.
                item.Click += handlers[i];
                menu.Items.Add(item);
            }
            return menu;
        }

        /// <summary>
        /// Children are appended in argument order. In a Grid, later children draw on top, so the
        /// conversion, advanced and cut overlays added after SplitGrid cover it. WPF throws if a
        /// child already has a parent, so each element may be passed only once.
        /// </summary>
        private static void AddLayoutChildren(Panel parent, params UIElement[] children)
        {
            // The order of appending also gives the index that SetLayoutCells uses to place each
            // child.
            foreach (UIElement child in children)
                parent.Children.Add(child);
        }
    }
}
