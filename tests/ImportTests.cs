/*
 * Import tests: in-memory workbooks (xlsx through XSSF, xls through HSSF) and CSV bytes, sometimes
 * wrapped as IFormFile uploads, are passed to EPPlusHelper.ImportImp. The tests check the returned
 * DataTable and the ImportModel error codes and messages. p_dickeys names the header titles the
 * import must find. The last test covers StreamToFile.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Http;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using QuaviNia.XTime.Common.Helper;
using Xunit;

namespace QuaviNia.XTime.Common.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// Required header titles; only the keys are used here.
        /// </summary>
        static readonly Dictionary<string, string> Keys = new Dictionary<string, string> { { "保单号", "" }, { "姓名", "" } };

        /// <summary>
        /// Each row array becomes one sheet row, and a null entry creates no cell, leaving a gap.
        /// The written bytes are wrapped in a fresh stream, so the reader starts at position 0.
        /// </summary>
        static MemoryStream Workbook(IWorkbook workbook, params string[][] rows)
        {
            ISheet sheet = workbook.CreateSheet("名单");
            for (int i = 0; i < rows.Length; i++)
            {
                IRow row = sheet.CreateRow(i);
                for (int j = 0; j < rows[i].Length; j++)
                    if (rows[i][j] != null)
                        row.CreateCell(j).SetCellValue(rows[i][j]);
            }
            var ms = new MemoryStream();
            workbook.Write(ms);
            return new MemoryStream(ms.ToArray());
        }

        static IFormFile Upload(Stream stream, string fileName)
        {
            // The file name's extension is what ImportImp uses to pick the format for an upload.
            return new FormFile(stream, 0, stream.Length, "file", fileName);
        }

        static string[][] Rows(DataTable dt)
        {
            // ToString turns DBNull into an empty string, so empty cells compare as "".
            return dt.Rows.Cast<DataRow>().Select(r => r.ItemArray.Select(v => v.ToString()).ToArray()).ToArray();
        }

        [Fact]
        public void XlsxUploadFindsTheHeaderBelowATitle()
        {
            var stream = Workbook(new XSSFWorkbook(),
                new[] { "导入名单" },
                new[] { "保单号", "姓 名", "备注" },
                new[] { "P001", "张三", "" },
                new[] { "", "", "" },
                new[] { "P002", "李四", "续保" });
            // The header is found below the title row, the space in 姓 名 is removed, and the
            // all-blank row is skipped.
            var dt = EPPlusHelper.ImportImp(Upload(stream, "list.xlsx"), out ImportModel model, "", p_dickeys: Keys);

            Assert.Equal(0, model.Type);
            Assert.Equal(new[] { "保单号", "姓名", "备注" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { new[] { "P001", "张三", "" }, new[] { "P002", "李四", "续保" } }, Rows(dt));
        }

        [Fact]
        public void XlsStreamIsRead()
        {
            // The header row has no cell between its two columns.
            var stream = Workbook(new HSSFWorkbook(), new[] { "保单号", null, "姓名" }, new[] { "P001", null, "张三" });
            var dt = EPPlusHelper.ImportImp(stream, ".xls", out ImportModel model, "名单", p_dickeys: Keys);

            // The gap column produces no DataTable column, so each row has only the two values.
            Assert.Equal(new[] { new[] { "P001", "张三" } }, Rows(dt));
        }

        [Fact]
        public void ImportErrorsAreReported()
        {
            // A .txt upload is rejected before any parsing and returns null with Msg set.
            var wrongType = EPPlusHelper.ImportImp(Upload(new MemoryStream(new byte[1]), "list.txt"), out ImportModel model, "");
            Assert.Null(wrongType);
            Assert.Equal("文件格式错误，只能为 .xlsx .xls .csv文件！", model.Msg);

            var keys = new Dictionary<string, string> { { "保单号", "" }, { "电话", "" } };
            var missingKey = EPPlusHelper.ImportImp(Workbook(new XSSFWorkbook(), new[] { "保单号", "姓名" }, new[] { "P001", "张三" }), ".xlsx", out model, "", p_dickeys: keys);
            Assert.Null(missingKey);
            Assert.Equal(2, model.Type);
            // The alert names every required key, both 保单号 and 电话, not only the absent one.
            Assert.Equal("导入的Excel中不存在[保单号],[电话]列", model.AlertMsg);

            var notWorkbook = EPPlusHelper.ImportImp(new MemoryStream(Encoding.UTF8.GetBytes("not a workbook")), ".xlsx", out model, "");
            Assert.Null(notWorkbook);
            // Bytes that are not a workbook give type 4 instead of an exception.
            Assert.Equal(4, model.Type);
            Assert.Equal("导入的Excel数据有误,请尝试将数据复制到新的Excel中重新导入", model.AlertMsg);

            // With isMoBan false, a sheet with a header and no data rows is reported as type 1.
            var headerOnly = EPPlusHelper.ImportImp(Workbook(new XSSFWorkbook(), new[] { "保单号", "姓名" }), ".xlsx", out model, "", p_dickeys: Keys, isMoBan: false);
            Assert.Null(headerOnly);
            Assert.Equal(1, model.Type);
            Assert.Equal("导入的Excel中sheet数据为空", model.AlertMsg);
        }

        [Fact]
        public void CsvUploadTakesTheExcelPath()
        {
            // The CSV has a UTF-8 BOM, a title line, and a blank line between records, and it is
            // parsed like the xlsx case.
            var csv = "\uFEFF导入名单\r\n保单号,姓名\r\nP001,张三\r\n\r\nP002,李四\r\n";
            var dt = EPPlusHelper.ImportImp(Upload(new MemoryStream(Encoding.UTF8.GetBytes(csv)), "list.csv"), out ImportModel model, "名单", p_dickeys: Keys);
            Assert.Equal(new[] { new[] { "P001", "张三" }, new[] { "P002", "李四" } }, Rows(dt));

            var keys = new Dictionary<string, string> { { "电话", "" } };
            var missingKey = EPPlusHelper.ImportImp(Upload(new MemoryStream(Encoding.UTF8.GetBytes(csv)), "list.csv"), out model, "", p_dickeys: keys);
            Assert.Null(missingKey);
            // A missing column in a CSV gives the same type 2 as in a workbook.
            Assert.Equal(2, model.Type);
        }

        [Fact]
        public void StreamToFileSavesTheUploadAndRewinds()
        {
            var stream = new MemoryStream(new byte[] { 1, 2, 3 });
            var path = EPPlusHelper.StreamToFile(stream, "upload.bin");

            // The file goes to wwwroot/api/upload under the current directory, and the full path
            // is returned.
            Assert.Equal(Path.Combine(System.Environment.CurrentDirectory, "wwwroot/api/upload/upload.bin"), path);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path));
            // The stream is rewound after saving, so the caller can read the upload again.
            Assert.Equal(0, stream.Position);
        }
    }
}
