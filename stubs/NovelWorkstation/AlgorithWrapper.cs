// Stand-in for the workstation's NEMA algorithm library (AlgorithCSWrapper) and its path helper (NovelPathHelper):
// only the intrinsic spatial non-linearity algorithm (NEMA NU 1), computed here for real from its parameter file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace NovelPathHelper
{
    public static class AlgorithmHelper
    {
        /// <summary>
        /// NEMA参数模板所在目录，随算法库发布
        /// </summary>
        public static string AlgorithmNEMA_TemplatesPath { get { return Path.Combine(AppContext.BaseDirectory, "NEMA"); } }
    }
}

namespace AlgorithCSWrapper
{
    public struct St_AlgorithType
    {
        public string strDllName;
        public string strAlgorith;
        public string strParamFileName;
        public long nFinshCode;
        public St_AlgorithType(string dllName, string algorith, string paramFileName, long finishCode)
        {
            strDllName = dllName;
            strAlgorith = algorith;
            strParamFileName = paramFileName;
            nFinshCode = finishCode;
        }
        /// <summary>
        /// 算法输入文件的写入目录(以分隔符结尾)
        /// </summary>
        public static string GetParamPath()
        {
            return Path.GetTempPath();
        }
    }

    public static class AlgorithWrapper
    {
        private const int FinishCode = 0;
        private const int UnknownHandleCode = 1;
        private const int InputFileErrorCode = 2;
        private const int NoSlitCode = 3;
        private const string IntrinsicSpaceNonlinearity = "IntrinsicSpaceNonlinearity";
        /// <summary>
        /// 线模剖面条带的宽度(mm)
        /// </summary>
        private const double StripWidthMM = 10;
        private static long s_nLastHandle = 0;
        private static readonly Dictionary<IntPtr, IntPtr> s_outputs = new Dictionary<IntPtr, IntPtr>();

