/*
 * Export tests: each one builds column definitions, renders a list through EPPlusHelper, reopens
 * the bytes with EPPlus, and checks cell positions, merges, number formats and the frozen pane. By
 * default the sheet has a title in row 1, an export-time line in row 2, header rows from row 3,
 * and data below them. ExportV2 and a file written with false as the fourth argument start their
 * headers at row 1. The last cases read an exported file back into DataTables and export
 * ExpandoObject rows by member name.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using OfficeOpenXml;
using QuaviNia.XTime.Common.Helper;
using Xunit;

namespace QuaviNia.XTime.Common.Tests
{
    public class ExportTests
    {
        public class Policy
        {
            public string No { get; set; }
            public string Name { get; set; }
            public DateTime Start { get; set; }
            public int? Count { get; set; }
            public decimal Amount { get; set; }
        }

        /// <summary>
        /// The second policy has a null Count and a date with no time, which covers empty cells and
        /// date formatting.
        /// </summary>
        static readonly List<Policy> Policies = new List<Policy>
        {
            new Policy { No = "P001", Name = "张三", Start = new DateTime(2024, 1, 2, 3, 4, 0), Count = 2, Amount = 1234.5m },
            new Policy { No = "P002", Name = "李四", Start = new DateTime(2024, 2, 3), Amount = 10m },
        };

        /// <summary>
        /// ColSpan and RowSpan count extra cells, so 0 means a single cell. A null precision leaves
        /// the number unformatted.
        /// </summary>
        static ExportColumn Column(string field, string title, int colSpan = 0, int rowSpan = 0, int? precision = null)
        {
            return new ExportColumn { Field = field, Title = title, ColSpan = colSpan, RowSpan = rowSpan, Precision = precision };
        }

        /// <summary>
        /// The same columns act as both the data columns and a single flat header row. The header
        /// row gets its own copy of the list.
        /// </summary>
        static ExportColumnCollective Columns(params ExportColumn[] columns)
        {
            var collective = new ExportColumnCollective();
            collective.ExportColumnList.AddRange(columns);
            collective.HeaderExportColumnList.Add(new List<ExportColumn>(columns));
            return collective;
        }

        static ExcelWorksheet Sheet(byte[] bytes)
        {
            return new ExcelPackage(new MemoryStream(bytes)).Workbook.Worksheets[0];
        }

        [Fact]
        public void ExportWritesTitleMergedHeadersAndTypedCells()
        {
            var columns = new ExportColumnCollective();
            columns.ExportColumnList.AddRange(new[] { Column("No", "保单号"), Column("Name", "姓名"), Column("Start", "起保日期"), Column("Count", "件数"), Column("Amount", "金额", precision: 2) });
            // Four first-row cells span five columns. No, Count and Amount each reach down one
            // extra row, and 投保信息 has no field and covers two columns.
            columns.HeaderExportColumnList.Add(new List<ExportColumn> { Column("No", "保单号", rowSpan: 1), Column("", "投保信息", colSpan: 1), Column("Count", "件数", rowSpan: 1), Column("Amount", "金额", rowSpan: 1) });
            // The second header row lists only the grouped columns, and they land in B and C,
            // under the group, beside the cell that spans down from above.
            columns.HeaderExportColumnList.Add(new List<ExportColumn> { Column("Name", "姓名"), Column("Start", "起保日期") });

            var ws = Sheet(EPPlusHelper.Export(Policies, columns, "保单"));

            Assert.Equal("保单", ws.Cells[1, 1].Value);
            Assert.StartsWith("导出时间：", (string)ws.Cells[2, 1].Value);
            // The title is merged across all five data columns.
            Assert.Contains("A1:E1", ws.MergedCells);
            Assert.Contains("A3:A4", ws.MergedCells);
            Assert.Contains("B3:C3", ws.MergedCells);
            // C3 stays empty because the B3:C3 merge covers it.
            Assert.Equal(new object[] { "保单号", "投保信息", null, "件数", "金额" }, new[] { ws.Cells[3, 1].Value, ws.Cells[3, 2].Value, ws.Cells[3, 3].Value, ws.Cells[3, 4].Value, ws.Cells[3, 5].Value });
            Assert.Equal("姓名", ws.Cells[4, 2].Value);
            Assert.Equal("起保日期", ws.Cells[4, 3].Value);
            // The pane is frozen at A5, the first row below the two header rows. This is checked
            // in the raw sheet XML.
            Assert.Contains("topLeftCell=\"A5\"", ws.WorksheetXml.OuterXml);

            Assert.Equal("P001", ws.Cells[5, 1].Value);
            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 0), ws.Cells[5, 3].GetValue<DateTime>());
            // Dates are written as real DateTime values with this display format.
            Assert.Equal("yyyy-MM-dd hh:mm", ws.Cells[5, 3].Style.Numberformat.Format);
            // Numbers come back as double, including the int? Count.
            Assert.Equal(2.0, ws.Cells[5, 4].Value);
            Assert.Equal(1234.5, ws.Cells[5, 5].Value);
            // Precision 2 selects the #,##0.00 format.
            Assert.Equal("#,##0.00", ws.Cells[5, 5].Style.Numberformat.Format);
            Assert.Equal("李四", ws.Cells[6, 2].Value);
            // A null value leaves the cell empty.
            Assert.Equal("", ws.Cells[6, 4].Text);
        }

        [Fact]
        public void ExportV2PutsTheSecondTableBelowTheFirst()
        {
            var second = new List<Policy> { new Policy { No = "P009", Count = 9 } };
            // The first column set gives 保单号 a ColSpan of 1, yet 李四 lands in B3. Data cells follow
            // ExportColumnList one column each, whatever the header span.
            var ws = Sheet(EPPlusHelper.ExportV2(Policies, second, Columns(Column("No", "保单号", colSpan: 1), Column("Name", "姓名")), Columns(Column("No", "续保单号"), Column("Count", "件数")), "双表"));

            Assert.Equal("保单号", ws.Cells[1, 1].Value);
            Assert.Equal("李四", ws.Cells[3, 2].Value);
            // The second table's header follows directly after the first table's last data row, in
            // row 4.
            Assert.Equal("续保单号", ws.Cells[4, 1].Value);
            Assert.Equal("件数", ws.Cells[4, 2].Value);
            Assert.Equal("P009", ws.Cells[5, 1].Value);
            Assert.Equal(9.0, ws.Cells[5, 2].Value);
        }

        [Fact]
        public void WorksheetToTableReadsAnExportedFile()
        {
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, EPPlusHelper.Export(Policies, Columns(Column("No", "保单号"), Column("Name", "姓名")), "保单", false));

            // The file is read by sheet name, by index through V2, and with the default. Each must
            // take 保单号 as its first column name and return two data rows.
            foreach (var dt in new[] { EPPlusHelper.WorksheetToTable(path, "保单"), EPPlusHelper.WorksheetToTableV2(path, 0), EPPlusHelper.WorksheetToTable(path) })
            {
                Assert.Equal("保单号", dt.Columns[0].ColumnName);
                Assert.Equal(2, dt.Rows.Count);
                Assert.Equal("李四", dt.Rows[1]["姓名"]);
            }
            // An unknown sheet name throws exactly System.Exception, as Assert.Throws requires.
            Assert.Throws<Exception>(() => EPPlusHelper.WorksheetToTable(path, "无此表"));
            File.Delete(path);
        }

        [Fact]
        public void ExpandoRowsAreExportedByMemberName()
        {
            dynamic first = new ExpandoObject();
            first.No = "P001";
            first.Code = "007";
            dynamic second = new ExpandoObject();
            second.No = "P002";

            // The second row has no Code member.
            var ws = Sheet(EPPlusHelper.Export(new List<ExpandoObject> { first, second }, Columns(Column("No", "保单号"), Column("Code", "编码")), "保单"));

            Assert.Equal("编码", ws.Cells[3, 2].Value);
            Assert.Equal("P001", ws.Cells[4, 1].Value);
            // The numeric-looking string 007 is written as the number 7.
            Assert.Equal(7.0, ws.Cells[4, 2].Value);
            Assert.Equal("P002", ws.Cells[5, 1].Value);
            // A missing member leaves the cell null.
            Assert.Null(ws.Cells[5, 2].Value);
        }
    }
}
