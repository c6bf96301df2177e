/*
 * Builds transcoding jobs that pass video through an enhancer filter and then a 3D filter, queues
 * them on one shared converter object, runs them, and passes the converter's events on to a
 * control. A caller adds jobs with AddVideoFile or AddVideoDVD, then calls Run; Abort sets
 * bAbortConvert and asks the converter to stop. Each add call stores its control in ctrlConvert,
 * so progress and stop events go to the control passed to the latest add. The 3D settings are read
 * from WPF controls on that control and on the main window, so the add methods need the
 * application's main window to be a Window1 and must run on the thread that owns those controls.
 */
namespace MakeMe3D
{
    using HDX4MediaConverter2;
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;

    public partial class BatchEncoder
    {
        /// <summary>
        /// Abort sets this and Run clears it at its start, so after Run returns it tells a
        /// requested stop apart from a normal finish.
        /// </summary>
        public bool bAbortConvert;
        /// <summary>
        /// True only when EncRun threw an exception during the most recent Run.
        /// </summary>
        public bool bErrorConvert;
        public int iCurrentConvertIndex;
        /// <summary>
        /// Null until an add method runs; after that it is the control from the latest add, which
        /// supplies the 3D settings and receives the forwarded progress and stop events.
        /// </summary>
        private ctrlConvertVideo ctrlConvert;
        /// <summary>
        /// Created once by the constructor and shared by every add call, so all jobs added to this
        /// instance run together on its Run.
        /// </summary>
        private CHDX4MediaConverterImpl oBatchEncoder;
        public string sCurrentInputFile;

        public BatchEncoder()
        {
            this.InitializeBatchEncoder();
        }

