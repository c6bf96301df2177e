// Stand-in for the HDX4MediaConverter2 converter library. The job description it writes is
// real; the encoding engine is a plain stand-in that writes the job's XML as its target file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Linq;

namespace HDX4MediaConverter2
{
    /// <summary>
    /// Records each conversion job as XML and works queued jobs on one background thread. Job calls
    /// replace or append children of a single Job element, and processors, filters and zones share
    /// one element class, so AddFilter and AddZone nest elements inside the processor element that
    /// AddStream attaches to its Stream. EncRun starts a worker only when none is running. The
    /// worker takes jobs until the queue is empty, clears the stop flag for each job, and raises
    /// every event through Send on the context captured by EncRun. A 100-character job is written
    /// in twenty 5-character slices, reporting 5 to 100 percent.
    /// </summary>
    public enum EBEPF3DMode
    {
        BEPF_STEREO_HORIZONTAL,
        BEPF_STEREO_HORIZONTAL_HALF,
        BEPF_STEREO_VERTICAL,
        BEPF_STEREO_VERTICAL_HALF,
        BEPF_STEREO_INTERLACED,
        BEPF_COLUMN_INTERLEAVED,
        BEPF_ANG_YELLOW_BLUE,
        BEPF_ANG_YELLOW_BLUE_INV,
        BEPF_ANG_RED_CYAN,
        BEPF_ANG_RED_CYAN_INV,
        BEPF_ANG_GREEN_MAGENTA,
        BEPF_ANG_GREEN_MAGENTA_INV,
        BEPF_NOSTEREO_LH,
        BEPF_NOSTEREO_RH
    }

    public enum EBEProcessingStreamType
    {
        PROCSTREAM_VIDEO
    }

    public enum EBEProcessingFilterType
    {
        PROCFILTER_VIDEO_ENHANCER,
        PROCFILTER_VIDEO_3D
    }

    public enum EBEStreamIDType
    {
        STREAMID_ORIGINAL_BASED_INDEX,
        STREAMID_STREAM_INDEX,
        _EBE_STREAM_ID_TYPE_INDEX,
        _EBE_STREAM_ID_TYPE_ID
    }

    public enum EBEStreamEditingMode
    {
        EDITMODE_TRANSCODE,
        _EBE_EDITING_MODE_UNMODIFY
    }

    public interface IHDX4MediaConverterJob2
    {
        void CreateFileJob(string sFile);
        void CreateDVDJob(string sIfoPath, int iTitle);
        void LoadProfile(string sProfile);
        void SetTargetFileName(string sFile);
        void SelectPart(double dStart, double dStop);
        void AddVideoStream(uint iIndex, EBEStreamIDType eIdType, EBEStreamEditingMode eMode, IHDX4MediaConverterProcessorJob oProcessor);
        void AddAudioStream(uint iIndex, EBEStreamIDType eIdType, EBEStreamEditingMode eMode, IHDX4MediaConverterProcessorJob oProcessor);
        void AddSubpictureStream(uint iIndex, EBEStreamIDType eIdType, EBEStreamEditingMode eMode, IHDX4MediaConverterProcessorJob oProcessor);
        void Get(out string sXml);
    }

    public interface IHDX4MediaConverterProcessorJob
    {
        void AddFilter(IHDX4MediaConverterFilter oFilter);
    }

    public interface IHDX4MediaConverterFilter
    {
        void GetDescription(out string sName, out string sDescription, out EBEProcessingFilterType eType);
        void GetSettingsZones(out IHDX4MediaConverterFiltersSettingsZones oZones);
    }

    public interface IHDX4MediaConverterFiltersSettingsZones
    {
        void AddZone(long lStart, long lStop, out IHDX4MediaConverterFiltersSettings oSettings);
    }

    public interface IHDX4MediaConverterFiltersSettings
    {
        void GetID(out EBEProcessingFilterType eType);
    }

    public interface IHDX4MCFVideoEnhancerSettings
    {
        void SetAutoColorBalance(bool bOn);
        void SetEnhancementStrength(int iStrength);
    }

    public interface IHDX4MCFVideo3DSettings
    {
        void Set3DMode(EBEPF3DMode eMode);
        void SetFlip(bool bFlip);
        void SetBrightness(int iBrightness);
        void SetDepthEffect(int iDepth);
        void SetFrameOffset(int iOffset);
        void SetFeatureCount(int iCount);
        void SetDrawMotion(bool bDraw);
    }

    public interface IHDX4MediaConverter
    {
        void AddJobXML(string sXml);
        void EncRun();
        void EncStop();
    }

    /// <summary>
    /// The job: every call is written into one XML element, which Get returns.
    /// </summary>
    public class CHDX4MediaConverterJob2Impl : IHDX4MediaConverterJob2
    {
        private XElement xJob = new XElement("Job");

