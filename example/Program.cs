// The workstation's part, and no more: loads the plug-in, hands the activity its four images and shows its panel.
using System;
using System.IO;
using System.Windows;
using DicomFileAPI;
using NovelGeneralActivity;
using NovelGeneralCreatorNS;
using NovelGeneralFactoryNS;
using NovelImageObjectNS;

namespace NovelQCDISLExample
{
    public static class Program
    {
        /// <summary>
        /// 参数：宽 高 像素大小(mm) 核素 探测器1X 探测器1Y 探测器2X 探测器2Y(16位小端原始帧)
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Exactly eight arguments are accepted. Any other count prints the usage line and
            // exits with 2, which keeps it apart from the 1 returned when Init fails.
            if (args.Length != 8)
            {
                Console.Error.WriteLine("usage: NovelQCDISLExample WIDTH HEIGHT PIXEL_MM ISOTOPE DET1_X.raw DET1_Y.raw DET2_X.raw DET2_Y.raw");
                return 2;
            }
            // 工作站从程序目录运行：插件以..\Config\...找到它的数据文件；图像路径仍按启动目录解析
            string strStartDir = Environment.CurrentDirectory;
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            INovelGeneralCreator creator = new DllMain().CreateGFCreator();
            // The first class name the creator lists is cast to the framework's base activity
            // type, which gives access to Inputers, ActivityDisplayWidget and RestartStep.
            NovelGeneralActivity.NovelGeneralActivity activity = (NovelGeneralActivity.NovelGeneralActivity)creator.CreateObject(creator.GFClassList[0]);
            if (activity.Init() != 0) return 1;
            // Arguments 4 to 7 become the activity's four inputers in command-line order: DET1_X,
            // DET1_Y, DET2_X, DET2_Y.
            for (int i = 4; i < 8; ++i)
            {
                // Width, height and pixel size are parsed again for every image; PIXEL_MM goes
                // through double.Parse with the current culture, so "0.5" and "0,5" are read
                // differently across locales.
                NovelInstance inst = ReadRawImage(Path.Combine(strStartDir, args[i]), ushort.Parse(args[0]), ushort.Parse(args[1]), double.Parse(args[2]), args[3]);
                activity.Inputers.Add(new ActivityInputer { DataSource = { DataBody = inst } });
            }
            Window window = new Window { Title = activity.ActivityName, Content = activity.ActivityDisplayWidget, Width = 1400, Height = 900 };
            // The steps start only after the window's content has first rendered. RestartStep(0)
            // runs every step from the first, and its return value is discarded.
            window.ContentRendered += (sender, e) => activity.RestartStep(0);
            window.Closed += (sender, e) => activity.Uninit();
            // Run blocks until the window closes, so the 0 below is returned only after Uninit has
            // run in the Closed handler.
            new Application().Run(window);
            return 0;
        }
        private static NovelInstance ReadRawImage(string strPath, ushort nWidth, ushort nHeight, double fPixelMM, string strIsotope)
        {
            ushort[] pixels = new ushort[nWidth * nHeight];
            // Exactly width × height × 2 bytes are copied in machine byte order, which is
            // little-endian on x86/x64. For example, 256 × 256 needs 131072 bytes; a shorter file
            // makes BlockCopy throw, and any extra bytes are ignored.
            Buffer.BlockCopy(File.ReadAllBytes(strPath), 0, pixels, 0, pixels.Length * 2);
            NovelInstance inst = new NovelInstance
            {
                Width = nWidth,
                Height = nHeight,
                PixelSpacing = new[] { fPixelMM, fPixelMM },
                RadionuclideName = strIsotope,
                AcquisitionDateTime = File.GetLastWriteTime(strPath),
            };
            // Every image, the DET2 files included, gets one detector entry and a single frame
            // tagged as detector 1.
            inst.nMDetectorModule.listDetectorInfoSQ.Add(new NMDetectorItem());
            inst.Frames.Add(new NovelFrame(1, pixels));
            return inst;
        }
    }
}
