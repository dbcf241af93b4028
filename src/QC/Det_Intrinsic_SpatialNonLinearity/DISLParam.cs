/*
 * Writes a parameter file by copying a template line by line and filling in values from a
 * DISLParam. SaveDisl_InputFile looks in each template line for one of the keys in
 * Disl_Setting_String. A line that holds a key is rewritten as that key, the matching DISLParam
 * value and a semicolon; every other line is copied unchanged. The private enum Disl_Setting
 * indexes the key array, so the two must list their entries in the same order. DISLResultsParam
 * and RotateParam only hold values.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Utils2020;
using NovelPathHelper;
namespace NovelQCDetIntrinsicSpatialNonLinearityActivityNS
{
    /// <summary>
    /// SaveDisl_InputFile reads these fields, and a field the caller leaves unset is written with
    /// its default.
    /// </summary>
    public class DISLParam
    {
        public string strRawFrameDataXPath = "";
        public string strRawFrameDataYPath = "";
        /// <summary>
        /// Written as a plain integer after the RawFrameDataOffset key.
        /// </summary>
        public int nRawFrameDataOffset = 0;
        public int nImageXSize = 2048;
        public int nImageYSize = 2048;
        /// <summary>
        /// Both pixel sizes are written with four decimals, so the default 1 becomes "1.0000".
        /// </summary>
        public float fPixelSizeX = 1;
        public float fPixelSizeY = 1;
        /// <summary>
        /// Both UFOV values are written with two decimals, so the default 520 becomes "520.00".
        /// </summary>
        public float fUFOVX = 520;
        public float fUFOVY = 400;
        public int nOutputSelection = 0;
        /// <summary>
        /// SaveDisl_InputFile does not write this value.
        /// </summary>
        public RotateParam rotateParam = new RotateParam();
    }
    /// <summary>
    /// Holds result values; nothing in this file fills or reads it.
    /// </summary>
    public class DISLResultsParam
    {
        public DateTime dtQC;
        public DateTime dtAcq;
        public int nDetectorSn = 1;
        public string strIsotope = "";
        public float fCFOVDLci = 0;
        public float fCFOVALcis = 0;
        public float fUFOVDLci = 0;
        public float fUFOVALcis = 0;
    }
    public class RotateParam
    {
        public float fRotateAngleX = 0;
        public float fRotateAngleY = 0;
    }
    public class DISLParam_InputFile
    {
        public static bool SaveDisl_InputFile(string strFilePath, DISLParam param)
        {
            // The template is checked before the output is opened, so a missing template returns
            // false after a message box and leaves any existing output file untouched.
            string strTemplateFilePath = AlgorithmHelper.AlgorithmNEMA_TemplatesPath + "\\IntrinsicSpaceNonlinearity_Template.par";
            if (!File.Exists(strTemplateFilePath))
            {
                System.Windows.MessageBox.Show("固有空间非线性模板参数文件不存在");
                return false;
            }
            try
            {
                // The template is read with Encoding.Default, while StreamWriter(path) writes
                // UTF-8 and creates or overwrites the target file.
                using (StreamReader reader = new StreamReader(strTemplateFilePath, Encoding.Default))
                {
                    using (StreamWriter writer = new StreamWriter(strFilePath))
                    {
                        string strline = "";
                        while (!reader.EndOfStream)
                        {
                            strline = reader.ReadLine();
                            // Only spaces are trimmed, and only for matching; unmatched lines are
                            // copied from the untrimmed strline.
                            string line = strline.Trim(' ');
                            bool bFind = false;

                            // Array.FindIndex returns the first key, in array order, found
                            // anywhere in the line, or -1 when none is found.
                            int nIndex = Array.FindIndex(Disl_Setting_String, 0, str => line.Contains(str));
                            if (nIndex != (-1))
                            {
                                bFind = true;
                                // A matched line is rebuilt from the key, the value and ";\n", so
                                // any other text on that template line is dropped. For example,
                                // "PixelSizeX:= 0.5;" with fPixelSizeX 1 becomes "PixelSizeX:=
                                // 1.0000;".
                                writer.Write(Disl_Setting_String[nIndex]);
                                // This cast works only because Disl_Setting lists its members in
                                // the same order as Disl_Setting_String.
                                switch ((Disl_Setting)nIndex)
                                {
                                    case Disl_Setting.Disl_RawFrameDataXPath:
                                        {
                                            writer.Write(param.strRawFrameDataXPath);
                                        }
                                        break;
                                    case Disl_Setting.Disl_RawFrameDataYPath:
                                        {
                                            writer.Write(param.strRawFrameDataYPath);
                                        }
                                        break;
                                    case Disl_Setting.Disl_RawFrameDataOffset:
                                        {
                                            writer.Write(param.nRawFrameDataOffset);
                                        }
                                        break;
                                    case Disl_Setting.Disl_ImageXSize:
                                        {
                                            writer.Write(param.nImageXSize);
                                        }
                                        break;
                                    case Disl_Setting.Disl_ImageYSize:
                                        {
                                            writer.Write(param.nImageYSize);
                                        }
                                        break;
                                    case Disl_Setting.Disl_PixelSizeX:
                                        {
                                            // string.Format without a culture uses the current
                                            // culture's decimal separator.
                                            writer.Write(string.Format("{0:F4}", param.fPixelSizeX));
                                        }
                                        break;
                                    case Disl_Setting.Disl_PixelSizeY:
                                        {
                                            writer.Write(string.Format("{0:F4}", param.fPixelSizeY));
                                        }
                                        break;
                                    case Disl_Setting.Disl_UFOVX:
                                        {
                                            writer.Write(string.Format("{0:F2}", param.fUFOVX));
                                        }
                                        break;
                                    case Disl_Setting.Disl_UFOVY:
                                        {
                                            writer.Write(string.Format("{0:F2}", param.fUFOVY));
                                        }
                                        break;
                                    case Disl_Setting.Disl_OutputSelection:
                                        {
                                            writer.Write(param.nOutputSelection);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                // Matched lines end in "\n", while lines copied by WriteLine end
                                // in Environment.NewLine.
                                writer.Write(";\n");
                            }
                            // bFind is set only when a key was found, so every other template line
                            // passes through verbatim.
                            if (!bFind)
                            {
                                writer.WriteLine(strline);
                            }
                        }
                        writer.Flush();
                        writer.Close();
                        reader.Close();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from reading or writing is reported with its message, and the
                // method returns false.
                System.Windows.MessageBox.Show(string.Format("固有空间非线性参数文件读写异常，{0:S}", ex.Message));
                return false;
            }
        }
        /// <summary>
        /// The order of these keys must match Disl_Setting. Each key ends in a space, so the value
        /// follows directly after ":= ".
        /// </summary>
        public readonly static string[] Disl_Setting_String = new[] {
                                                                    "RawFrameDataXPath:= ",
                                                                    "RawFrameDataYPath:= ",
                                                                    "RawFrameDataOffset:= ",
                                                                    "ImageXSize:= ",
                                                                    "ImageYSize:= ",
                                                                    "PixelSizeX:= ",
                                                                    "PixelSizeY:= ",
                                                                    "UFOVX:= ",
                                                                    "UFOVY:= ",
                                                                    "OutputSelection:= ",
                                                                  };
        /// <summary>
        /// Each member's value is the index of its key in Disl_Setting_String, which makes
        /// Disl_Total_Number 10, the number of keys.
        /// </summary>
        private enum Disl_Setting
        {
            Disl_RawFrameDataXPath,
            Disl_RawFrameDataYPath,
            Disl_RawFrameDataOffset,
            Disl_ImageXSize,
            Disl_ImageYSize,
            Disl_PixelSizeX,
            Disl_PixelSizeY,
            Disl_UFOVX,
            Disl_UFOVY,
            Disl_OutputSelection,
            Disl_Total_Number,
        }
    }
}