        public void CreateFileJob(string sFile)
        {
            xJob.SetElementValue("Source", null);
            xJob.Add(new XElement("Source", new XAttribute("type", "file"), new XAttribute("path", sFile)));
        }

        public void CreateDVDJob(string sIfoPath, int iTitle)
        {
            xJob.SetElementValue("Source", null);
            xJob.Add(new XElement("Source", new XAttribute("type", "dvd"), new XAttribute("path", sIfoPath), new XAttribute("title", iTitle)));
        }

        /// <summary>
        /// Takes the profile document either as XML text or as the path of a profile file.
        /// </summary>
        public void LoadProfile(string sProfile)
        {
            XElement xProfile = sProfile.TrimStart().StartsWith("<") ? XElement.Parse(sProfile) : XElement.Load(sProfile);
            xJob.SetElementValue("Profile", null);
            xJob.Add(new XElement("Profile", xProfile));
        }

        public void SetTargetFileName(string sFile)
        {
            xJob.SetElementValue("Target", null);
            xJob.Add(new XElement("Target", new XAttribute("path", sFile)));
        }

        public void SelectPart(double dStart, double dStop)
        {
            xJob.SetElementValue("Part", null);
            xJob.Add(new XElement("Part", new XAttribute("start", dStart), new XAttribute("stop", dStop)));
        }

        public void AddVideoStream(uint iIndex, EBEStreamIDType eIdType, EBEStreamEditingMode eMode, IHDX4MediaConverterProcessorJob oProcessor)
        {
            AddStream("video", iIndex, eIdType, eMode, oProcessor);
        }

        public void AddAudioStream(uint iIndex, EBEStreamIDType eIdType, EBEStreamEditingMode eMode, IHDX4MediaConverterProcessorJob oProcessor)
        {
            AddStream("audio", iIndex, eIdType, eMode, oProcessor);
        }

        public void AddSubpictureStream(uint iIndex, EBEStreamIDType eIdType, EBEStreamEditingMode eMode, IHDX4MediaConverterProcessorJob oProcessor)
        {
            AddStream("subpicture", iIndex, eIdType, eMode, oProcessor);
        }

        public void Get(out string sXml)
        {
            sXml = xJob.ToString();
        }

        private void AddStream(string sKind, uint iIndex, EBEStreamIDType eIdType, EBEStreamEditingMode eMode, IHDX4MediaConverterProcessorJob oProcessor)
        {
            XElement xStream = new XElement("Stream", new XAttribute("kind", sKind), new XAttribute("index", iIndex), new XAttribute("idType", eIdType), new XAttribute("mode", eMode));
            if (oProcessor != null)
            {
                xStream.Add(((HDX4MediaConverterElement)oProcessor).xElement);
            }
            xJob.Add(xStream);
        }
    }

    public class CHDX4MediaConverterJob2ImplClass : CHDX4MediaConverterJob2Impl
    {
    }

    public class HDX4MediaConverterProcessorManager
    {
        public void CreateProcessor(EBEProcessingStreamType eType, out IHDX4MediaConverterProcessorJob oProcessor)
        {
            oProcessor = new HDX4MediaConverterElement(new XElement("Processor", new XAttribute("type", eType)));
        }

        public void CreateFilter(EBEProcessingFilterType eType, out IHDX4MediaConverterFilter oFilter)
        {
            oFilter = new HDX4MediaConverterElement(new XElement("Filter", new XAttribute("type", eType)));
        }
    }

    public class HDX4MediaConverterProcessorManagerClass : HDX4MediaConverterProcessorManager
    {
    }

