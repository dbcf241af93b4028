/*
 * Runs one detector's intrinsic spatial nonlinearity calculation through an external algorithm
 * library. The constructor loads an algorithm handle. SetSpatialNonLinearityData stores the X and
 * Y image instances and fills the result header. Calculate then writes two parameter files and two
 * rotated raw-data files, and asks the library for results twice: first with the CFOV parameter
 * file, then with the UFOV one. Each run fills the same result object in place. Angles set through
 * UpdateRotateX and UpdateRotateY only take effect on the next Calculate.
 */
using AlgorithCSWrapper;
using NovelImageObjectNS;
using NovelProtocolInterface;
using ShareLibraryWPF;
using System;
using System.Collections.Generic;
using Utils2020;
using NovelPathHelper;
using System.Runtime.InteropServices;

namespace NovelQCDetIntrinsicSpatialNonLinearityActivityNS
{
    public class DISLProcessUnit
    {
        /// <summary>
        /// Native image transform that takes source and destination pixel buffers with their sizes,
        /// an image type code, and a pointer to nine doubles forming a 3x3 matrix.
        /// </summary>
        [DllImport("NovelImageAlgorithmd.dll", EntryPoint = "ImageTransform", CallingConvention = CallingConvention.Cdecl)]
        protected static extern bool ImageTransform(IntPtr srcImage, int srcWidth, int srcHeight, int imageType, IntPtr dstImage, int dstWidth, int dstHeight, IntPtr transformMatrix);
        public NovelProtocolInterface.INovelActivity Activity { get; set; }
        /// <summary>
        /// The same instance is returned on every call; SetSpatialNonLinearityData and each
        /// successful calculation step update it in place.
        /// </summary>
        public DISLResultsParam DislResults { get { return m_dislResults; } }
        /// <summary>
        /// Serves both as the result's detector serial and as the detector used to pick frames in
        /// SaveInputDataFile; it defaults to 1.
        /// </summary>
        private int m_nDetNum = 1;
        private NovelImageObjectNS.NovelInstance m_instInputX = null;
        private NovelImageObjectNS.NovelInstance m_instInputY = null;
        /// <summary>
        /// Reused across runs: PrepareParam overwrites its paths and sizes each time, while the
        /// rotation angles stored inside it persist from UpdateRotateX and UpdateRotateY.
        /// </summary>
        private DISLParam m_dislParam = new DISLParam();
        private DISLResultsParam m_dislResults = new DISLResultsParam();
        #region 算法库相关
        /// <summary>
        /// One handle from InitAlgorith is shared by the CFOV and UFOV calculations; Release sets
        /// it back to zero.
        /// </summary>
        private IntPtr m_Algorithm = IntPtr.Zero;
        /// <summary>
        /// The constructor and both calculation helpers read the algorithm name, library name and
        /// finish code from this descriptor.
        /// </summary>
        private St_AlgorithType st_AlgorithType = new St_AlgorithType(
                                                                    "QualityControlIndex",
                                                                    "IntrinsicSpaceNonlinearity",
                                                                    "IntrinsicSpaceNonlinearity.par",
                                                                    0L);
        #endregion
        public DISLProcessUnit()
        {
            System.Diagnostics.Debug.WriteLine("DISLProcessUnit Begin");
            string strAlgorithmName = st_AlgorithType.strAlgorith;
            // The algorithm is loaded at construction, so each instance holds its own handle; the
            // activity in this plugin creates two instances.
            m_Algorithm = AlgorithWrapper.InitAlgorith(strAlgorithmName, "", st_AlgorithType.strDllName);
            System.Diagnostics.Debug.WriteLine("DISLProcessUnit end");
        }
        public void Release()
        {
            AlgorithWrapper.UnloadAlgorith(m_Algorithm);
            m_Algorithm = IntPtr.Zero;
        }
        /// <summary>
        /// Must be called before Calculate, because PrepareParam returns false while either
        /// instance is null. The isotope and acquisition time are read from the X instance only.
        /// </summary>
        public void SetSpatialNonLinearityData(NovelImageObjectNS.NovelInstance instInputX, NovelImageObjectNS.NovelInstance instInputY, int nDetNum)
        {
            m_instInputX = instInputX;
            m_instInputY = instInputY;
            m_nDetNum = nDetNum;
            m_dislResults.nDetectorSn = m_nDetNum;
            string strIsotope = "";
            ShareLibraryWPF.DcmFun.GetIsotopHalfLifeToS(instInputX, ref strIsotope);
            m_dislResults.strIsotope = strIsotope;
            m_dislResults.dtQC = Utils2020.utils.getAcquisitionDateTime(instInputX);
        }
        /// <summary>
        /// Order matters: PrepareParam creates the paths that both SaveInputDataFile calls write to
        /// and that the saved parameter files contain, so the data files exist before the library
        /// reads them. The method stops at the first failing step and keeps any results already
        /// written.
        /// </summary>
        public bool Calculate()
        {
            string strFilePathCFOV = "";
            string strFilePathUFOV = "";
            if (!PrepareParam(ref m_dislParam, ref strFilePathCFOV, ref strFilePathUFOV)) return false;
            // The X data is rotated by fRotateAngleX and the Y data by fRotateAngleY before it is
            // saved.
            if (!SaveInputDataFile(m_dislParam.strRawFrameDataXPath, m_instInputX, m_dislParam.rotateParam.fRotateAngleX)) return false;
            if (!SaveInputDataFile(m_dislParam.strRawFrameDataYPath, m_instInputY, m_dislParam.rotateParam.fRotateAngleY)) return false;
            //计算CFOV的固有非线性
            if (!CalculateCFOV(strFilePathCFOV)) return false;
            //计算UFOV的固有非线性
            if (!CalculateUFOV(strFilePathUFOV)) return false;
            return true;

        }
        /// <summary>
        /// Output is accepted only when the library returns the descriptor's finish code and
        /// reports exactly two floats; the first float becomes fCFOVDLci and the second fCFOVALcis.
        /// </summary>
        private bool CalculateCFOV(string strParFilePath)
        {
            int nFinished = AlgorithWrapper.Calculate(m_Algorithm, strParFilePath, "", 0);
            if (nFinished != st_AlgorithType.nFinshCode) return false;
            int outputCount = 2;
            IntPtr outputptr = IntPtr.Zero;
            float[] array = new float[outputCount];
            // Expected output size in bytes: 4 bytes per float times 2 floats = 8 bytes; any other
            // reported size leaves the results unchanged and returns false.
            int nsize = Marshal.SizeOf(array[0]) * outputCount;
            int nsizeout = 0;
            AlgorithWrapper.GetOutput(m_Algorithm, ref outputptr, ref nsizeout);
            bool bRes = false;
            if (nsizeout == nsize)
            {
                Marshal.Copy(outputptr, array, 0, outputCount);
                m_dislResults.fCFOVDLci = array[0];
                m_dislResults.fCFOVALcis = array[1];
                bRes = true;
            }
            return bRes;
        }
        /// <summary>
        /// Works like CalculateCFOV on the same handle, but reads the UFOV parameter file and fills
        /// the two UFOV result fields.
        /// </summary>
        private bool CalculateUFOV(string strParFilePath)
        {
            int nFinished = AlgorithWrapper.Calculate(m_Algorithm, strParFilePath, "", 0);
            if (nFinished != st_AlgorithType.nFinshCode) return false;
            int outputCount = 2;
            IntPtr outputptr = IntPtr.Zero;
            float[] array = new float[outputCount];
            int nsize = Marshal.SizeOf(array[0]) * outputCount;
            int nsizeout = 0;
            AlgorithWrapper.GetOutput(m_Algorithm, ref outputptr, ref nsizeout);
            bool bRes = false;
            if (nsizeout == nsize)
            {
                Marshal.Copy(outputptr, array, 0, outputCount);
                m_dislResults.fUFOVDLci = array[0];
                m_dislResults.fUFOVALcis = array[1];
                bRes = true;
            }
            return bRes;
        }
        /// <summary>
        /// 将参数转换为固有非线性文件的输入参数
        /// </summary>
        /// <param name="param"></param>
        public bool PrepareParam(ref DISLParam param, ref string strCFOVParFilePath, ref string strUFOVParFilePath)
        {
            // Returns false, without changing the parameters or output paths, until both input
            // instances have been set.
            if (m_instInputX == null || m_instInputY == null) return false;
            string filepath = AlgorithCSWrapper.St_AlgorithType.GetParamPath();
            // A millisecond timestamp is shared by the two data files and the two parameter files,
            // so one run's four files share a prefix and a later run gets new names.
            string timeStr = System.DateTime.Now.ToString("yyyyMMddHHmmssfff");
            string strInputXFilePath = filepath + timeStr + "InputX.dat";
            string strInputYFilePath = filepath + timeStr + "InputY.dat";
            param.strRawFrameDataXPath = strInputXFilePath;
            param.strRawFrameDataYPath = strInputYFilePath;
            param.nRawFrameDataOffset = 0;
            // Both data files are described with the X instance's width, height and spacing.
            param.nImageXSize = m_instInputX.Width;
            param.nImageYSize = m_instInputX.Height;
            // PixelSpacing index 1 feeds the X pixel size and index 0 feeds the Y pixel size.
            param.fPixelSizeX = System.Convert.ToSingle(m_instInputX.PixelSpacing[1]);
            param.fPixelSizeY = System.Convert.ToSingle(m_instInputX.PixelSpacing[0]);
            // The two parameter files differ only in nOutputSelection: 0 for the CFOV file and 1
            // for the UFOV file. The CFOV file must be saved before the value changes.
            param.nOutputSelection = 0;
            strUFOVParFilePath = filepath + timeStr + "UFOV.par";
            strCFOVParFilePath = filepath + timeStr + "CFOV.par";
            DISLParam_InputFile.SaveDisl_InputFile(strCFOVParFilePath, param);
            param.nOutputSelection = 1;
            DISLParam_InputFile.SaveDisl_InputFile(strUFOVParFilePath, param);
            return true;
        }
        /// <summary>
        /// 用实例保存测量图形数据
        /// </summary>
        /// <param name="strFilePath">保存的文件路路径</param>
        /// <param name="inst"></param>
        /// <returns></returns>
        private bool SaveInputDataFile(string strFilePath, NovelInstance inst, float fRotateAngle)
        {
            // An empty path fails at once.
            if (strFilePath.Length == 0) return false;
            List<DicomFileAPI.NMDetectorItem> nMDetectorItems = inst.nMDetectorModule.listDetectorInfoSQ;
            int nDet = m_nDetNum;
            if (nMDetectorItems.Count == 1)
            {
                //当说明书中只有一组探测器数据时，只使用一组数据且配置文件中的detectorSn变量失效--20191220
                nDet = 1;
            }
            UInt16 widthImage = inst.Width;
            UInt16 heightImage = inst.Height;
            // Frames per detector equal the total frame count divided by the number of detector
            // entries. Example: a 256x256 image with 8 frames and 2 entries gives 4 frames, so
            // framedatalen is 256*256*4 = 262144 pixels (524288 bytes on disk).
            long nFrameCount = inst.GetFrameCount() / nMDetectorItems.Count;
            int framedatalen = Convert.ToInt32(widthImage * heightImage * nFrameCount);
            // 需要分析帧
            List<NovelFrame> liframes = inst.GetFrame_NM(-1, nDet, -1, -1, -1, -1, -1, -1, -1);
            //如果没有用于分析的帧，直接结束
            if (liframes == null || liframes.Count == 0) return false;
            ushort[] imagedata = new ushort[framedatalen];
            // Frame i is copied into one contiguous buffer starting at i*width*height. This
            // requires liframes to hold at least nFrameCount frames, and a frame without pixel
            // data aborts the save.
            for (int i = 0; i < nFrameCount; ++i)
            {
                ushort[] newframe = liframes[i].GetPixelData<ushort>();
                if (newframe == null) return false;
                for (int j = 0; j < widthImage * heightImage; ++j)
                {
                    imagedata[i * widthImage * heightImage + j] = newframe[j];
                }
            }
            //将原始数据旋转
            ushort[] rotatedImageData = new ushort[framedatalen];
            // Each frame is rotated on its own: the range slice produces a one-frame array, and
            // the rotated frame is copied back at the same offset.
            for (int i = 0; i < nFrameCount; ++i)
            {
                ushort[] rotatedFrame = new ushort[widthImage * heightImage];
                RotateFrameData(ref rotatedFrame, imagedata[(i * widthImage * heightImage)..((i + 1) * widthImage * heightImage)], widthImage, heightImage, fRotateAngle);
                rotatedFrame.CopyTo(rotatedImageData, i * widthImage * heightImage);
            }
            // An existing file is left untouched and still counts as success.
            if (!System.IO.File.Exists(strFilePath))
            {
                using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(System.IO.File.Open(strFilePath, System.IO.FileMode.Create)))
                {
                    // Two bytes per 16-bit pixel; BlockCopy copies them in the machine's native
                    // byte order.
                    byte[] tempbyte = new byte[framedatalen * 2];
                    Buffer.BlockCopy(rotatedImageData, 0, tempbyte, 0, tempbyte.Length);
                    writer.Write(tempbyte);
                }
            }
            return true;
        }
        /// <summary>
        /// 将原始数据图像旋转
        /// </summary>
        /// <param name="rotatedImageData"></param>
        /// <param name="OriImageData"></param>
        /// <param name="nWidth"></param>
        /// <param name="nHeight"></param>
        /// <param name="fAngle"></param>
        /// <returns></returns>
        private bool RotateFrameData(ref ushort[] rotatedImageData, ushort[] OriImageData, int nWidth, int nHeight, float fAngle)
        {
            // Returns false when either array is null.
            if (rotatedImageData == null || OriImageData == null)
            {
                return false;
            }
            // Builds a row-major 3x3 rotation matrix with no translation from an angle given in
            // degrees. Example: 90 degrees gives cos about 0 and sin 1, so the rows are [0,-1,0],
            // [1,0,0], [0,0,1].
            double[] dmatrix = new double[9];
            double sin = Math.Sin(fAngle * (Math.PI / 180.0));
            double cos = Math.Cos(fAngle * (Math.PI / 180.0));
            dmatrix[0] = cos;
            dmatrix[1] = -sin;
            dmatrix[2] = 0.0f;
            dmatrix[3] = sin;
            dmatrix[4] = cos;
            dmatrix[5] = 0.0f;
            dmatrix[6] = 0.0f;
            dmatrix[7] = 0.0f;
            dmatrix[8] = 1.0;
            // Source and destination each take width*height*2 bytes of unmanaged memory, and the
            // matrix takes 9*8 bytes for nine doubles. Pixels pass through a byte array because
            // Marshal.Copy has no ushort overload.
            IntPtr ptrsrcimage = Marshal.AllocHGlobal(nHeight * nWidth * 2);
            byte[] bOriByte = new byte[nHeight * nWidth * 2];
            Buffer.BlockCopy(OriImageData, 0, bOriByte, 0, bOriByte.Length);
            Marshal.Copy(bOriByte, 0, ptrsrcimage, nHeight * nWidth * 2);
            IntPtr ptrdstimage = Marshal.AllocHGlobal(nHeight * nWidth * 2);
            IntPtr ptrMatrix = Marshal.AllocHGlobal(9 * 8);
            Marshal.Copy(dmatrix, 0, ptrMatrix, 9);
            // Source and destination use the same size, so the rotated frame keeps its dimensions;
            // the image type passed is 2.
            ImageTransform(ptrsrcimage, nWidth, nHeight, 2,
                ptrdstimage, nWidth, nHeight, ptrMatrix);
            byte[] destbyte = new byte[nHeight * nWidth * 2];
            Marshal.Copy(ptrdstimage, destbyte, 0, nHeight * nWidth * 2);
            Buffer.BlockCopy(destbyte, 0, rotatedImageData, 0, destbyte.Length);
            // All three unmanaged buffers are freed only after the result has been copied back
            // into the managed array.
            Marshal.FreeHGlobal(ptrdstimage);
            Marshal.FreeHGlobal(ptrsrcimage);
            Marshal.FreeHGlobal(ptrMatrix);
            return true;
        }
        /// <summary>
        /// Only stores the angle; it is applied the next time Calculate writes the X data file.
        /// </summary>
        public void UpdateRotateX(float fValue)
        {
            m_dislParam.rotateParam.fRotateAngleX = fValue;
        }
        /// <summary>
        /// Only stores the angle; it is applied the next time Calculate writes the Y data file.
        /// </summary>
        public void UpdateRotateY(float fValue)
        {
            m_dislParam.rotateParam.fRotateAngleY = fValue;
        }

    }
}
