/*
 * Hosts two detector sub-panels and passes the activity's UI commands on to them. UpdatePanel
 * casts Activity to the spatial non-linearity activity. It then either loads each detector's X and
 * Y images from the activity's source image list, or refreshes one detector's results. Activity
 * must be set before any commands arrive.
 */
using NovelProtocolInterface;
using System.Windows.Controls;

namespace NovelQCDetIntrinsicSpatialNonLinearityActivityNS
{
    /// <summary>
    /// NovelQCDISLPanel.xaml 的交互逻辑：每个探测器一个NovelQCDISLDet
    /// </summary>
    public partial class NovelQCDISLPanel : UserControl, INovelActivityDisplayWidget
    {
        public INovelActivity Activity { get; set; }
        public NovelQCDISLPanel()
        {
            InitializeComponent();
            //DetectorName没有变更通知，设置后刷新勾选框的绑定
            FirstDet.CalcDetCheckBox.GetBindingExpression(ContentControl.ContentProperty).UpdateTarget();
            SecondDet.CalcDetCheckBox.GetBindingExpression(ContentControl.ContentProperty).UpdateTarget();
        }
        public bool IsFirstDetSelected()
        {
            return FirstDet.CalcDetector;
        }
        public bool IsSecondDetSelected()
        {
            return SecondDet.CalcDetector;
        }
        /// <summary>
        /// 响应活动的界面命令
        /// </summary>
        /// <param name="strCommandID"></param>
        public void UpdatePanel(string strCommandID)
        {
            NovelQCDetIntrinsicSpatialNonLinearityActivity activity = Activity as NovelQCDetIntrinsicSpatialNonLinearityActivity;
            // Commands are ignored while Activity is unset or holds a different activity type.
            if (activity == null) return;
            // Any command ID other than the three below leaves the panel unchanged.
            switch (strCommandID)
            {
                case NovelQCDetIntrinsicSpatialNonLinearityActivity.ActivityCommandDefine.UpdateImage:
                    ShowDetImages(FirstDet, activity, activity.Det1DISLProcessUnit, 0);
                    // Source images are stored in pairs per detector: the first detector uses X at
                    // 0 and Y at 1, the second uses X at 2 and Y at 3.
                    ShowDetImages(SecondDet, activity, activity.Det2DISLProcessUnit, 2);
                    break;
                case NovelQCDetIntrinsicSpatialNonLinearityActivity.ActivityCommandDefine.UpdateDet1QCResult:
                    FirstDet.UpdateResultsWidget(activity.Det1DISLProcessUnit.DislResults);
                    break;
                case NovelQCDetIntrinsicSpatialNonLinearityActivity.ActivityCommandDefine.UpdateDet2QCResult:
                    SecondDet.UpdateResultsWidget(activity.Det2DISLProcessUnit.DislResults);
                    break;
            }
        }
        /// <summary>
        /// 显示探测器的X、Y图像，并交给它活动和处理单元
        /// </summary>
        /// <param name="nXImageIndex">X图像在源图像中的序号，Y图像紧随其后</param>
        private void ShowDetImages(NovelQCDISLDet det, NovelQCDetIntrinsicSpatialNonLinearityActivity activity, DISLProcessUnit processUnit, int nXImageIndex)
        {
            // The sub-panel is given the current activity and process unit before its images are
            // loaded.
            det.Activity = activity;
            det.CurrentProcessUnit = processUnit;
            det.QCXImagePanel.ImageViewController.LoadImage(activity.ListOriImageInst[nXImageIndex]);
            // The Y image is read from the index right after X, so nXImageIndex 2 reads index 3.
            // The list therefore needs at least four entries.
            det.QCYImagePanel.ImageViewController.LoadImage(activity.ListOriImageInst[nXImageIndex + 1]);
        }
    }
}