    /// <summary>
    /// A processor, filter or zone: each records what it is given in its own element.
    /// </summary>
    internal class HDX4MediaConverterElement : IHDX4MediaConverterProcessorJob, IHDX4MediaConverterFilter, IHDX4MediaConverterFiltersSettingsZones,
        IHDX4MediaConverterFiltersSettings, IHDX4MCFVideoEnhancerSettings, IHDX4MCFVideo3DSettings
    {
        internal XElement xElement;
        private EBEProcessingFilterType eFilterType;

        internal HDX4MediaConverterElement(XElement xNew)
        {
            xElement = xNew;
        }

        public void AddFilter(IHDX4MediaConverterFilter oFilter)
        {
            xElement.Add(((HDX4MediaConverterElement)oFilter).xElement);
        }

        public void GetDescription(out string sName, out string sDescription, out EBEProcessingFilterType eType)
        {
            eType = (EBEProcessingFilterType)Enum.Parse(typeof(EBEProcessingFilterType), xElement.Attribute("type").Value);
            sName = eType == EBEProcessingFilterType.PROCFILTER_VIDEO_3D ? "3D" : "Enhancer";
            sDescription = "Video " + sName;
        }

        public void GetSettingsZones(out IHDX4MediaConverterFiltersSettingsZones oZones)
        {
            oZones = this;
        }

        public void AddZone(long lStart, long lStop, out IHDX4MediaConverterFiltersSettings oSettings)
        {
            XElement xZone = new XElement("Zone", new XAttribute("start", lStart), new XAttribute("stop", lStop));
            xElement.Add(xZone);
            HDX4MediaConverterElement oZone = new HDX4MediaConverterElement(xZone);
            GetDescription(out string sName, out string sDescription, out oZone.eFilterType);
            oSettings = oZone;
        }

        public void GetID(out EBEProcessingFilterType eType)
        {
            eType = eFilterType;
        }

        public void SetAutoColorBalance(bool bOn) { Set("AutoColorBalance", bOn); }
        public void SetEnhancementStrength(int iStrength) { Set("EnhancementStrength", iStrength); }
        public void Set3DMode(EBEPF3DMode eMode) { Set("Mode3D", eMode); }
        public void SetFlip(bool bFlip) { Set("Flip", bFlip); }
        public void SetBrightness(int iBrightness) { Set("Brightness", iBrightness); }
        public void SetDepthEffect(int iDepth) { Set("DepthEffect", iDepth); }
        public void SetFrameOffset(int iOffset) { Set("FrameOffset", iOffset); }
        public void SetFeatureCount(int iCount) { Set("FeatureCount", iCount); }
        public void SetDrawMotion(bool bDraw) { Set("DrawMotion", bDraw); }

        private void Set(string sName, object oValue)
        {
            xElement.SetAttributeValue(sName, oValue);
        }
    }

    public delegate void OnEncStartEventHandler();
    public delegate void OnEncProgressEventHandler(int iPercent, string sOutputFile);
    public delegate void OnEncErrorEventHandler(int hrCode, string sDescription);
    public delegate void OnEncStopEventHandler();

    /// <summary>
    /// The encoder. EncRun works the queue on its own thread and raises the events on the
    /// SynchronizationContext that called it.
    /// </summary>
    public class CHDX4MediaConverterImpl : IHDX4MediaConverter
    {
        private const int iSteps = 20;
        private const int iStepMilliseconds = 100;

        public event OnEncStartEventHandler OnEncStart;
        public event OnEncProgressEventHandler OnEncProgress;
        public event OnEncErrorEventHandler OnEncError;
        public event OnEncStopEventHandler OnEncStop;

        private Queue<string> aJobs = new Queue<string>();
        private bool bRunning;
        private volatile bool bStop;

        public void AddJobXML(string sXml)
        {
            lock (aJobs)
            {
                aJobs.Enqueue(sXml);
            }
        }

        public void EncRun()
        {
            lock (aJobs)
            {
                if (bRunning)
                {
                    return;
                }
                bRunning = true;
            }
            SynchronizationContext oContext = SynchronizationContext.Current ?? new SynchronizationContext();
            new Thread(delegate () { WorkQueue(oContext); }) { IsBackground = true }.Start();
        }

        public void EncStop()
        {
            bStop = true;
        }

        private void WorkQueue(SynchronizationContext oContext)
        {
            while (true)
            {
                string sJob;
                lock (aJobs)
                {
                    if (aJobs.Count == 0)
                    {
                        bRunning = false;
                        return;
                    }
                    sJob = aJobs.Dequeue();
                }
                bStop = false;
                oContext.Send(delegate { if (OnEncStart != null) OnEncStart(); }, null);
                try
                {
                    string sTarget = XElement.Parse(sJob).Element("Target").Attribute("path").Value;
                    for (int i = 1; i <= iSteps && !bStop; i++)
                    {
                        Thread.Sleep(iStepMilliseconds);
                        int iFrom = (i - 1) * sJob.Length / iSteps;
                        string sPart = sJob.Substring(iFrom, i * sJob.Length / iSteps - iFrom);
                        if (i == 1)
                        {
                            File.WriteAllText(sTarget, sPart);
                        }
                        else
                        {
                            File.AppendAllText(sTarget, sPart);
                        }
                        int iPercent = i * 100 / iSteps;
                        oContext.Send(delegate { if (OnEncProgress != null) OnEncProgress(iPercent, sTarget); }, null);
                    }
                }
                catch (Exception ex)
                {
                    oContext.Send(delegate { if (OnEncError != null) OnEncError(ex.HResult, ex.Message); }, null);
                }
                oContext.Send(delegate { if (OnEncStop != null) OnEncStop(); }, null);
            }
        }
    }
}
