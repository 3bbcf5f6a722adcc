namespace QuaviNia.XTime.Common.Helper
{
    /// <summary>
    /// 导入结果
    /// </summary>
    public class ImportModel
    {
        /// <summary>
        /// 导入过程的提示信息
        /// </summary>
        public string Msg { get; set; }
        /// <summary>
        /// 错误类型：0 正常，1 sheet为空，2 缺少列，3 加密文件，4 数据有误，5 格式有误，6 导入失败
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// 给用户的提示信息
        /// </summary>
        public string AlertMsg { get; set; }
    }
}
