/*
 * Code-behind for a per-detector result panel with a QC value table and two image views; it turns
 * user actions into recalculation requests. Changing a rotation value rotates the matching
 * preview, stores the angle in the current process unit, and sends ReCalc to the activity. The new
 * figures are shown through UpdateResultsWidget.
 */
using NovelGeneralActivity;
using NovelImageControllerNS;
using System;
using System.Windows;
using System.Windows.Controls;

namespace NovelQCDetIntrinsicSpatialNonLinearityActivityNS
{
    /// <summary>
    /// NovelQCDISLDet.xaml 的交互逻辑
    /// </summary>
    public partial class NovelQCDISLDet : UserControl
    {
        /// <summary>
        /// When this is not a NovelGeneralActivity, recalculation requests from the checkbox and
        /// the rotation controls are dropped.
        /// </summary>
        public NovelProtocolInterface.INovelActivity Activity { get; set; }
        /// <summary>
        /// While this is null, rotation changes are ignored entirely, including the preview
        /// rotation.
        /// </summary>
        public DISLProcessUnit CurrentProcessUnit { get; set; }
        public Boolean CalcDetector { get; set; } = true;
        public string DetectorName { get; set; } = "";
        public NovelQCDISLDet()
        {
            InitializeComponent();
            // Makes the control its own binding source, so bindings resolve against properties
            // such as CalcDetector and DetectorName.
            this.DataContext = this;
            QCValueTable.QCValueTableDisplayName = "固有空间非线性的QC结果";
            QCValueTable.LoadTableDataTemplateFile("..\\Config\\QCConfig\\NonLinearity\\DISLValue.xml");
            QCYImagePanel.ImageViewTitle = "垂直X轴方向线模图像";
            QCXImagePanel.ImageViewTitle = "平行X轴方向线模图像";
            ShareLibraryWPF.StyleChange.TextTextBlock(this);
        }
        private void CalcDetCheckBox_Click(object sender, RoutedEventArgs e)
        {
            NovelGeneralActivity.NovelGeneralActivity newActivity = Activity as NovelGeneralActivity.NovelGeneralActivity;
            if (newActivity != null)
            {
                newActivity.OnCustomPanelCommand("ReCalc", null);
            }
        }
        /// <summary>
        /// The Y control drives the Y image view and the angle applied to the unit's second input
        /// instance.
        /// </summary>
        private void onRotateYChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (CurrentProcessUnit == null) return;
            NovelImageViewController imageView = QCYImagePanel.ImageViewController as NovelImageViewController;
            if (imageView == null) return;
            // NewValue arrives as an object; Convert.ToSingle turns any numeric value into
            // degrees.
            float fAngle = Convert.ToSingle(e.NewValue);
            imageView.Rotate(fAngle);
            CurrentProcessUnit.UpdateRotateY(fAngle);
            RestartProcess();
        }
        private void onRotateXChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (CurrentProcessUnit == null) return;
            NovelImageViewController imageView = QCXImagePanel.ImageViewController as NovelImageViewController;
            if (imageView == null) return;
            float fAngle = Convert.ToSingle(e.NewValue);
            imageView.Rotate(fAngle);
            CurrentProcessUnit.UpdateRotateX(fAngle);
            RestartProcess();
        }
        private void RestartProcess()
        {
            NovelGeneralActivity.NovelGeneralActivity newActivity = Activity as NovelGeneralActivity.NovelGeneralActivity;
            if (newActivity != null)
            {
                newActivity.OnCustomPanelCommand("ReCalc", null);
            }
        }
        /// <summary>
        /// Values are shown with two decimals, so 1.236 appears as "1.24". The detector label is a
        /// fixed prefix followed by the serial.
        /// </summary>
        public void UpdateResultsWidget(DISLResultsParam results)
        {
            string strDecName = "探测器" + results.nDetectorSn.ToString();
            QCValueTable.SetValueData("DetectorName", strDecName);
            QCValueTable.SetValueData("IsotopeName", results.strIsotope);
            QCValueTable.SetValueData("QCTime", results.dtQC.ToString());
            QCValueTable.SetValueData("CFOV_DLci", results.fCFOVDLci.ToString("0.00"));
            QCValueTable.SetValueData("CFOV_ALcis", results.fCFOVALcis.ToString("0.00"));
            QCValueTable.SetValueData("UFOV_DLci", results.fUFOVDLci.ToString("0.00"));
            QCValueTable.SetValueData("UFOV_ALcis", results.fUFOVALcis.ToString("0.00"));
        }

    }
}
