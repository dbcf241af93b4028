/*
 * Plugin entry point: CreateGFCreator returns a new NovelGFCreator, the factory that builds this
 * plugin's activity objects by class name.
 */
using NovelGeneralCreatorNS;
using NovelQCDetIntrinsicSpatialNonLinearityActivityNS;

namespace NovelGeneralFactoryNS
{
    /// <summary>
    /// 活动插件DLL
    /// 提供一个函数，能够返回一个包含活动插件类的数组
    /// </summary>
    public class DllMain
    {
        /// <summary>
        /// 创建对象
        /// </summary>
        /// <returns>对象</returns>
        public INovelGeneralCreator CreateGFCreator()
        {
            return new NovelGFCreator();
        }
    }
}