        public static IntPtr InitAlgorith(string strAlgorith, string strParam, string strDllName)
        {
            if (strAlgorith != IntrinsicSpaceNonlinearity) return IntPtr.Zero;
            lock (s_outputs)
            {
                IntPtr handle = new IntPtr(++s_nLastHandle);
                s_outputs[handle] = IntPtr.Zero;
                return handle;
            }
        }
        public static bool UnloadAlgorith(IntPtr handle)
        {
            lock (s_outputs)
            {
                if (!s_outputs.TryGetValue(handle, out IntPtr output)) return false;
                Marshal.FreeHGlobal(output);
                return s_outputs.Remove(handle);
            }
        }
        public static void UnloadDll()
        {
            lock (s_outputs)
            {
                foreach (IntPtr handle in s_outputs.Keys.ToList()) UnloadAlgorith(handle);
            }
        }
        /// <summary>
        /// 输出上一次计算的结果：{差分线性, 绝对线性}(mm)，float，nSize为字节数
        /// </summary>
        public static void GetOutput(IntPtr handle, ref IntPtr output, ref int nSize)
        {
            lock (s_outputs)
            {
                s_outputs.TryGetValue(handle, out output);
                nSize = output == IntPtr.Zero ? 0 : 2 * sizeof(float);
            }
        }
        /// <summary>
        /// 按参数文件计算固有空间非线性
        /// </summary>
        /// <returns>FinishCode-完成；其他-失败</returns>
        public static int Calculate(IntPtr handle, string strParFilePath, string strOutput, int nFlag)
        {
            lock (s_outputs)
            {
                if (!s_outputs.ContainsKey(handle)) return UnknownHandleCode;
            }
            Dictionary<string, string> param;
            ushort[] imageX, imageY;
            int nWidth, nHeight;
            float fPixelX, fPixelY, fFovX, fFovY;
            try
            {
                param = File.ReadAllLines(strParFilePath).Select(line => line.Split(":=", 2)).Where(pair => pair.Length == 2)
                            .ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim().TrimEnd(';').Trim());
                nWidth = int.Parse(param["ImageXSize"]);
                nHeight = int.Parse(param["ImageYSize"]);
                fPixelX = float.Parse(param["PixelSizeX"]);
                fPixelY = float.Parse(param["PixelSizeY"]);
                float fScale = param["OutputSelection"] == "0" ? 0.75f : 1f;
                fFovX = float.Parse(param["UFOVX"]) * fScale;
                fFovY = float.Parse(param["UFOVY"]) * fScale;
                int nOffset = int.Parse(param["RawFrameDataOffset"]);
                imageX = ReadRawFrame(param["RawFrameDataXPath"], nOffset, nWidth * nHeight);
                imageY = ReadRawFrame(param["RawFrameDataYPath"], nOffset, nWidth * nHeight);
            }
            catch (Exception ex) when (ex is IOException || ex is KeyNotFoundException || ex is FormatException || ex is UnauthorizedAccessException)
            {
                return InputFileErrorCode;
            }
            if (imageX == null || imageY == null) return InputFileErrorCode;
            // X图像的线模平行于X轴：沿X取条带，在Y向找峰；Y图像的线模垂直于X轴：沿Y取条带，在X向找峰
            double[] resultX = Linearity((along, across) => imageX[across * nWidth + along], nWidth, nHeight, fPixelX, fPixelY, fFovX, fFovY);
            double[] resultY = Linearity((along, across) => imageY[along * nWidth + across], nHeight, nWidth, fPixelY, fPixelX, fFovY, fFovX);
            if (resultX == null || resultY == null) return NoSlitCode;
            float[] results = { (float)Math.Max(resultX[0], resultY[0]), (float)Math.Max(resultX[1], resultY[1]) };
            IntPtr output = Marshal.AllocHGlobal(results.Length * sizeof(float));
            Marshal.Copy(results, 0, output, results.Length);
            lock (s_outputs)
            {
                if (!s_outputs.TryGetValue(handle, out IntPtr oldOutput))
                {
                    Marshal.FreeHGlobal(output);
                    return UnknownHandleCode;
                }
                Marshal.FreeHGlobal(oldOutput);
                s_outputs[handle] = output;
            }
            return FinishCode;
        }
        private static ushort[] ReadRawFrame(string strPath, int nOffset, int nPixels)
        {
            byte[] bytes = File.ReadAllBytes(strPath);
            if (bytes.Length < nOffset + nPixels * 2) return null;
            ushort[] frame = new ushort[nPixels];
            for (int i = 0; i < nPixels; ++i) frame[i] = BitConverter.ToUInt16(bytes, nOffset + i * 2);
            return frame;
        }
        /// <summary>
        /// 一幅线模图像的{差分线性, 绝对线性}(mm)；找不到两条线时返回null
        /// </summary>
        /// <param name="pixel">按(沿线模方向, 垂直线模方向)的像素下标取值</param>
        private static double[] Linearity(Func<int, int, ushort> pixel, int nAlongSize, int nAcrossSize,
                                          double fAlongPixel, double fAcrossPixel, double fAlongFov, double fAcrossFov)
        {
            (int nAlongStart, int nAlongEnd) = FieldRange(nAlongSize, fAlongPixel, fAlongFov);
            (int nAcrossStart, int nAcrossEnd) = FieldRange(nAcrossSize, fAcrossPixel, fAcrossFov);
            int nStrip = Math.Max(1, (int)Math.Round(StripWidthMM / fAlongPixel));
            // 每条线模的峰位置(沿线模mm, 垂直线模mm)，逐条带跟踪
            List<List<double[]>> slits = new List<List<double[]>>();
            double fTolerance = 0;
            for (int nStart = nAlongStart; nStart + nStrip <= nAlongEnd; nStart += nStrip)
            {
                double[] profile = new double[nAcrossEnd - nAcrossStart];
                for (int j = 0; j < profile.Length; ++j)
                    for (int i = nStart; i < nStart + nStrip; ++i) profile[j] += pixel(i, nAcrossStart + j);
                List<double> peaks = FindPeaks(profile).Select(p => (p + nAcrossStart) * fAcrossPixel).ToList();
                if (fTolerance == 0 && peaks.Count > 1) fTolerance = peaks.Zip(peaks.Skip(1), (a, b) => b - a).Min() / 2;
                double fAlong = (nStart + nStrip / 2.0) * fAlongPixel;
                foreach (double fPeak in peaks)
                {
                    List<double[]> slit = slits.Where(s => Math.Abs(s[^1][1] - fPeak) < fTolerance)
                                               .OrderBy(s => Math.Abs(s[^1][1] - fPeak)).FirstOrDefault();
                    if (slit == null) slits.Add(slit = new List<double[]>());
                    slit.Add(new double[] { fAlong, fPeak });
                }
            }
            slits = slits.Where(s => s.Count >= 3).OrderBy(s => s.Average(p => p[1])).ToList();
            if (slits.Count < 2) return null;
            // 差分线性：各线模峰位置对其自身拟合直线的偏差的标准差
            List<double> lineDeviations = new List<double>();
            foreach (List<double[]> slit in slits)
            {
                double[] line = FitLine(slit.Select(p => p[0]).ToList(), slit.Select(p => p[1]).ToList());
                lineDeviations.AddRange(slit.Select(p => p[1] - line[0] - line[1] * p[0]));
            }
            double fDifferential = Math.Sqrt(lineDeviations.Average(d => d * d));
            // 绝对线性：所有峰位置对等间距平行线(平行于坐标轴)的最大偏差
            List<double> index = new List<double>(), position = new List<double>();
            for (int k = 0; k < slits.Count; ++k)
            {
                index.AddRange(slits[k].Select(p => (double)k));
                position.AddRange(slits[k].Select(p => p[1]));
            }
            double[] grid = FitLine(index, position);
            double fAbsolute = index.Zip(position, (k, p) => Math.Abs(p - grid[0] - grid[1] * k)).Max();
            return new double[] { fDifferential, fAbsolute };
        }
        /// <summary>
        /// 视野在一个方向上的像素范围[起, 止)，以图像中心为中心
        /// </summary>
        private static (int, int) FieldRange(int nSize, double fPixel, double fFov)
        {
            double fHalfPixels = fFov / 2 / fPixel;
            return (Math.Max(0, (int)Math.Round(nSize / 2.0 - fHalfPixels)), Math.Min(nSize, (int)Math.Round(nSize / 2.0 + fHalfPixels)));
        }
        /// <summary>
        /// 剖面中每个峰的位置(像素)：高于该峰半高部分的质心；不完整的边缘峰舍去
        /// </summary>
        private static List<double> FindPeaks(double[] profile)
        {
            List<double> peaks = new List<double>();
            double fThreshold = profile.Max() / 2;
            int j = 0;
            while (j < profile.Length)
            {
                if (profile[j] <= fThreshold) { ++j; continue; }
                int nStart = j;
                while (j < profile.Length && profile[j] > fThreshold) ++j;
                if (nStart == 0 || j == profile.Length) continue;
                int nTop = nStart;
                for (int t = nStart; t < j; ++t) if (profile[t] > profile[nTop]) nTop = t;
                double fHalf = profile[nTop] / 2, fSum = 0, fMoment = 0;
                int nLeft = nTop, nRight = nTop;
                while (nLeft > 0 && profile[nLeft - 1] > fHalf) --nLeft;
                while (nRight + 1 < profile.Length && profile[nRight + 1] > fHalf) ++nRight;
                for (int t = nLeft; t <= nRight; ++t)
                {
                    fSum += profile[t] - fHalf;
                    fMoment += (profile[t] - fHalf) * t;
                }
                peaks.Add(fMoment / fSum);
            }
            return peaks;
        }
        /// <summary>
        /// 最小二乘直线 y = a + b·x，返回{a, b}
        /// </summary>
        private static double[] FitLine(List<double> x, List<double> y)
        {
            double fMeanX = x.Average(), fMeanY = y.Average(), fSxx = 0, fSxy = 0;
            for (int i = 0; i < x.Count; ++i)
            {
                fSxx += (x[i] - fMeanX) * (x[i] - fMeanX);
                fSxy += (x[i] - fMeanX) * (y[i] - fMeanY);
            }
            double fSlope = fSxx == 0 ? 0 : fSxy / fSxx;
            return new double[] { fMeanY - fSlope * fMeanX, fSlope };
        }
    }
}