        /// <summary>
        /// PreserveSig=false makes a failing HRESULT from CoGetClassObject surface as an exception
        /// rather than a return value.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint="CoGetClassObject", ExactSpelling=true, CharSet=CharSet.Unicode, PreserveSig=false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern object CoGetClassObject([In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, CLSCTX dwClsContext, IntPtr pServerInfo, [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);
        /// <summary>
        /// Builds one job for a whole file or a cut of it and appends the job's text to the shared
        /// converter; nothing is encoded until Run.
        /// </summary>
        public void AddVideoFile(ctrlConvertVideo ctrl, bool bOverwrite, string inputfile, string filename, string outputpath, string fileextension, string profilestring, double cutstart, double cutstop, bool bEnhance, int iEnhanceLevel, bool bAutoColor, int iAngle)
        {
            this.ctrlConvert = ctrl;
            // The parts are joined with no separator added, so outputpath must end with one; for
            // example, an outputpath ending in a backslash plus filename clip and extension mp4
            // gives clip.mp4 inside that folder.
            string outputfile = outputpath + filename + "." + fileextension;
            System.IO.FileInfo fi = new System.IO.FileInfo(outputfile);
            // Without overwrite, a counter is appended until no file exists at that path; if
            // clip.mp4 and "clip 1.mp4" already exist, the job writes "clip 2.mp4".
            if (!bOverwrite)
            {
                int c = 0;
                while (fi.Exists)
                {
                    c++;
                    outputfile = outputpath + filename + " " + c.ToString() + "." + fileextension;
                    fi = new System.IO.FileInfo(outputfile);
                }
            }
            // The cut is used only when cutstop is positive and later than cutstart; for example,
            // 10 to 25 keeps those values, while 30 to 20 or a cutstop of 0 leaves the whole file
            // with start 0 and stop -1.
            double start = 0.0;
            double stop = -1.0;
            if ((cutstop > 0.0) && ((cutstop - cutstart) > 0.0))
            {
                start = cutstart;
                stop = cutstop;
            }
            // Every step below adds to this one job object, which is turned into text by Get at
            // the end.
            IHDX4MediaConverterJob2 job = new CHDX4MediaConverterJob2Impl();
            job.CreateFileJob(inputfile);
            job.LoadProfile(profilestring);
            job.SetTargetFileName(outputfile);
            job.SelectPart(start, stop);
            // The video processor receives two filters, the enhancer first and the 3D converter
            // second, each set up through a single settings zone.
            HDX4MediaConverterProcessorManagerClass converterManager = new HDX4MediaConverterProcessorManagerClass();
            IHDX4MediaConverterProcessorJob videoProcessor = null;
            converterManager.CreateProcessor(EBEProcessingStreamType.PROCSTREAM_VIDEO, out videoProcessor);
            IHDX4MediaConverterFilter videoEnhancer = null;
            converterManager.CreateFilter(EBEProcessingFilterType.PROCFILTER_VIDEO_ENHANCER, out videoEnhancer);
            string friendlyGUI = null;
            string fullDescription = null;
            EBEProcessingFilterType videoEnhancerID = (EBEProcessingFilterType) (-1);
            videoEnhancer.GetDescription(out friendlyGUI, out fullDescription, out videoEnhancerID);
            IHDX4MediaConverterFiltersSettingsZones zoneContainer = null;
            videoEnhancer.GetSettingsZones(out zoneContainer);
            IHDX4MediaConverterFiltersSettings customZoneSettings = null;
            // The zone returned by AddZone holds the filter's settings; the cast that follows
            // throws InvalidCastException if the zone object does not implement the enhancer
            // settings interface.
            zoneContainer.AddZone(0, 0, out customZoneSettings);
            EBEProcessingFilterType zoneId = (EBEProcessingFilterType) (-1);
            customZoneSettings.GetID(out zoneId);
            IHDX4MCFVideoEnhancerSettings zoneSettings = (IHDX4MCFVideoEnhancerSettings) customZoneSettings;
            // Without enhancement the zone has auto colour balance off and zero strength.
            zoneSettings.SetAutoColorBalance(bEnhance && bAutoColor);
            zoneSettings.SetEnhancementStrength(bEnhance ? iEnhanceLevel : 0);
            videoProcessor.AddFilter(videoEnhancer);
            IHDX4MediaConverterFilter videoConverter = null;
            converterManager.CreateFilter(EBEProcessingFilterType.PROCFILTER_VIDEO_3D, out videoConverter);
            string friendlyGUI2 = null;
            string fullDescription2 = null;
            EBEProcessingFilterType videoConverterID = (EBEProcessingFilterType) (-1);
            videoConverter.GetDescription(out friendlyGUI2, out fullDescription2, out videoConverterID);
            IHDX4MediaConverterFiltersSettingsZones zoneContainer2 = null;
            videoConverter.GetSettingsZones(out zoneContainer2);
            IHDX4MediaConverterFiltersSettings customZoneSettings2 = null;
            zoneContainer2.AddZone(0, 0, out customZoneSettings2);
            EBEProcessingFilterType zoneId2 = (EBEProcessingFilterType) (-1);
            customZoneSettings2.GetID(out zoneId2);
            IHDX4MCFVideo3DSettings zoneSettings2 = (IHDX4MCFVideo3DSettings) customZoneSettings2;
            // An item must be selected: with SelectedIndex -1 the Items lookup throws, and the
            // selected item's Tag must hold an EBEPF3DMode value or the cast fails.
            int index = this.ctrlConvert.combo3DMode.SelectedIndex;
            zoneSettings2.Set3DMode((EBEPF3DMode) ((ucComboItem) this.ctrlConvert.combo3DMode.Items[index]).Tag);
            // A three-state check box left indeterminate has a null IsChecked, and Value then
            // throws InvalidOperationException.
            bool bFlip = this.ctrlConvert.check3DFlip.IsChecked.Value;
            zoneSettings2.SetFlip(bFlip);
            double brightness = this.ctrlConvert.slider3Dbrightness.Value;
            // Slider values are halved and truncated toward zero; for example, a brightness of 75
            // becomes 37.
            zoneSettings2.SetBrightness((int) (brightness / 2.0));
            double depth = this.ctrlConvert.slider3Ddepth.Value;
            zoneSettings2.SetDepthEffect((int) (depth / 2.0));
            double hshift = this.ctrlConvert.slider3Dframes.Value;
            // The frame offset is truncated without halving, so a slider value of 3.7 becomes 3.
            zoneSettings2.SetFrameOffset((int) hshift);
            // The cast with as gives null if the main window is not a Window1, and the member
            // access then throws.
            zoneSettings2.SetFeatureCount((int) (System.Windows.Application.Current.MainWindow as Window1).ucSettings.featureSlider.Value);
            // When the no-flow box is unchecked the slider count is replaced by 0; an
            // indeterminate box is null, which does not equal false, so in that case the slider
            // count stays.
            if ((System.Windows.Application.Current.MainWindow as Window1).ucConvertVideo.checkBoxNoFlow.IsChecked == false)
            {
                zoneSettings2.SetFeatureCount(0);
            }
            // Switch direction inverts the chosen flip, but only when the no-flow box is
            // unchecked; for example, flip checked plus switch direction ends with SetFlip(false)
            // after the earlier SetFlip(true).
            if (((System.Windows.Application.Current.MainWindow as Window1).ucConvertVideo.checkBoxNoFlow.IsChecked == false) && ((System.Windows.Application.Current.MainWindow as Window1).ucConvertVideo.checkBoxSwitchDirection.IsChecked == true))
            {
                if (bFlip)
                {
                    zoneSettings2.SetFlip(false);
                }
                else
                {
                    zoneSettings2.SetFlip(true);
                }
            }
            videoProcessor.AddFilter(videoConverter);
            // Only the video stream gets the processor; audio stream 0 is added with a null
            // processor, so neither filter above is attached to it.
            job.AddVideoStream(0, EBEStreamIDType.STREAMID_ORIGINAL_BASED_INDEX, EBEStreamEditingMode.EDITMODE_TRANSCODE, videoProcessor);
            job.AddAudioStream(0, EBEStreamIDType.STREAMID_ORIGINAL_BASED_INDEX, EBEStreamEditingMode.EDITMODE_TRANSCODE, null);
            string jobString = null;
            // The job's text from Get is appended to the shared converter and stays queued until
            // Run.
            job.Get(out jobString);
            this.oBatchEncoder.AddJobXML(jobString);
        }

