// Stand-in for the workstation's image objects and DICOM helpers (NovelImageObjectNS, DicomFileAPI,
// ShareLibraryWPF.DcmFun, Utils2020.utils): an NM image held in memory with the header fields the plug-in reads.
using System;
using System.Collections.Generic;
using NovelImageObjectNS;

namespace DicomFileAPI
{
    /// <summary>
    /// 探测器信息序列的一项
    /// </summary>
    public class NMDetectorItem
    {
    }
    public class NMDetectorModule
    {
        public List<NMDetectorItem> listDetectorInfoSQ { get; } = new List<NMDetectorItem>();
    }
}

namespace NovelImageObjectNS
{
    public class NovelFrame
    {
        /// <summary>
        /// 该帧所属的探测器号
        /// </summary>
        public int DetectorNumber { get; }
        private readonly Array m_pixelData;
        public NovelFrame(int nDetectorNumber, Array pixelData)
        {
            DetectorNumber = nDetectorNumber;
            m_pixelData = pixelData;
        }
        public T[] GetPixelData<T>()
        {
            return m_pixelData as T[];
        }
    }
    public class NovelInstance
    {
        public ushort Width { get; set; }
        public ushort Height { get; set; }
        /// <summary>
        /// 像素间距(mm)：行间距，列间距
        /// </summary>
        public double[] PixelSpacing { get; set; } = new double[] { 1, 1 };
        public string RadionuclideName { get; set; } = "";
        public DateTime AcquisitionDateTime { get; set; }
        public DicomFileAPI.NMDetectorModule nMDetectorModule { get; } = new DicomFileAPI.NMDetectorModule();
        public List<NovelFrame> Frames { get; } = new List<NovelFrame>();
        public long GetFrameCount()
        {
            return Frames.Count;
        }
        /// <summary>
        /// 按NM帧索引取帧，-1表示任意；本替身的帧只带探测器号，其余索引不作区分
        /// </summary>
        public List<NovelFrame> GetFrame_NM(int nEnergyWindow, int nDetector, int nPhase, int nRotation, int nRRInterval,
                                            int nTimeSlot, int nSlice, int nAngularView, int nTimeSlice)
        {
            return Frames.FindAll(frame => nDetector == -1 || frame.DetectorNumber == nDetector);
        }
    }
}

namespace ShareLibraryWPF
{
    public static class DcmFun
    {
        private static readonly Dictionary<string, float> s_halfLifeToS = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase)
        {
            { "Tc-99m", 21624f }, { "I-123", 47604f }, { "I-131", 692988f }, { "Tl-201", 262714f },
            { "Ga-67", 281811f }, { "In-111", 242326f }, { "Co-57", 23478336f }, { "F-18", 6586f },
        };
        /// <summary>
        /// 取实例的核素名，返回其半衰期(秒)，未知核素返回0
        /// </summary>
        public static float GetIsotopHalfLifeToS(NovelInstance inst, ref string strIsotope)
        {
            strIsotope = inst.RadionuclideName;
            return s_halfLifeToS.TryGetValue(strIsotope, out float fHalfLife) ? fHalfLife : 0;
        }
    }
}

namespace Utils2020
{
    public static class utils
    {
        public static DateTime getAcquisitionDateTime(NovelInstance inst)
        {
            return inst.AcquisitionDateTime;
        }
    }
}
