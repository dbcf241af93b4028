// Stand-in for the workstation's activity framework (NovelGeneralCreatorNS, NovelProtocolInterface,
// NovelGeneralActivity): only what the plug-in calls, free of WPF types.
using System.Collections.Generic;
using NovelProtocolInterface;

namespace NovelGeneralCreatorNS
{
    /// <summary>
    /// 插件DLL的创建者：列出能创建的活动类，并按类名创建
    /// </summary>
    public interface INovelGeneralCreator
    {
        string[] GFClassList { get; set; }
        object CreateObject(string strClassName);
    }
}

namespace NovelProtocolInterface
{
    public interface INovelActivity
    {
        string ActivityName { get; }
        int OnCustomPanelCommand(string strCommandID, object value);
    }
    /// <summary>
    /// 活动的显示面板
    /// </summary>
    public interface INovelActivityDisplayWidget
    {
        INovelActivity Activity { get; set; }
        void UpdatePanel(string strCommandID);
    }
}

namespace NovelGeneralActivity
{
    public class ActivityProcessingStep
    {
        public string StepName { get; }
        public ActivityProcessingStep(string strStepName)
        {
            StepName = strStepName;
        }
    }
    public class ActivityDataSource
    {
        public object DataBody { get; set; }
    }
    public class ActivityInputer
    {
        public ActivityDataSource DataSource { get; set; } = new ActivityDataSource();
    }
    /// <summary>
    /// 活动基类：工作站按步骤驱动活动
    /// </summary>
    public class NovelGeneralActivity : INovelActivity
    {
        public virtual string ActivityName { get { return ""; } }
        public List<ActivityInputer> Inputers { get; } = new List<ActivityInputer>();
        protected List<ActivityProcessingStep> _activityProcessingStep = new List<ActivityProcessingStep>();
        protected int _currentProcessingStepIndex = 0;
        protected INovelActivityDisplayWidget _ActivityDisplayWidget = null;
        public INovelActivityDisplayWidget ActivityDisplayWidget { get { return _ActivityDisplayWidget; } }
        public virtual int Init()
        {
            return 0;
        }
        public virtual void Uninit()
        {
        }
        protected virtual int DataProcessingStep()
        {
            return 0;
        }
        public virtual int OnCustomPanelCommand(string strCommandID, object value)
        {
            return 0;
        }
        /// <summary>
        /// 从第nStep步起重新运行其后的每一步；新活动从第0步运行
        /// </summary>
        /// <returns>0-成功；其他-失败步骤的结果</returns>
        public int RestartStep(int nStep)
        {
            for (_currentProcessingStepIndex = nStep; _currentProcessingStepIndex < _activityProcessingStep.Count; ++_currentProcessingStepIndex)
            {
                int nRes = DataProcessingStep();
                if (nRes != 0) return nRes;
            }
            return 0;
        }
    }
}