        /// <summary>
        /// Same pipeline as AddVideoFile, but the source is a disc title, the caller supplies a
        /// default range, and audio and subpicture streams are chosen by index.
        /// </summary>
        public void AddVideoDVD(ctrlConvertVideo ctrl, bool bOverwrite, string inputpath, int title, string outputpath, double start, double stop, int langIndex, int subpicIndex, string filename, string fileextension, string profilestring, double cutstart, double cutstop, bool bEnhance, int iEnhanceLevel, bool bAutoColor, int iAngle)
        {
            this.ctrlConvert = ctrl;
            string outputfile = outputpath + filename + "." + fileextension;
            System.IO.FileInfo fi = new System.IO.FileInfo(outputfile);
            if (!bOverwrite)
            {
                int c = 0;
                while (fi.Exists)
                {
                    c++;
                    outputfile = outputpath + filename + " " + c.ToString() + "." + fileextension;
                    fi = new System.IO.FileInfo(outputfile);
                }
            }
            // A valid cut replaces the caller's range; for example, a range of 0 to 600 with a cut
            // of 60 to 120 selects 60 to 120, while a cut of 0 to 0 keeps 0 to 600.
            double start2 = start;
            double stop2 = stop;
            if ((cutstop > 0.0) && ((cutstop - cutstart) > 0.0))
            {
                start2 = cutstart;
                stop2 = cutstop;
            }
            IHDX4MediaConverterJob2 job = new CHDX4MediaConverterJob2Impl();
            job.CreateDVDJob(inputpath, title);
            job.LoadProfile(profilestring);
            job.SetTargetFileName(outputfile);
            job.SelectPart(start2, stop2);
            HDX4MediaConverterProcessorManagerClass converterManager = new HDX4MediaConverterProcessorManagerClass();
            IHDX4MediaConverterProcessorJob videoProcessor = null;
            converterManager.CreateProcessor(EBEProcessingStreamType.PROCSTREAM_VIDEO, out videoProcessor);
            IHDX4MediaConverterFilter videoEnhancer = null;
            converterManager.CreateFilter(EBEProcessingFilterType.PROCFILTER_VIDEO_ENHANCER, out videoEnhancer);
            string friendlyGUI = null;
            string fullDescription = null;
            EBEProcessingFilterType videoEnhancerID = (EBEProcessingFilterType) (-1);
            videoEnhancer.GetDescription(out friendlyGUI, out fullDescription, out videoEnhancerID);
            IHDX4MediaConverterFiltersSettingsZones zoneContainer = null;
            videoEnhancer.GetSettingsZones(out zoneContainer);
            IHDX4MediaConverterFiltersSettings customZoneSettings = null;
            zoneContainer.AddZone(0, 0, out customZoneSettings);
            EBEProcessingFilterType zoneId = (EBEProcessingFilterType) (-1);
            customZoneSettings.GetID(out zoneId);
            IHDX4MCFVideoEnhancerSettings zoneSettings = (IHDX4MCFVideoEnhancerSettings) customZoneSettings;
            // Same enhancer rule as the file path: auto colour and strength take effect only when
            // bEnhance is true.
            zoneSettings.SetAutoColorBalance(bEnhance && bAutoColor);
            zoneSettings.SetEnhancementStrength(bEnhance ? iEnhanceLevel : 0);
            videoProcessor.AddFilter(videoEnhancer);
            IHDX4MediaConverterFilter videoConverter = null;
            converterManager.CreateFilter(EBEProcessingFilterType.PROCFILTER_VIDEO_3D, out videoConverter);
            string friendlyGUI2 = null;
            string fullDescription2 = null;
            EBEProcessingFilterType videoConverterID = (EBEProcessingFilterType) (-1);
            videoConverter.GetDescription(out friendlyGUI2, out fullDescription2, out videoConverterID);
            IHDX4MediaConverterFiltersSettingsZones zoneContainer2 = null;
            videoConverter.GetSettingsZones(out zoneContainer2);
            IHDX4MediaConverterFiltersSettings customZoneSettings2 = null;
            zoneContainer2.AddZone(0, 0, out customZoneSettings2);
            EBEProcessingFilterType zoneId2 = (EBEProcessingFilterType) (-1);
            customZoneSettings2.GetID(out zoneId2);
            IHDX4MCFVideo3DSettings zoneSettings2 = (IHDX4MCFVideo3DSettings) customZoneSettings2;
            // These 3D settings read the same controls as AddVideoFile and have the same
            // preconditions on selection, check box state and main window type.
            int index = this.ctrlConvert.combo3DMode.SelectedIndex;
            zoneSettings2.Set3DMode((EBEPF3DMode) ((ucComboItem) this.ctrlConvert.combo3DMode.Items[index]).Tag);
            bool bFlip = this.ctrlConvert.check3DFlip.IsChecked.Value;
            zoneSettings2.SetFlip(bFlip);
            double brightness = this.ctrlConvert.slider3Dbrightness.Value;
            zoneSettings2.SetBrightness((int) (brightness / 2.0));
            double depth = this.ctrlConvert.slider3Ddepth.Value;
            zoneSettings2.SetDepthEffect((int) (depth / 2.0));
            double hshift = this.ctrlConvert.slider3Dframes.Value;
            zoneSettings2.SetFrameOffset((int) hshift);
            zoneSettings2.SetFeatureCount((int) (System.Windows.Application.Current.MainWindow as Window1).ucSettings.featureSlider.Value);
            if ((System.Windows.Application.Current.MainWindow as Window1).ucConvertVideo.checkBoxNoFlow.IsChecked == false)
            {
                zoneSettings2.SetFeatureCount(0);
            }
            if (((System.Windows.Application.Current.MainWindow as Window1).ucConvertVideo.checkBoxNoFlow.IsChecked == false) && ((System.Windows.Application.Current.MainWindow as Window1).ucConvertVideo.checkBoxSwitchDirection.IsChecked == true))
            {
                if (bFlip)
                {
                    zoneSettings2.SetFlip(false);
                }
                else
                {
                    zoneSettings2.SetFlip(true);
                }
            }
            videoProcessor.AddFilter(videoConverter);
            job.AddVideoStream(0, EBEStreamIDType.STREAMID_ORIGINAL_BASED_INDEX, EBEStreamEditingMode.EDITMODE_TRANSCODE, videoProcessor);
            // A negative index adds no audio stream; 0 or more selects that stream index and
            // transcodes it with no processor.
            if (langIndex >= 0)
            {
                job.AddAudioStream((uint) langIndex, EBEStreamIDType.STREAMID_STREAM_INDEX, EBEStreamEditingMode.EDITMODE_TRANSCODE, null);
            }
            // The subpicture stream follows the same rule: a negative index leaves it out.
            if (subpicIndex >= 0)
            {
                job.AddSubpictureStream((uint) subpicIndex, EBEStreamIDType.STREAMID_STREAM_INDEX, EBEStreamEditingMode.EDITMODE_TRANSCODE, null);
            }
            string jobString = null;
            job.Get(out jobString);
            this.oBatchEncoder.AddJobXML(jobString);
        }

