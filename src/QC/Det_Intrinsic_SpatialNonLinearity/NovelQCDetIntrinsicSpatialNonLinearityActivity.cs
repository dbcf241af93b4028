/*
 * Runs the intrinsic spatial nonlinearity QC as a two-step activity. Step 0 collects four input
 * images and gives them in pairs to two process units, one per detector. Step 1 calculates for
 * whichever detectors the panel has selected. Each stage notifies the panel through
 * OnCustomPanelCommand, which turns ReCalc into a restart of step 1, so rotation or checkbox
 * changes recompute without reloading images. Init must run first, because it creates the panel
 * that step 1 queries.
 */
using NovelProtocolInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using NovelGeneralActivity;
using AlgorithCSWrapper;
using NovelImageObjectNS;
using System.Diagnostics;

namespace NovelQCDetIntrinsicSpatialNonLinearityActivityNS
{
    public class NovelQCDetIntrinsicSpatialNonLinearityActivity : NovelGeneralActivity.NovelGeneralActivity
    {
        public override string ActivityName { get { return "NovelQCDetIntrinsicSpatialNonLinearityActivity"; } }
        /// <summary>
        /// 源图像
        /// </summary>
        private List<NovelImageObjectNS.NovelInstance> m_listOriImageInst = new List<NovelInstance>();
        public List<NovelImageObjectNS.NovelInstance> ListOriImageInst { get { return m_listOriImageInst; } }
        /// <summary>
        /// Both units are created with the activity, and each loads its own algorithm handle; the
        /// first serves detector 1 and the second detector 2.
        /// </summary>
        private DISLProcessUnit m_dislFirstDetProcessUnit = new DISLProcessUnit();
        public DISLProcessUnit Det1DISLProcessUnit { get { return m_dislFirstDetProcessUnit; } }
        private DISLProcessUnit m_dislSecondDetProcessUnit = new DISLProcessUnit();
        public DISLProcessUnit Det2DISLProcessUnit { get { return m_dislSecondDetProcessUnit; } }
        /// <summary>
        /// Command IDs shared with the panel; every ID except ReCalc is passed to the panel's
        /// UpdatePanel.
        /// </summary>
        internal class ActivityCommandDefine
        {
            public const string UpdateImage = "Update_Image";
            public const string UpdateDet1QCResult = "Update_Det1QCResult";
            public const string UpdateDet2QCResult = "Update_Det2QCResult";
            public const string ReCalc_Command = "ReCalc";
        }
        /// <summary>
        /// The order of these steps fixes the indices used in DataProcessingStep: 0 is LoadImage
        /// and 1 is Calc.
        /// </summary>
        public NovelQCDetIntrinsicSpatialNonLinearityActivity()
        {
            _activityProcessingStep.Add(new ActivityProcessingStep("LoadImage"));
            _activityProcessingStep.Add(new ActivityProcessingStep("Calc"));
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns></returns>
        public override int Init()
        {
            // The panel and the links to the units are set up only when the base initialisation
            // returns 0.
            int nRes = base.Init();
            if (nRes == 0)
            {
                _ActivityDisplayWidget = new NovelQCDISLPanel();
                _ActivityDisplayWidget.Activity = this;
                m_dislFirstDetProcessUnit.Activity = this;
                m_dislSecondDetProcessUnit.Activity = this;
            }
            return nRes;
        }
        public override void Uninit()
        {
            AlgorithWrapper.UnloadDll();
        }
        /// <summary>
        /// 自定义流程节点
        /// </summary>
        /// <returns>0-成功；其他-失败</returns>
        protected override int DataProcessingStep()
        {
            switch (_currentProcessingStepIndex)
            {
                case 0:
                    {
                        // Exactly four inputs are required; any other count skips loading and
                        // falls through to the base step.
                        if (Inputers.Count != 4) break;
                        // The list is filled only when its size differs from the input count, so
                        // repeating step 0 keeps the instances already loaded.
                        if (m_listOriImageInst.Count != Inputers.Count)
                        {
                            for (int i = 0; i < Inputers.Count; ++i)
                            {
                                NovelImageObjectNS.NovelInstance instImage = Inputers[i].DataSource.DataBody as NovelImageObjectNS.NovelInstance;
                                m_listOriImageInst.Add(instImage);
                            }
                        }
                        // Inputs 0 and 1 are detector 1's X and Y images; inputs 2 and 3 are
                        // detector 2's.
                        m_dislFirstDetProcessUnit.SetSpatialNonLinearityData(m_listOriImageInst[0], m_listOriImageInst[1], 1);
                        m_dislSecondDetProcessUnit.SetSpatialNonLinearityData(m_listOriImageInst[2], m_listOriImageInst[3], 2);
                        OnCustomPanelCommand(ActivityCommandDefine.UpdateImage, null);
                    }
                    break;
                case 1:
                    {
                        // Without a panel of the expected type, no calculation runs.
                        NovelQCDISLPanel newWidget = (_ActivityDisplayWidget as NovelQCDISLPanel);
                        if (newWidget == null) break;
                        if (newWidget.IsFirstDetSelected())
                        {
                            // The panel is refreshed after the calculation whatever its outcome,
                            // showing whatever the unit's result object holds.
                            m_dislFirstDetProcessUnit.Calculate();
                            OnCustomPanelCommand(ActivityCommandDefine.UpdateDet1QCResult, null);
                        }
                        if (newWidget.IsSecondDetSelected())
                        {
                            m_dislSecondDetProcessUnit.Calculate();
                            OnCustomPanelCommand(ActivityCommandDefine.UpdateDet2QCResult, null);
                        }
                    }
                    break;
            }
            // Both steps end in the base implementation, whose return value becomes this step's
            // status.
            return base.DataProcessingStep();
        }
        /// <summary>
        /// 自定义交互界面命令
        /// </summary>
        /// <param name="strCommandID"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override int OnCustomPanelCommand(string strCommandID, object value)
        {
            // ReCalc restarts from step 1, so the images loaded in step 0 are kept and only the
            // calculation reruns with the latest angles.
            if (strCommandID == ActivityCommandDefine.ReCalc_Command)
            {
                RestartStep(1);
            }
            // Any other command is a display update for the panel.
            if (strCommandID != ActivityCommandDefine.ReCalc_Command)
            {
                ActivityDisplayWidget.UpdatePanel(strCommandID);
            }
            // Every command, ReCalc included, still reaches the base handler, whose result is
            // returned.
            return base.OnCustomPanelCommand(strCommandID, value);
        }
    }
}
