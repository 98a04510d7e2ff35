// Sunisoft.IrisSkin.SkinEngine 的替身（stand-in）：原皮肤引擎只能在 Windows 上运行。
// 只有 TrainForm 设置的两个成员 SkinStream 和 Active；它不绘制任何东西。
using System.IO;

namespace Sunisoft.IrisSkin
{
    public class SkinEngine
    {
        /// <summary>
        /// 皮肤文件内容
        /// </summary>
        public Stream SkinStream { get; set; }

        /// <summary>
        /// 是否启用皮肤
        /// </summary>
        public bool Active { get; set; }
    }
}
