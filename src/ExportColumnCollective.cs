using System.Collections.Generic;

namespace QuaviNia.XTime.Common.Helper
{
    /// <summary>
    /// 导出列集合
    /// </summary>
    public class ExportColumnCollective
    {
        /// <summary>
        /// 数据列，按导出顺序
        /// </summary>
        public List<ExportColumn> ExportColumnList { get; set; } = new List<ExportColumn>();
        /// <summary>
        /// 表头行，每行一组列
        /// </summary>
        public List<List<ExportColumn>> HeaderExportColumnList { get; set; } = new List<List<ExportColumn>>();
    }

    /// <summary>
    /// 导出列
    /// </summary>
    public class ExportColumn
    {
        /// <summary>
        /// 属性名或字段名
        /// </summary>
        public string Field { get; set; }
        /// <summary>
        /// 列标题
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 额外合并的列数，0 为一列
        /// </summary>
        public int ColSpan { get; set; }
        /// <summary>
        /// 额外合并的行数，0 为一行
        /// </summary>
        public int RowSpan { get; set; }
        /// <summary>
        /// 小数位数，不为空时使用 #,##0.00 格式
        /// </summary>
        public int? Precision { get; set; }
    }
}
