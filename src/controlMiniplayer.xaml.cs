/*
 * Plays a preview of a video file or DVD title through a native media player that draws into a
 * WinForms PictureBox hosted in this WPF control. InitMiniPlayer must run first, because it
 * creates the PictureBox, the player bound to its window handle and a 250 ms timer. That timer
 * copies the play position onto this control's slider and onto a slider and time text on the main
 * window's conversion page. Opening a source builds a converter job with an enhancer filter and a
 * 3D filter, whose settings come from the main window's controls, and passes the job's serialized
 * string to the player. The buttons, slider, volume and snapshot methods then act on that player,
 * with the handlers and the timer sharing the flags bMediaLoaded, bPositionChanged, IsFullScreen
 * and ePlayState.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using System.Windows.Media.Animation;

using HDX4MediaPlayer2;
using HDX4MediaConverter2;





namespace MakeMe3D
{
	/// <summary>
	/// Interaction logic for controlMiniPlayer.xaml
	/// </summary>
	public partial class controlMiniPlayer : System.Windows.Controls.UserControl
	{

		/// <summary>
		/// Playback state kept by the handlers: NONE is -1, so PLAY, PAUSE and STOP are 0, 1 and 2.
		/// NONE is set by ClosePlayerWindow, and STOP is set after an open succeeds or when the
		/// player raises OnStop.
		/// </summary>
		public enum ePLAY_STATE 
		{
			PLAY_STATE_NONE = -1,
			PLAY_STATE_PLAY,
			PLAY_STATE_PAUSE,
			PLAY_STATE_STOP
		}



		/// <summary>
		/// Managed view of the COM class factory interface with licensing, matched by the GUID in
		/// the attribute. Its methods are bound by vtable position, so their order must stay as
		/// declared.
		/// </summary>
		[ComImport, Guid("B196B28F-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IClassFactory2
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			Object CreateInstance([In, MarshalAs(UnmanagedType.Interface)] Object unused, [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid);
			void LockServer(int fLock);
			IntPtr GetLicInfo();
			[return: MarshalAs(UnmanagedType.BStr)]
			String RequestLicKey([In, MarshalAs(UnmanagedType.U4)] int reserved);
			[return: MarshalAs(UnmanagedType.Interface)]
			Object CreateInstanceLic([In, MarshalAs(UnmanagedType.Interface)] object pUnkOuter, [In, MarshalAs(UnmanagedType.Interface)] object pUnkReserved, [In,MarshalAs(UnmanagedType.LPStruct)] Guid iid, [In, MarshalAs(UnmanagedType.BStr)] string bstrKey);
		}
		/// <summary>
		/// Context flags for CoGetClassObject; the combined members OR the basic bits, e.g.
		/// CLSCTX_SERVER is 0x1 | 0x4 | 0x10 = 0x15, and CLSCTX_ALL adds 0x2 to give 0x17.
		/// </summary>
		[Flags]
		private enum CLSCTX : uint
		{
			CLSCTX_INPROC_SERVER = 0x1,
			CLSCTX_INPROC_HANDLER = 0x2,
			CLSCTX_LOCAL_SERVER = 0x4,
			CLSCTX_INPROC_SERVER16 = 0x8,
			CLSCTX_REMOTE_SERVER = 0x10,
			CLSCTX_INPROC_HANDLER16 = 0x20,
			CLSCTX_RESERVED1 = 0x40,
			CLSCTX_RESERVED2 = 0x80,
			CLSCTX_RESERVED3 = 0x100,
			CLSCTX_RESERVED4 = 0x200,
			CLSCTX_NO_CODE_DOWNLOAD = 0x400,
			CLSCTX_RESERVED5 = 0x800,
			CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
			CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
			CLSCTX_NO_FAILURE_LOG = 0x4000,
			CLSCTX_DISABLE_AAA = 0x8000,
			CLSCTX_ENABLE_AAA = 0x10000,
			CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
			CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
			CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
			CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
		}



		/// <summary>
		/// With PreserveSig false, a failing HRESULT is thrown as an exception and the interface
		/// from the out parameter becomes the return value; LPStruct passes each Guid by pointer.
		/// </summary>
		[DllImport("ole32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, PreserveSig = false)]
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
		private static extern Object CoGetClassObject([In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, CLSCTX dwClsContext, IntPtr pServerInfo, [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);


		/// <summary>
		/// Kind of source last opened, set at the start of the two open methods.
		/// </summary>
		private enum eSOURCE_TYPE 
		{
			SOURCE_TYPE_NONE = -1,
			SOURCE_TYPE_FILE,
			SOURCE_TYPE_DVD,
			SOURCE_TYPE_CD
		}
		
		/// <summary>
		/// The cast yields null if the application's main window is not a Window1, and most methods
		/// here dereference this field.
		/// </summary>
		Window1 mainWindow;
	
		eSOURCE_TYPE		eSourceType = eSOURCE_TYPE.SOURCE_TYPE_NONE;
		WindowsFormsHost	host;
		System.Windows.Forms.PictureBox picBox;
		IntPtr				picBoxHwnd;
		/// <summary>
		/// True while the mouse is pressed on this control's slider, so the timer does not
		/// overwrite the value being dragged.
		/// </summary>
		bool				bPositionChanged;
		DispatcherTimer		positionTimer;
		WindowMonitor.DeviceVolumeMonitor fFullscreen;
		/// <summary>
		/// Tracks which mode the last switch chose; the fullscreen button and double-click set it,
		/// and the player's OnStop clears it.
		/// </summary>
		bool				IsFullScreen;
		HDX4MediaPlayer2Impl oPlayer;
		/// <summary>
		/// Set only after an open reaches the point past Open and the mode switch; the timer,
		/// capture, fullscreen and double-click code do nothing while it is false.
		/// </summary>
		bool				bMediaLoaded;
		public ePLAY_STATE	ePlayState = ePLAY_STATE.PLAY_STATE_NONE;

		public controlMiniPlayer()
		{
			this.InitializeComponent();
			mainWindow = System.Windows.Application.Current.MainWindow as Window1;
		}

	
		/// <summary>
		/// Toggles between _EBE_MODE_SCALED and _EBE_MODE_DIRECT, the mode the open methods use
		/// right after opening. The flag is only flipped after the switch returns, so a throwing
		/// switch leaves IsFullScreen unchanged.
		/// </summary>
		private void wndMouseDoubleClick(int aMask)
		{
			if (oPlayer == null) 
			{
				return;
			}

			if (!bMediaLoaded) 
			{
				return;
			}

			try 
			{
				IntPtr hWnd = new WindowInteropHelper(mainWindow).Handle;

				if (IsFullScreen)
				{
					oPlayer.SwitchIntoFullScreen((int)EBEFullScreenMode._EBE_MODE_DIRECT, hWnd.ToInt32());
					IsFullScreen = false;
				}
				else
				{
					oPlayer.SwitchIntoFullScreen((int)EBEFullScreenMode._EBE_MODE_SCALED, hWnd.ToInt32());
					IsFullScreen = true;
				}
			}
			catch 
			{ 
			};
		}


		/// <summary>
		/// Hiding the border also hides the hosted WinForms window inside it along with this
		/// control.
		/// </summary>
		private void UserControlMiniPlayer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (!IsVisible) 
			{
				HidePlayerWindow(true);
			}
			else 
			{
				HidePlayerWindow(false);
			}
		}

	
		
		private void CreatePlayerWindow()
		{
		}

		/// <summary>
		/// Creates the video window inside borderPlayerVideoDisplay and the player that draws into
		/// it.
		/// </summary>
		public void InitMiniPlayer()
		{
			picBox = new System.Windows.Forms.PictureBox();
			picBox.BackColor = System.Drawing.Color.Black;
			picBox.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(picBox_MouseDoubleClick);
			host = new WindowsFormsHost();
			host.Child = picBox;
			borderPlayerVideoDisplay.Child = host;
			// Read after the PictureBox is placed in the host; reading Handle creates the native
			// window if it does not exist yet, and the player is bound to that handle.
			picBoxHwnd = picBox.Handle;

			oPlayer = new HDX4MediaPlayer2Impl();
			oPlayer.SetVideoWindow(picBoxHwnd.ToInt32());
			// player_OnStop resets the fullscreen flag and the play state when the player stops.
			oPlayer.OnStop += new OnStopEventHandler(player_OnStop);

			// A DispatcherTimer ticks on the UI thread, so the tick handler can write slider and
			// text values directly; 250 ms gives four updates a second.
			positionTimer = new DispatcherTimer();
			positionTimer.Interval = TimeSpan.FromMilliseconds(250);
			positionTimer.Tick += new EventHandler(positionTimer_Tick);
			positionTimer.Start();
		}

		/// <summary>
		/// Moves this player's slider, the matching slider of the main window and its time text to
		/// the play position. A slider that is being dragged is left alone until it is released.
		/// </summary>
		private void positionTimer_Tick(object sender, EventArgs e)
		{
			if (!bMediaLoaded || bPositionChanged || mainWindow.ucConvertVideo.bPositionChanged)
			{
				return;
			}

			double pos = GetCurrentPosition();
			slider.Value = pos;

			// Seconds are truncated before formatting, e.g. 3725.9 becomes 3725 and shows as
			// 01:02:05; hh is the hours component only, so 90000 s (25 h) shows 01:00:00.
			string sTime = TimeSpan.FromSeconds((int)pos).ToString(@"hh\:mm\:ss");

			// A reference comparison decides which slider and time text on the conversion page
			// this instance feeds: the cut player's or the main player's.
			if (this == mainWindow.ucConvertVideo.contrCutPlayer)
			{
				mainWindow.ucConvertVideo.playerCutSlider.Value = pos;
				mainWindow.ucConvertVideo.txtCutTime.Text = sTime;
			}
			else
			{
				mainWindow.ucConvertVideo.playerSlider.Value = pos;
				mainWindow.ucConvertVideo.txtTime.Text = sTime;
			}
		}

		private void picBox_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			wndMouseDoubleClick((int)e.Button);
		}

		/// <summary>
		/// Stop and Close are not wrapped in a try here, so if either throws, the exception reaches
		/// the caller and bMediaLoaded and the state stay as they were.
		/// </summary>
		public void ClosePlayerWindow()
		{
			if (oPlayer != null)
			{
				oPlayer.Stop();
				oPlayer.Close();
				slider.Value = 0;
				bMediaLoaded = false;
				ePlayState = ePLAY_STATE.PLAY_STATE_NONE;
			}
		}

		void player_OnStop()
		{
			IsFullScreen = false;
			ePlayState = ePLAY_STATE.PLAY_STATE_STOP;
		}


		/// <summary>
		/// title is shown in contTitel. The other values configure the enhancer and the rest of the
		/// 3D settings are read from the main window. Any exception is swallowed, leaving whatever
		/// fields were already changed.
		/// </summary>
		public void miniPlayer_OpenFile(string title, string filename, bool bEnhance, int iEnhance, bool bAutocolor, int iAngle, string sPrevProfileLink)
		{
			// Set before the try, so it stays FILE even when opening fails.
			eSourceType = eSOURCE_TYPE.SOURCE_TYPE_FILE;

			try
			{
				CreatePlayerWindow();

				// The job is not run as a conversion here; it is only described and serialized,
				// and the player opens that description.
				CHDX4MediaConverterJob2Impl converterJob = new CHDX4MediaConverterJob2ImplClass();
				converterJob.CreateFileJob(filename);
				converterJob.LoadProfile(sPrevProfileLink);
				converterJob.SetTargetFileName("c:\\vm_preview.tmp");
				converterJob.SelectPart(0.0, -1.0);

				HDX4MediaConverterProcessorManager processorManager = new HDX4MediaConverterProcessorManager();

				IHDX4MediaConverterProcessorJob videoProcessor = null;
				// One video processor receives the enhancer filter and then the 3D filter, added
				// in that order.
				processorManager.CreateProcessor(EBEProcessingStreamType.PROCSTREAM_VIDEO, out videoProcessor);

				IHDX4MediaConverterFilter videofilter1 = null;
				processorManager.CreateFilter(EBEProcessingFilterType.PROCFILTER_VIDEO_ENHANCER, out videofilter1);

				string filtername = null;
				string filterDesc = null;
				EBEProcessingFilterType filterType = (EBEProcessingFilterType)(-1);
				videofilter1.GetDescription(out filtername, out filterDesc, out filterType);

				IHDX4MediaConverterFiltersSettingsZones zones = null;
				videofilter1.GetSettingsZones(out zones);

				IHDX4MediaConverterFiltersSettings settings = null;
				// A single settings zone is added, and its settings object is cast to the
				// filter-specific interface to be configured.
				zones.AddZone(0, 0, out settings);

				EBEProcessingFilterType filterId = (EBEProcessingFilterType)(-1);
				settings.GetID(out filterId);

				IHDX4MCFVideoEnhancerSettings enhanceSettings = (IHDX4MCFVideoEnhancerSettings)settings;
				// With enhancement off, auto color is false and strength is 0 whatever iEnhance
				// holds, e.g. bEnhance false and iEnhance 7 give strength 0.
				enhanceSettings.SetAutoColorBalance(bEnhance && bAutocolor);
				enhanceSettings.SetEnhancementStrength(bEnhance ? iEnhance : 0);

				videoProcessor.AddFilter(videofilter1);

				IHDX4MediaConverterFilter videofilter2 = null;
				processorManager.CreateFilter(EBEProcessingFilterType.PROCFILTER_VIDEO_3D, out videofilter2);

				string filternameNew = null;
				string filterDescNew = null;
				EBEProcessingFilterType filterTypeNew = (EBEProcessingFilterType)(-1);
				videofilter2.GetDescription(out filternameNew, out filterDescNew, out filterTypeNew);


				IHDX4MediaConverterFiltersSettingsZones zonesNew = null;
				videofilter2.GetSettingsZones(out zonesNew);

				IHDX4MediaConverterFiltersSettings settingsNew = null;
				zonesNew.AddZone(0, 0, out settingsNew);

				EBEProcessingFilterType filterIdNew = (EBEProcessingFilterType)(-1);
				settingsNew.GetID(out filterIdNew);

				IHDX4MCFVideo3DSettings videoSettings = (IHDX4MCFVideo3DSettings)settingsNew;

				// SelectedIndex is -1 when nothing is selected, and Items[-1] then throws, which
				// the catch swallows, so nothing is opened; the item's Tag holds the 3D mode
				// value.
				int index = mainWindow.ucConvertVideo.combo3DMode.SelectedIndex;
				videoSettings.Set3DMode((HDX4MediaConverter2.EBEPF3DMode)((ucComboItem)mainWindow.ucConvertVideo.combo3DMode.Items[index]).Tag);

				// Casting the nullable IsChecked to bool throws if the box is in its null state.
				bool flip = (bool)mainWindow.ucConvertVideo.check3DFlip.IsChecked;
				videoSettings.SetFlip(flip);
				// The slider value is cast to int and then halved with integer division, e.g. 75.6
				// becomes 75 and then 37.
				videoSettings.SetBrightness((int)mainWindow.ucConvertVideo.slider3Dbrightness.Value / 2);
				videoSettings.SetDepthEffect((int)mainWindow.ucConvertVideo.slider3Ddepth.Value / 2);
				videoSettings.SetFrameOffset((int)mainWindow.ucConvertVideo.slider3Dframes.Value);
				videoSettings.SetFeatureCount((int)mainWindow.ucSettings.featureSlider.Value);
				videoSettings.SetDrawMotion((bool)mainWindow.ucSettings.checkBoxDraw.IsChecked);

				// When the no-flow box is unchecked, this overrides the feature count and
				// draw-motion values set just above, so it must stay after them; a null IsChecked
				// matches neither this test nor the next.
				if (mainWindow.ucConvertVideo.checkBoxNoFlow.IsChecked == false)
				{
					videoSettings.SetFeatureCount(0);
					videoSettings.SetDrawMotion(false);
				}

				if (mainWindow.ucConvertVideo.checkBoxNoFlow.IsChecked == false)
				{
					// Inverts the flip already set from check3DFlip, e.g. flip true with switch
					// direction checked ends as false.
					if (mainWindow.ucConvertVideo.checkBoxSwitchDirection.IsChecked == true)
					{
						if (flip)
						{
							videoSettings.SetFlip(false);
						}
						else
						{
							videoSettings.SetFlip(true);
						}
					}
				}

				videoProcessor.AddFilter(videofilter2);

				// Video stream 0 goes through the processor; audio stream 0 is passed unmodified
				// with no processor.
				converterJob.AddVideoStream(0, EBEStreamIDType._EBE_STREAM_ID_TYPE_INDEX, EBEStreamEditingMode._EBE_EDITING_MODE_UNMODIFY, videoProcessor);
				converterJob.AddAudioStream(0, EBEStreamIDType._EBE_STREAM_ID_TYPE_INDEX, EBEStreamEditingMode._EBE_EDITING_MODE_UNMODIFY, null);

				string converterJobStr = null;
				converterJob.Get(out converterJobStr);
				oPlayer.Open(converterJobStr);

				IntPtr hWnd = new WindowInteropHelper(mainWindow).Handle;
				oPlayer.SwitchIntoFullScreen((int)EBEFullScreenMode._EBE_MODE_DIRECT, hWnd.ToInt32());

				contTitel.Content = title;
				bMediaLoaded = true;

				double dDuration = 0.0;
				oPlayer.GetPlayDuration(out dDuration);
				// The same units serve as positions, which the timer formats as seconds; the page
				// slider chosen by the reference check gets the same range and starts at 0.
				slider.Maximum = dDuration;

				if (this == mainWindow.ucConvertVideo.contrCutPlayer)
				{
					mainWindow.ucConvertVideo.playerCutSlider.Minimum = 0;
					mainWindow.ucConvertVideo.playerCutSlider.Maximum = dDuration;
					mainWindow.ucConvertVideo.playerCutSlider.Value = 0;
				}
				else
				{
					mainWindow.ucConvertVideo.playerSlider.Minimum = 0;
					mainWindow.ucConvertVideo.playerSlider.Maximum = dDuration;
					mainWindow.ucConvertVideo.playerSlider.Value = 0;
				}

				double vol = mainWindow.ucConvertVideo.volSlider.Value;
				PlayerSetVolume((int)vol);

				// The source is loaded but not playing, so the state is STOP until Play is
				// pressed.
				this.ePlayState = ePLAY_STATE.PLAY_STATE_STOP;
			}
			catch (Exception ee)
			{
			}
		}

		/// <summary>
		/// Differs from miniPlayer_OpenFile in building a DVD job for title titel, choosing audio
		/// and subpicture streams by ID, seeking to start, and not setting contTitel.
		/// </summary>
		public void miniPlayer_OpenDVD(string dvdpath, int titel, int langIndex, int subpicIndex, double start, bool bEnhance, int iEnhance, bool bAutocolor, int iAngle, string sPrevProfileLink)
		{
			eSourceType = eSOURCE_TYPE.SOURCE_TYPE_DVD;

			try
			{
				CreatePlayerWindow();

				CHDX4MediaConverterJob2Impl converterJob = new CHDX4MediaConverterJob2ImplClass();
				converterJob.CreateDVDJob(dvdpath, titel);
				converterJob.LoadProfile(sPrevProfileLink);
				converterJob.SetTargetFileName("c:\\vm_preview.tmp");
				converterJob.SelectPart(0.0, -1.0);

				HDX4MediaConverterProcessorManager processorManager = new HDX4MediaConverterProcessorManager();

				IHDX4MediaConverterProcessorJob videoProcessor = null;
				processorManager.CreateProcessor(EBEProcessingStreamType.PROCSTREAM_VIDEO, out videoProcessor);

				IHDX4MediaConverterFilter videofilter1 = null;
				processorManager.CreateFilter(EBEProcessingFilterType.PROCFILTER_VIDEO_ENHANCER, out videofilter1);

				string filtername = null;
				string filterDesc = null;
				EBEProcessingFilterType filterType = (EBEProcessingFilterType)(-1);
				videofilter1.GetDescription(out filtername, out filterDesc, out filterType);


				IHDX4MediaConverterFiltersSettingsZones zones = null;
				videofilter1.GetSettingsZones(out zones);

				IHDX4MediaConverterFiltersSettings settings = null;
				zones.AddZone(0, 0, out settings);

				EBEProcessingFilterType filterId = (EBEProcessingFilterType)(-1);
				settings.GetID(out filterId);

				IHDX4MCFVideoEnhancerSettings enhanceSettings = (IHDX4MCFVideoEnhancerSettings)settings;
				enhanceSettings.SetAutoColorBalance(bEnhance && bAutocolor);
				enhanceSettings.SetEnhancementStrength(bEnhance ? iEnhance : 0);

				videoProcessor.AddFilter(videofilter1);

				IHDX4MediaConverterFilter videofilter2 = null;
				processorManager.CreateFilter(EBEProcessingFilterType.PROCFILTER_VIDEO_3D, out videofilter2);

				string filternameNew = null;
				string filterDescNew = null;
				EBEProcessingFilterType filterTypeNew = (EBEProcessingFilterType)(-1);
				videofilter2.GetDescription(out filternameNew, out filterDescNew, out filterTypeNew);


				IHDX4MediaConverterFiltersSettingsZones zonesNew = null;
				videofilter2.GetSettingsZones(out zonesNew);

				IHDX4MediaConverterFiltersSettings settingsNew = null;
				zonesNew.AddZone(0, 0, out settingsNew);

				EBEProcessingFilterType filterIdNew = (EBEProcessingFilterType)(-1);
				settingsNew.GetID(out filterIdNew);

				IHDX4MCFVideo3DSettings videoSettings = (IHDX4MCFVideo3DSettings)settingsNew;

				int index = mainWindow.ucConvertVideo.combo3DMode.SelectedIndex;
				videoSettings.Set3DMode((HDX4MediaConverter2.EBEPF3DMode)((ucComboItem)mainWindow.ucConvertVideo.combo3DMode.Items[index]).Tag);

				bool flip = (bool)mainWindow.ucConvertVideo.check3DFlip.IsChecked;
				videoSettings.SetFlip(flip);
				videoSettings.SetBrightness((int)mainWindow.ucConvertVideo.slider3Dbrightness.Value / 2);
				videoSettings.SetDepthEffect((int)mainWindow.ucConvertVideo.slider3Ddepth.Value / 2);
				videoSettings.SetFrameOffset((int)mainWindow.ucConvertVideo.slider3Dframes.Value);
				videoSettings.SetFeatureCount((int)mainWindow.ucSettings.featureSlider.Value);
				videoSettings.SetDrawMotion((bool)mainWindow.ucSettings.checkBoxDraw.IsChecked);

				if (mainWindow.ucConvertVideo.checkBoxNoFlow.IsChecked == false)
				{
					videoSettings.SetFeatureCount(0);
					videoSettings.SetDrawMotion(false);
				}

				if (mainWindow.ucConvertVideo.checkBoxNoFlow.IsChecked == false)
				{
					if (mainWindow.ucConvertVideo.checkBoxSwitchDirection.IsChecked == true)
					{
						if (flip)
						{
							videoSettings.SetFlip(false);
						}
						else
						{
							videoSettings.SetFlip(true);
						}
					}
				}

				videoProcessor.AddFilter(videofilter2);

				converterJob.AddVideoStream(0, EBEStreamIDType._EBE_STREAM_ID_TYPE_INDEX, EBEStreamEditingMode._EBE_EDITING_MODE_UNMODIFY, videoProcessor);

				// A negative langIndex adds no audio stream, and a negative subpicIndex adds no
				// subpicture stream.
				if (langIndex >= 0)
				{
					converterJob.AddAudioStream((uint)langIndex, EBEStreamIDType._EBE_STREAM_ID_TYPE_ID, EBEStreamEditingMode._EBE_EDITING_MODE_UNMODIFY, null);
				}

				if (subpicIndex >= 0)
				{
					converterJob.AddSubpictureStream((uint)subpicIndex, EBEStreamIDType._EBE_STREAM_ID_TYPE_ID, EBEStreamEditingMode._EBE_EDITING_MODE_UNMODIFY, null);
				}

				string converterJobStr = null;
				converterJob.Get(out converterJobStr);

				oPlayer.Open(converterJobStr);

				IntPtr hWnd = new WindowInteropHelper(mainWindow).Handle;
				oPlayer.SwitchIntoFullScreen((int)EBEFullScreenMode._EBE_MODE_DIRECT, hWnd.ToInt32());

				bMediaLoaded = true;

				double dDuration = 0.0;
				oPlayer.GetPlayDuration(out dDuration);
				slider.Maximum = dDuration;

				if (this == mainWindow.ucConvertVideo.contrCutPlayer)
				{
					mainWindow.ucConvertVideo.playerCutSlider.Minimum = 0;
					mainWindow.ucConvertVideo.playerCutSlider.Maximum = dDuration;
					mainWindow.ucConvertVideo.playerCutSlider.Value = 0;
				}
				else
				{
					mainWindow.ucConvertVideo.playerSlider.Minimum = 0;
					mainWindow.ucConvertVideo.playerSlider.Maximum = dDuration;
					mainWindow.ucConvertVideo.playerSlider.Value = 0;
				}

				double vol = mainWindow.ucConvertVideo.volSlider.Value;
				PlayerSetVolume((int)vol);

				// The seek is applied only for a positive start, after the duration and volume are
				// set.
				if (start > 0.0)
				{
					oPlayer.SetPlayPosition(start);
				}

				this.ePlayState = ePLAY_STATE.PLAY_STATE_STOP;
			}
			catch (Exception ee)
			{
			}
		}

		

		/// <summary>
		/// The state changes only if Play returns; if InitMiniPlayer never ran, oPlayer is null and
		/// the resulting exception is swallowed with the state unchanged.
		/// </summary>
		public void btnPlayerPlay_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				oPlayer.Play();
				ePlayState = ePLAY_STATE.PLAY_STATE_PLAY;
			}
			catch (Exception ee)
			{
			}
		}

		public void btnPlayerStop_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				oPlayer.Stop();
				ePlayState = ePLAY_STATE.PLAY_STATE_STOP;
			}
			catch (Exception ee)
			{
			}
		}

		public void btnPlayerPause_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				oPlayer.Pause();
				ePlayState = ePLAY_STATE.PLAY_STATE_PAUSE;
			}
			catch (Exception ee)
			{
			}
		}

		private void btnPlayerBackward_Click(object sender, RoutedEventArgs e)
		{
		}

		private void btnPlayerForward_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Only enters scaled mode; leaving it goes through the double-click toggle.
		/// </summary>
		private void btnFullscreen_Click(object sender, RoutedEventArgs e)
		{
			if (oPlayer == null)
			{
				return;
			}

			if (!bMediaLoaded)
			{
				return;
			}

			try
			{
				IntPtr hWnd = new WindowInteropHelper(mainWindow).Handle;
				oPlayer.SwitchIntoFullScreen((int)EBEFullScreenMode._EBE_MODE_SCALED, hWnd.ToInt32());
				IsFullScreen = true;
			}
			catch
			{
			}
		}

		private void btnPlayerCapture_Click(object sender, RoutedEventArgs e)
		{
		}

		private void btnVideoCut_Click(object sender, System.Windows.RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Writes a JPEG of the current frame to output; returns without writing when nothing is
		/// loaded, when the bit count is not 15, 16, 24 or 32, or when any step throws.
		/// </summary>
		public void PlayerCapture(string output)
		{
			if (!bMediaLoaded)
			{
				return;
			}

			int numBytes = -1;
			int width = -1;
			int height = -1;
			int stride = -1;
			int xOffset = -1;
			int bitcount = -1;
			System.Drawing.Bitmap bmp = null;
			try
			{
				oPlayer.GetSnapshotInfo(out numBytes, out width, out height, out stride, out xOffset, out bitcount);

				IntPtr ptr = IntPtr.Zero;

				System.Drawing.Imaging.PixelFormat pf = System.Drawing.Imaging.PixelFormat.Format32bppRgb;
				// Maps the player's bit count to a GDI+ format: 15 to 555, 16 to 565, and 24 and
				// 32 to the RGB formats of that depth.
				switch (bitcount)
				{
					case 24:
						pf = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
						break;
					case 16:
						pf = System.Drawing.Imaging.PixelFormat.Format16bppRgb565;
						break;
					case 15:
						pf = System.Drawing.Imaging.PixelFormat.Format16bppRgb555;
						break;
					case 32:
						pf = System.Drawing.Imaging.PixelFormat.Format32bppRgb;
						break;
					default:
						return;
				}

				bmp = new System.Drawing.Bitmap(width, height, pf);

				System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, width, height);
				// Locks the pixels for writing so the player can fill Scan0, using the bitmap's
				// own width, height and stride; the pointer is passed as an int.
				System.Drawing.Imaging.BitmapData bitmapData = bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, bmp.PixelFormat);

				ptr = bitmapData.Scan0;

				oPlayer.GetSnapshot((int)ptr, bitmapData.Width, bitmapData.Height, bitmapData.Stride);

				// The bits must be unlocked before Save can read the image.
				bmp.UnlockBits(bitmapData);

				bmp.Save(output, System.Drawing.Imaging.ImageFormat.Jpeg);
			}
			catch
			{
			}
			finally
			{
				// The bitmap is disposed whether or not the snapshot succeeded.
				if (bmp != null)
				{
					bmp.Dispose();
				}
			}
		}

		/// <summary>
		/// Preview events reach this handler before the slider moves its thumb, so the flag is
		/// already set when the value starts changing.
		/// </summary>
		private void slider_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			bPositionChanged = true;
		}

		/// <summary>
		/// Seeks to where the slider was released; the flag is cleared outside the try, so the
		/// timer resumes even if the seek throws.
		/// </summary>
		private void slider_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				oPlayer.SetPlayPosition(slider.Value);
			}
			catch (Exception ee)
			{
			}

			bPositionChanged = false;
		}

		public void HidePlayerWindow(bool bHide)
		{
			if (bHide)
			{
				// Hidden keeps the border's layout space, unlike Collapsed, so the surrounding
				// layout does not shift.
				borderPlayerVideoDisplay.Visibility = System.Windows.Visibility.Hidden;
			}
			else
			{
				borderPlayerVideoDisplay.Visibility = System.Windows.Visibility.Visible;
			}
		}

		/// <summary>
		/// Returns 0.0 when the player is missing or the call throws, so the timer then moves the
		/// sliders to zero.
		/// </summary>
		public double GetCurrentPosition()
		{
			double pos = 0.0;

			try
			{
				oPlayer.GetPlayPosition(out pos);
			}
			catch (Exception ee)
			{
			}

			return pos;
		}

		public void SetCurrentPosition(double pos)
		{
			try
			{
				oPlayer.SetPlayPosition(pos);
			}
			catch (Exception ee)
			{
			}
		}

		public ePLAY_STATE GetState()
		{
			return ePlayState;
		}

		/// <summary>
		/// Unlike RefreshPlayerWindow, this passes zero sizes through and lets exceptions from
		/// SetWindowSize reach the caller; actual sizes are truncated to int.
		/// </summary>
		public void ResizePlayerWindow()
		{
			if (oPlayer != null)
			{
				oPlayer.SetWindowSize((int)borderPlayerVideoDisplay.ActualWidth, (int)borderPlayerVideoDisplay.ActualHeight);
			}
		}

		public void RefreshPlayerWindow()
		{
			if (oPlayer != null)
			{
				int width = (int)borderPlayerVideoDisplay.ActualWidth;
				int height = (int)borderPlayerVideoDisplay.ActualHeight;

				// A zero width or height, as before layout or while collapsed, leaves the player's
				// window size as it was.
				if (width != 0 && height != 0)
				{
					try
					{
						oPlayer.SetWindowSize(width, height);
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Turns a 0 to 100 slider value into 10 times the natural log of vol/100 and then into
		/// hundredths: 100 gives 0, and 50 gives -6.93, sent as -693.
		/// </summary>
		public void PlayerSetVolume(int vol)
		{
			double dBVol = 10.0 * Math.Log(vol / 100.0);

			// vol 0 gives negative infinity, which is clamped to -100 and sent as -10000.
			if (dBVol < -100)
			{
				dBVol = -100.0;
			}

			try
			{
				oPlayer.SetVolume((int)(dBVol*100.0));
			}
			catch (Exception ee)
			{
			}
		}

		/// <summary>
		/// Returns 0.0 when the player is missing or the call throws, like GetCurrentPosition.
		/// </summary>
		public double GetCurrentDuration()
		{
			double dDuration = 0.0;
			try
			{
				oPlayer.GetPlayDuration(out dDuration);
			}
			catch
			{
			}

			return dDuration;
		}
	}
}
