using System;

namespace TrainInfo
{
    /// <summary>
    /// 广告发布信息，由服务器返回的广告列表 JSON 填充
    /// </summary>
    public class AdPublish
    {
        /// <summary>
        /// 广告编号
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 广告类型：1链接，2图片，3脚本
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 链接广告的标题
        /// </summary>
        public String Title { get; set; }

        /// <summary>
        /// 广告链接地址
        /// </summary>
        public String Url { get; set; }

        /// <summary>
        /// 图片文件的扩展名
        /// </summary>
        public String Image_type { get; set; }

        /// <summary>
        /// 脚本广告的内容
        /// </summary>
        public String Script { get; set; }

        /// <summary>
        /// 图片下载后保存的本地文件
        /// </summary>
        public String ImageFile { get; set; }
    }
}
