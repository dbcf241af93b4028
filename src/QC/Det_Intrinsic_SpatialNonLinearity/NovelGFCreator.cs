/*
 * Builds this plugin's activity objects by class name. CreateObject returns a new
 * NovelQCDetIntrinsicSpatialNonLinearityActivity for the one supported name and null for any other
 * name, and GFClassList reports that single name.
 */
using NovelGeneralCreatorNS;
using NovelGeneralActivity;

namespace NovelQCDetIntrinsicSpatialNonLinearityActivityNS
{
    /// <summary>
    /// 活动插件创建类
    /// </summary>
    class NovelGFCreator : INovelGeneralCreator
    {
        /// <summary>
        /// The setter ignores assignments, so the list always reports the built-in names.
        /// </summary>
        public string[] GFClassList { get { return SupportClassNames; } set { } }
        /// <summary>
        /// 创建对象
        /// </summary>
        /// <param name="strClassName">类名</param>
        /// <returns>对象</returns>
        public object CreateObject(string strClassName)
        {
            object obj = null;
            switch (strClassName)
            {
                case "NovelQCDetIntrinsicSpatialNonLinearityActivity":
                    {
                        obj = new NovelQCDetIntrinsicSpatialNonLinearityActivity();
                    }
                    break;
            }
            return obj;
        }
        private string[] SupportClassNames = new string[]
        {
            "NovelQCDetIntrinsicSpatialNonLinearityActivity",
        };
    }
}