        /// <summary>
        /// The flag is set before EncStop, so it is already true when a stop event arrives; any
        /// exception from EncStop is discarded, so Abort does not throw.
        /// </summary>
        public void Abort()
        {
            this.bAbortConvert = true;
            try
            {
                this.oBatchEncoder.EncStop();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Errors reported through this event change no state; only an exception from EncRun sets
        /// bErrorConvert.
        /// </summary>
        public void OnBatchEncoderError(int hrCode, string strDescription)
        {
        }

        public void OnBatchEncoderStart()
        {
        }

        /// <summary>
        /// Progress goes to the control from the most recent add call, even for jobs that an
        /// earlier add queued with a different control.
        /// </summary>
        public void OnBatchEncoderProgress(int iProgressValue, string outputfile)
        {
            this.ctrlConvert.OnConvertProgress(iProgressValue, outputfile);
        }

        public void OnBatchEncoderStop()
        {
            this.ctrlConvert.OnConvertStop();
        }

        /// <summary>
        /// Creates the encoder and routes its events; progress and stop go to the control that
        /// queued the job.
        /// </summary>
        private void InitializeBatchEncoder()
        {
            this.oBatchEncoder = new CHDX4MediaConverterImpl();
            this.oBatchEncoder.OnEncStart += new OnEncStartEventHandler(this.OnBatchEncoderStart);
            this.oBatchEncoder.OnEncError += new OnEncErrorEventHandler(this.OnBatchEncoderError);
            this.oBatchEncoder.OnEncProgress += new OnEncProgressEventHandler(this.OnBatchEncoderProgress);
            this.oBatchEncoder.OnEncStop += new OnEncStopEventHandler(this.OnBatchEncoderStop);
        }

        /// <summary>
        /// Run never throws. If EncRun fails, bErrorConvert is set.
        /// </summary>
        public void Run()
        {
            // Both flags are cleared first, so after Run they describe only this run.
            this.bAbortConvert = false;
            this.bErrorConvert = false;
            try
            {
                this.oBatchEncoder.EncRun();
            }
            catch
            {
                this.bErrorConvert = true;
            }
        }
        /// <summary>
        /// For an InterfaceIsIUnknown interface, the runtime maps methods to vtable slots in
        /// declaration order after the IUnknown methods, so these members must keep this order.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
        private interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance([In, MarshalAs(UnmanagedType.Interface)] object unused, [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid);
            void LockServer(int fLock);
            IntPtr GetLicInfo();
            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([In, MarshalAs(UnmanagedType.U4)] int reserved);
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic([In, MarshalAs(UnmanagedType.Interface)] object pUnkOuter, [In, MarshalAs(UnmanagedType.Interface)] object pUnkReserved, [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid, [In, MarshalAs(UnmanagedType.BStr)] string bstrKey);
        }
        [Flags]
        private enum CLSCTX : uint
        {
            /// <summary>
            /// Combined values are ORs of the single flags: ALL 0x17 is 1|2|4|0x10, SERVER 0x15 is
            /// 1|4|0x10, and INPROC 3 is 1|2.
            /// </summary>
            CLSCTX_ALL = 0x17,
            CLSCTX_DISABLE_AAA = 0x8000,
            CLSCTX_ENABLE_AAA = 0x10000,
            CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
            CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
            CLSCTX_INPROC = 3,
            CLSCTX_INPROC_HANDLER = 2,
            CLSCTX_INPROC_HANDLER16 = 0x20,
            CLSCTX_INPROC_SERVER = 1,
            CLSCTX_INPROC_SERVER16 = 8,
            CLSCTX_LOCAL_SERVER = 4,
            CLSCTX_NO_CODE_DOWNLOAD = 0x400,
            CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
            CLSCTX_NO_FAILURE_LOG = 0x4000,
            CLSCTX_REMOTE_SERVER = 0x10,
            CLSCTX_RESERVED1 = 0x40,
            CLSCTX_RESERVED2 = 0x80,
            CLSCTX_RESERVED3 = 0x100,
            CLSCTX_RESERVED4 = 0x200,
            CLSCTX_RESERVED5 = 0x800,
            CLSCTX_SERVER = 0x15
        }
    }
}
