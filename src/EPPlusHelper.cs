/*
 * Reads spreadsheet data into DataTable objects and writes object lists out as xlsx bytes. The
 * EPPlus readers use the first row of the used range as column names. The upload path runs from
 * ImportImp(IFormFile) to ImportImp(Stream). A CSV is first rebuilt as a workbook by CsvToExcel.
 * ImportExcel then finds a header row, checks it against the required keys and copies the data
 * rows through TryGetCellValue, reporting failures as a numeric model.Type that ImportImp turns
 * into an AlertMsg. Export, ExportV2 and the ExpandoObject Export build sheets with merged header
 * rows placed by FindSpaceCol, and StreamToFile saves a stream under the working directory.
 */
using Microsoft.AspNetCore.Http;
using NPOI.SS.UserModel;
using OfficeOpenXml;
using Newtonsoft.Json;
using NPOI.XSSF.UserModel;
using OfficeOpenXml.Style;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using QuaviNia.XTime.Helper;

namespace QuaviNia.XTime.Common.Helper
{
    public class EPPlusHelper
    {
        /// <summary>
        /// Maps null to an empty string and anything else to its ToString(), so column names and
        /// cell values written by WorksheetToTable are never null.
        /// </summary>
        static string GetString(object obj)
        {
            if (obj == null)
                return "";

            return obj.ToString();
        }

        /// <summary>
        /// 将excel表格的表格保存到table中
        /// </summary>
        /// <param name="fullFielPath">excel的绝对路径</param>
        /// <param name="sheetName">表格的name，为空时默认第一个表格  </param>
        /// <returns>将excel的table返回</returns>
        public static DataTable WorksheetToTable(string fullFielPath, string sheetName = null)
        {
            //获取excel的路径
            FileInfo excelInfo = new FileInfo(fullFielPath);
            //获取excel中的workbook工作簿
            using ExcelPackage package = new ExcelPackage(excelInfo);
            // A null or empty sheetName takes the sheet at index 0; otherwise the sheet is looked
            // up by name, and a name that matches no sheet is caught by the null check below.
            ExcelWorksheet worksheet = null;
            if (string.IsNullOrEmpty(sheetName))
            {
                worksheet = package.Workbook.Worksheets[0];
            }
            else
            {
                worksheet = package.Workbook.Worksheets[sheetName];
            }
            if (worksheet == null)
                throw new Exception("指定的sheetName不存在");
            // The worksheet overload reads every cell before this method returns, so the table is
            // complete before the using declaration disposes the package.
            return WorksheetToTable(worksheet);
        }
        /// <summary>
        /// 将excel表格的表格保存到table中
        /// </summary>
        /// <param name="fullFielPath">excel的绝对路径</param>
        /// <param name="sheetIndex">表格下标</param>
        /// <returns>将excel的table返回</returns>
        public static DataTable WorksheetToTableV2(string fullFielPath, int sheetIndex)
        {
            //获取excel的路径
            FileInfo excelInfo = new FileInfo(fullFielPath);
            //获取excel中的workbook工作簿
            using ExcelPackage package = new ExcelPackage(excelInfo);
            ExcelWorksheet worksheet = null;
            // The sheet is chosen by position alone, with the same null check and error text as
            // the name-based overload.
            worksheet = package.Workbook.Worksheets[sheetIndex];
            if (worksheet == null)
                throw new Exception("指定的sheetName不存在");
            return WorksheetToTable(worksheet);
        }

        /// <summary>
        /// 获取excel中的工作表保存到table中
        /// </summary>
        /// <param name="worksheet">工作表对象</param>
        /// <returns>返回table</returns>
        public static DataTable WorksheetToTable(ExcelWorksheet worksheet)
        {
            //获取表格的列数和行数
            int rowCount = worksheet.Dimension.End.Row;
            // Only the end of the used range is read, and both loops start at 1, so leading blank
            // rows and columns are included. Example: data in B2:D5 gives rowCount 5 and colCount
            // 4, so the empty row 1 becomes the header row and column A becomes a column of the
            // table.
            int colCount = worksheet.Dimension.End.Column;

            DataTable dt = new DataTable(worksheet.Name);
            DataRow dr = null;
            // Row 1 only creates columns. Each later row first adds an empty DataRow to the table
            // and then fills it cell by cell, so the table has rowCount - 1 rows.
            for (int i = 1; i <= rowCount; i++)
            {
                if (i > 1) dr = dt.Rows.Add();
                // Cells are stored by position (j - 1) as strings. Two identical header texts make
                // Columns.Add throw, because DataTable column names must be unique.
                for (int j = 1; j <= colCount; j++)
                {
                    //读取首行，即设置为table的列名
                    if (i == 1)
                        dt.Columns.Add(GetString(worksheet.Cells[i, j].Value));
                    else
                        dr[j - 1] = GetString(worksheet.Cells[i, j].Value);
                }
            }
            return dt;
        }


        #region Excel 

        /// <summary>
        /// IFormFile更换成DataTable
        /// </summary>
        /// <param name="file">IFormFile类型的file文件</param>
        /// <returns></returns>
        public static DataTable ImportImp(IFormFile file, out ImportModel model, string p_sheetname, int p_maxrowcount = 3000, int p_maxcellcount = 70, Dictionary<string, string> p_dickeys = null, bool isAllowLike = false, bool isMoBan = true)
        {
            // The out model is always assigned. A null file returns a null table with only Msg
            // set.
            model = new ImportModel();
            DataTable dt = null;
            if (file == null)
            {
                model.Msg = "文件为空！";
                return dt;
            }
            else
            {
                string type = "";
                // The extension is found with IndexOf > 0, so it may appear anywhere in the name
                // but not at position 0, and only all-lower or all-upper case is recognised.
                // ".xlsx" is tested before ".xls" because "a.xlsx" also contains ".xls".
                if (file.FileName.IndexOf(".csv") > 0 || file.FileName.IndexOf(".CSV") > 0)
                    type = ".csv";
                else if (file.FileName.IndexOf(".xlsx") > 0 || file.FileName.IndexOf(".XLSX") > 0)
                    type = ".xlsx";
                else if (file.FileName.IndexOf(".xls") > 0 || file.FileName.IndexOf(".XLS") > 0)
                    type = ".xls";
                //文件格式不正确，只允许 .xlsx .xls .csv
                if (string.IsNullOrEmpty(type))
                {
                    model.Msg = "文件格式错误，只能为 .xlsx .xls .csv文件！";
                    return dt;
                }
                else
                {
                    // The upload stream is disposed when this method returns. The Stream overload
                    // has finished reading it by then.
                    using var stream = file.OpenReadStream();
                    // The Stream overload assigns a new model through its out parameter, replacing
                    // the one created above.
                    dt = ImportImp(stream, type, out model, p_sheetname, p_maxrowcount, p_maxcellcount, p_dickeys, isAllowLike,isMoBan);
                    return dt;
                }
            }
        }
        /// <summary>
        /// FileStream流转换为DataTable
        /// </summary>
        /// <param name="stream">FileStream流</param>
        /// <param name="filetype">文件类型</param>
        /// <returns></returns>
        public static DataTable ImportImp(Stream stream, string filetype, out ImportModel model, string p_sheetname, int p_maxrowcount = 3000, int p_maxcellcount = 70, Dictionary<string, string> p_dickeys = null, bool isAllowLike = false, bool isMoBan = true)
        {
            // Msg and Type start empty and 0, so any non-zero Type seen below was set during this
            // call. 0 means the table is kept.
            model = new ImportModel();
            DataTable dt = null;
            model.Msg = "";
            model.Type = 0;
            switch (filetype)
            {
                case ".xls":
                case ".xlsx":
                    // Both .xls and .xlsx go to the same reader; NPOI's WorkbookFactory chooses
                    // the format from the stream content, so the extension only selects this
                    // branch.
                    dt = ImportExcel            //office excel
                                    (stream,
                                     model,
                                     p_sheetname: p_sheetname,
                                     p_maxrowcount: p_maxrowcount,
                                     p_maxcellcount: p_maxcellcount,
                                     p_dickeys: p_dickeys,
                                     isAllowLike: isAllowLike);
                    break;
                // A CSV becomes a one-sheet workbook and then takes the Excel path.
                case ".csv":
                    stream = CsvToExcel(stream);
                    // The sheet made by CsvToExcel carries NPOI's default name, so the name is
                    // cleared and ImportExcel takes the sheet at index 0 instead.
                    p_sheetname = "";
                    goto case ".xlsx";
                // Any other type string is reported as code 5 without opening the stream.
                default:
                    model.Msg += "    文件格式有误";
                    model.Type = 5;
                    break;
            }
            // Turns the code into a user message and drops the table: 1 empty or missing sheet, 2
            // required columns not found, 3 encrypted file, 4 unreadable workbook, 5 unsupported
            // type, 6 failure while copying rows. Code 0 keeps the table as built.
            switch (model.Type)
            {
                case 1:
                    model.AlertMsg = "导入的Excel中sheet数据为空";
                    dt = null;
                    break;
                case 2:
                    // Lists every required key, not only the missing ones, as bracketed names
                    // joined by commas, skipping blank keys. Example: keys "保单号" and "姓名" give
                    // "[保单号],[姓名]".
                    string strdick = "";
                    if (p_dickeys != null)
                    {
                        foreach (KeyValuePair<string, string> item in p_dickeys)
                        {
                            if (item.Key.Trim() == "")
                                continue;
                            if (strdick.Length > 0) strdick += ",";
                            strdick += string.Format("[{0}]", item.Key.Trim());
                        }
                    }
                    model.AlertMsg = string.Format("导入的Excel中不存在{0}列", strdick);
                    dt = null;
                    break;
                case 3:
                    model.AlertMsg = "导入的Excel为加密文件,请更改文件权限设置或复制到新的Excel中重新导入";
                    dt = null;
                    break;
                case 4:
                    model.AlertMsg = "导入的Excel数据有误,请尝试将数据复制到新的Excel中重新导入";
                    dt = null;
                    break;
                case 5:
                    model.AlertMsg = "导入的文件格式有误,暂只支持.xls,.xlxs,.csv格式文件导入";
                    dt = null;
                    break;
                case 6:
                    model.AlertMsg = "导入数据失败,请尝试将数据复制到新的Excel中重新导入";
                    dt = null;
                    break;
                default:
                    break;
            }
            // With isMoBan false, a table that came back with no data rows is turned into code 1
            // and null. With the default true, an empty table is returned as is.
            if (!isMoBan)
            {
                if (dt != null && dt.Rows.Count <= 0)
                {
                    dt = null;
                    model.Type = 1;
                    model.AlertMsg = "导入的Excel中sheet数据为空";
                }

            }             
            return dt;
        }
        /// <summary>
        /// csv流转换为只有一个sheet的Excel流，每行按逗号拆分，每个单元格为字符串
        /// </summary>
        /// <param name="stream">csv文件流，UTF-8编码</param>
        /// <returns></returns>
        static Stream CsvToExcel(Stream stream)
        {
            // Builds an xlsx-format workbook. Splitting is a plain comma split, so a quoted field
            // containing commas becomes several cells, and every cell is stored as text.
            IWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet();
            // Lines are split on '\n' and then stripped of a trailing '\r', so both CRLF and LF
            // files work. A final newline yields one last empty line, which becomes a row with a
            // single empty cell; ImportExcel later skips it as blank.
            string[] lines = new StreamReader(stream, Encoding.UTF8).ReadToEnd().Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                IRow row = sheet.CreateRow(i);
                // Example: "a,b\r\n1,2" gives row 0 with cells "a" and "b" and row 1 with "1" and
                // "2".
                string[] cells = lines[i].TrimEnd('\r').Split(',');
                for (int j = 0; j < cells.Length; j++)
                    row.CreateCell(j).SetCellValue(cells[j]);
            }
            MemoryStream ms = new MemoryStream();
            workbook.Write(ms);
            // The bytes are copied into a new MemoryStream. MemoryStream.ToArray works even after
            // the stream is closed, and the new stream starts at position 0, ready for
            // WorkbookFactory.Create.
            return new MemoryStream(ms.ToArray());
        }
        /// <summary>
        /// 解析Excel中的数据
        /// </summary>
        /// <param name="stream">文件流</param>
        /// <returns></returns>
        static DataTable ImportExcel(Stream stream, ImportModel model, string p_sheetname = "", int p_maxrowcount = 3000, int p_maxcellcount = 70, Dictionary<string, string> p_dickeys = null, bool isAllowLike = false)
        {
            DataTable dt = null;
            ISheet sheet = null;
            IWorkbook workbook = null;
            try
            {
                // An unreadable stream leaves workbook null and returns null with Type 3 for an
                // encrypted file and Type 4 for anything else that is not a workbook.
                workbook = WorkbookFactory.Create(stream);   //生成workbook
            }
            catch (NPOI.EncryptedDocumentException)
            {
                model.Type = 3;
            }
            catch (Exception)
            {
                model.Type = 4;
            }
            if (workbook == null)
                return null;
            // An empty name takes the first sheet. A name that matches no sheet leaves sheet null,
            // which the check below reports as code 1.
            if (p_sheetname != "")
            {
                sheet = workbook.GetSheet(p_sheetname);
            }
            else
            {
                sheet = workbook.GetSheetAt(0);
            }
            // PhysicalNumberOfRows counts the rows actually stored in the file, not the index of
            // the last row, so a sheet with only blank rows removed still passes if any row
            // exists.
            if (sheet == null || !(sheet.PhysicalNumberOfRows > 0))
            {
                model.Msg += "    Excel中Sheet为空";
                model.Type = 1;
                return null;
            }

            #region 根据excel创建datatable
            try
            {
                // headerrow holds the index of the header row and stays -1 until a cell matches.
                // dic maps each header text to its column index and later decides both the table's
                // columns and the cells read from each data row.
                int headerrow = -1;
                bool isHeaderFound = false;
                bool b2 = false;
                int colindex_zh = 0;
                Dictionary<string, int> dic = new Dictionary<string, int>();
                ///先找到标题所在行
                int i = 0;
                int j;
                // Row indexes are scanned from 0 while below the physical row count, so in a
                // sparse sheet rows beyond that count are not searched for the header.
                for (; i < sheet.PhysicalNumberOfRows; i++)
                {
                    // The row cap passed in is lowered to the sheet's physical row count when that
                    // is smaller. The sheet guard above ensures this line runs at least once.
                    p_maxrowcount = Math.Min(p_maxrowcount, sheet.PhysicalNumberOfRows);  //最大容量，即多少行数据
                    // Rows missing from the file come back null and are skipped.
                    if (sheet.GetRow(i) == null)
                    {
                        continue;
                    }
                    // NPOI's LastCellNum is one past the last cell index, so k < j visits every
                    // cell position in the row.
                    j = sheet.GetRow(i).LastCellNum;   //列数

                    for (int k = 0; k < j; k++)
                    {
                        string str = string.Empty;
                        try
                        {
                            // The text is trimmed and all ASCII and full-width spaces are removed,
                            // so a cell reading "保 单 号" still matches. A cell whose ToString fails
                            // is treated as empty.
                            if (sheet.GetRow(i).GetCell(k) != null)
                                str = sheet.GetRow(i).GetCell(k).ToString().Trim().Replace(" ", "").Replace("　", "");
                        }
                        catch (Exception)
                        {
                            //由于excel可能存在单元格类型与列类型匹配。所以取值报错，则以行为单位取值
                        }
                        // Only a cell whose normalized text is exactly "保单号" marks the header row.
                        // The first such cell stops both the cell loop and the row loop.
                        switch (str)
                        {
                            case "保单号":
                                { headerrow = i; }
                                break;
                            default:
                                break;
                        }
                        if (headerrow > -1)
                            break;
                    }
                    if (headerrow > -1)
                    { break; }
                }
                // Checks at most five candidate header rows, starting at headerrow. When no cell
                // matched above, headerrow is still -1 and the checks start from that index. Each
                // failed candidate moves headerrow down by one and clears dic and Msg.
                int hrs = 0;
                for (; hrs < 5; hrs++)
                {
                    // A missing candidate row is skipped. The search stops with code 2 when the
                    // next candidate would be the last row index.
                    if (sheet.GetRow(headerrow) == null)
                    {
                        dic = new Dictionary<string, int>();
                        headerrow = headerrow + 1;
                        model.Msg = "";
                        if (headerrow == sheet.LastRowNum)
                        {
                            model.Msg += "    遍历Excel未发现关键词";
                            model.Type = 2;
                            break;
                        }
                        continue;
                    }
                    //标题定位成功后判断标题与传入的字典是否匹配一致
                    Dictionary<string, string> dickeyscopy = new Dictionary<string, string>();
                    // The required keys are copied so that removing them as they are found leaves
                    // the caller's dictionary unchanged. A null dictionary stays null and means no
                    // keys are required.
                    if (p_dickeys == null)
                        dickeyscopy = null;
                    else
                    { //防止 collection改变
                        foreach (var item in p_dickeys)
                        {
                            if (!dickeyscopy.ContainsKey(item.Key))
                                dickeyscopy.Add(item.Key, item.Value);
                        }
                    }
                    // Each non-blank header text is recorded with its column index. Blank cells
                    // and empty text add nothing, and a repeated text keeps its first column and
                    // is noted in Msg.
                    for (int k = 0; k < sheet.GetRow(headerrow).LastCellNum; k++)
                    {
                        if (sheet.GetRow(headerrow).GetCell(k) == null)
                        {
                        }
                        else
                        {
                            string str = sheet.GetRow(headerrow).GetCell(k).ToString().Trim().Replace(" ", "").Replace("　", "");
                            if (str == "")
                            {
                                continue;
                            }
                            if (!dic.ContainsKey(str))
                            {
                                dic.Add(str, k);
                            }
                            else
                            {
                                model.Msg += "    列名相同:" + str;
                            }
                            // With required keys still pending, each header text removes its own
                            // key. With isAllowLike, any header containing "姓名", such as "客户姓名",
                            // also satisfies the key "姓名". When no keys are pending, any non-blank
                            // header marks the row as found.
                            if (dickeyscopy != null && dickeyscopy.Count > 0)
                            {
                                if (dickeyscopy.ContainsKey(str))
                                    dickeyscopy.Remove(str);
                                if (isAllowLike)
                                {
                                    if (str.Contains("姓名") && dickeyscopy.ContainsKey("姓名"))
                                        dickeyscopy.Remove("姓名");
                                }
                                if (str == "账号")
                                {
                                    if (sheet.GetRow(headerrow).GetCell(k).IsMergedCell)
                                    {
                                        b2 = true;
                                        colindex_zh = k;
                                    }
                                }
                            }
                            else
                            {
                                isHeaderFound = true;
                            }
                        }
                    }
                    // The row is accepted once every required key has been removed. With a null
                    // key dictionary, the row is accepted only if it had at least one non-blank
                    // header cell.
                    if (dickeyscopy != null && dickeyscopy.Count <= 0)
                        isHeaderFound = true;

                    //抛出异常判断
                    if (!isHeaderFound)
                    {
                        // A rejected candidate that is already the last row ends the search with
                        // code 2; otherwise the next row is tried.
                        if (headerrow == sheet.LastRowNum)
                        {
                            model.Msg += "    遍历Excel未发现关键词";
                            model.Type = 2;
                            break;
                        }
                        dic = new Dictionary<string, int>();
                        headerrow = headerrow + 1;
                        model.Msg = "";
                        continue;
                    }
                    else
                    {
                        if (dickeyscopy != null && dickeyscopy.Count > 0)
                        {
                            dic = new Dictionary<string, int>();
                            headerrow = headerrow + 1;
                            model.Msg = "";
                            continue;
                        }
                        // A matching header row ends the search; headerrow and dic now describe
                        // the accepted header.
                        break;//正常运行 结束循环
                    }
                }
                // isHeaderFound is still false when five rows were tried or the end of the sheet
                // was reached without a match. The caller then gets null and Type 2.
                if (!isHeaderFound)
                {
                    model.Msg += "    遍历前5行未发现关键词";
                    model.Type = 2;
                    return dt;//如果没有找到指定的ncolnum列，则忽略该sheet
                }
                //赋值
                dt = new DataTable();
                // Columns are added in dic's enumeration order, all typed as string.
                // p_maxcellcount caps their number; for example, with a cap of 70, header entries
                // after the 70th get no column and are counted as empty in every row.
                foreach (var item in dic)
                {
                    dt.Columns.Add(item.Key, typeof(string));
                    // The cap is checked after adding, so exactly p_maxcellcount columns are
                    // created when there are at least that many headers.
                    if (dt.Columns.Count >= p_maxcellcount) break;
                }

                int countnull = 0;
                // Data rows run from the row after the header to the last row index, inclusive.
                // Rows missing from the file are skipped and do not count toward the row cap.
                for (int row = headerrow + 1; row <= sheet.LastRowNum; row++)
                {
                    countnull = 0;
                    IRow xrow = sheet.GetRow(row);
                    if (xrow == null)
                    {
                        continue;
                    }
                    // The cap counts rows already added. It was lowered to the physical row count,
                    // which includes the header, so a sheet of 1 header and 100 data rows has a
                    // cap of at most 101 and all 100 rows are kept.
                    if (dt.Rows.Count >= p_maxrowcount)
                    { break; }
                    DataRow dr = dt.NewRow();
                    foreach (var item in dic)
                    {
                        ICell cell = xrow.GetCell(item.Value);
                        if (cell == null)
                        { countnull++; continue; }
                        if (!dt.Columns.Contains(item.Key))
                        { countnull++; continue; }
                        object valueobj;
                        // A cell that fails to convert is stored as an empty string rather than
                        // aborting the row.
                        if (TryGetCellValue(cell, out valueobj))
                            dr[item.Key] = valueobj;
                        else
                            dr[item.Key] = "";
                        // A value whose string form trims to empty counts as empty, while a
                        // numeric 0 or false does not.
                        if (dr[item.Key].ToString().Trim() == "")
                            countnull++;

                    }
                    // A row is dropped only when every mapped column is missing, capped out or
                    // blank. Example: with three header columns and three blank cells, countnull
                    // reaches 3 and the row is skipped.
                    if (countnull >= dic.Count)
                    {
                        continue;  //如果每个列匹配出来都为空，则代表这一行为空数据，直接跳过
                    }
                    dt.Rows.Add(dr);
                }
                //关闭Excel的WorkSheet  
                if (workbook != null)
                    workbook.Close();
            }
            catch (Exception)
            {
                // Any failure while building columns or copying rows gives code 6; ImportImp then
                // discards the partly filled table.
                model.Type = 6;
            }
            #endregion

            return dt;
        }


        /// <summary>
        /// Converts one NPOI cell to an object: blank, error and unknown cells become "",
        /// date-formatted numbers become text, other numbers stay as double, booleans stay bool,
        /// and text loses a trailing ".00". It returns false only when reading the cell throws, and
        /// it then also yields "".
        /// </summary>
        private static bool TryGetCellValue(ICell cell, out object cellValue)
        {
            try
            {
                cellValue = null;
                // Formula cells are handled by their cached result type, so the stored result is
                // returned and the formula is never recalculated.
                CellType excelType = cell.CellType;  //判断数据格式
                switch (excelType)
                {
                    case CellType.Unknown:
                    case CellType.Blank:
                    case CellType.Error:
                        cellValue = "";
                        break;
                    case CellType.Numeric:  //数字 && 日期
                        bool t;
                        // IsValidExcelDate is checked first, so only values in Excel's date range
                        // are tested for date formatting.
                        if (DateUtil.IsValidExcelDate(cell.NumericCellValue))
                        {
                            t = DateUtil.IsCellDateFormatted(cell);
                        }
                        else
                        {
                            t = false;
                        }
                        if (t)
                        {
                            try
                            {
                                //如果是Excel的日期，则按长日期时间格式进行转换，然后再按短日期输出字符串                                                        
                                double d = cell.NumericCellValue;
                                DateTime date = DateTime.FromOADate(d);
                                // Output uses a 24-hour clock. A value exactly at midnight has its
                                // "00:00" removed, leaving the date followed by a trailing space.
                                // If FromOADate throws, cellValue stays null and becomes "" below.
                                cellValue = date.ToString("yyyy-MM-dd HH:mm").Replace("00:00", "");
                            }
                            catch { }
                        }
                        else
                        {
                            //如果本身就是数字类型
                            cellValue = cell.NumericCellValue;
                        }
                        break;
                    case CellType.String: // 字符串 
                        // Text cells are returned as written apart from the trailing ".00" rule.
                        string stringValue = cell.StringCellValue;
                        // A trailing ".00" is removed, so "12.00" becomes "12".
                        cellValue = stringValue.EndsWith(".00") ? stringValue.Substring(0, stringValue.Length - 3) : stringValue;
                        break;
                    // Each cached result type is handled like the matching plain cell type above.
                    case CellType.Formula: // 公式                            
                        //在解析Excel时候，如果Excel是通过导出仪表盘生成的，格式会变成以下类型
                        switch (cell.CachedFormulaResultType)
                        {
                            case CellType.Unknown:
                            case CellType.Blank:
                            case CellType.Error:
                                cellValue = "";
                                break;
                            case CellType.Numeric:                                  //数字 && 日期
                                bool d;
                                if (DateUtil.IsValidExcelDate(cell.NumericCellValue))
                                {
                                    d = DateUtil.IsCellDateFormatted(cell);
                                }
                                else
                                {
                                    d = false;
                                }
                                if (d)
                                {
                                    try
                                    {
                                        //如果是Excel的日期，则按长日期时间格式进行转换，然后再按短日期输出字符串                                                        
                                        double dd = cell.NumericCellValue;
                                        DateTime date = DateTime.FromOADate(dd);
                                        cellValue = date.ToString("yyyy-MM-dd HH:mm").Replace("00:00", "");
                                    }
                                    catch { }
                                }
                                else
                                {
                                    //如果本身就是数字类型
                                    cellValue = cell.NumericCellValue;
                                }
                                break;
                            case CellType.String: // 字符串                                    
                                string dstring = cell.StringCellValue;
                                cellValue = dstring.EndsWith(".00") ? dstring.Substring(0, dstring.Length - 3) : dstring;
                                break;
                            // A cached result typed as Formula sets nothing, so the value becomes
                            // "" below.
                            case CellType.Formula: // 公式                                    
                                break;
                            case CellType.Boolean: // Boolean                                        
                                cellValue = cell.BooleanCellValue;
                                break;
                        }
                        break;
                    case CellType.Boolean: // Boolean                            
                        cellValue = cell.BooleanCellValue;
                        break;
                    default:
                        break;
                }

                // Every branch that set nothing ends here, so a successful call never yields null.
                if (cellValue == null)
                {
                    cellValue = "";
                }

                return true;
            }
            catch (Exception)
            {
                cellValue = "";
                return false;
            }
        }
        #endregion
        /// <summary>
        /// 流导出使用
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string StreamToFile(Stream stream, string fileName)
        {

            // 把 Stream 转换成 byte[]  
            byte[] bytes = new byte[stream.Length];
            // The buffer is sized from Length, so the stream must support Length. The whole
            // stream is read from the start, and the position is rewound afterwards so the caller
            // can read the stream again.
            stream.Seek(0, SeekOrigin.Begin);
            // Reads exactly stream.Length bytes, and throws if the stream ends early.
            stream.ReadExactly(bytes, 0, bytes.Length);

            // 设置当前流的位置为流的开始  
            stream.Seek(0, SeekOrigin.Begin);
            // The file goes under wwwroot/api/upload/ in the process working directory, which is
            // created when missing. fileName is appended as given, and the full path is returned.
            string exePath = Environment.CurrentDirectory;
            string fileRootPath = exePath + "/wwwroot/api/upload/";
            if (!Directory.Exists(fileRootPath))
            {
                Directory.CreateDirectory(fileRootPath);
            }
            string p = fileRootPath + fileName;
            // FileMode.Create overwrites any existing file with the same name.
            FileStream fs = new FileStream(p, FileMode.Create);
            BinaryWriter w = new BinaryWriter(fs);
            w.Write(bytes);
            w.Close();
            fs.Close();
            return p;
        }

        /// <summary>
        /// 导出
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dtSource"></param>
        /// <param name="columns"></param>
        /// <param name="title"></param>
        /// <param name="showTitle"></param>
        /// <returns></returns>
        public static byte[] Export<T>(IList<T> dtSource, ExportColumnCollective columns, string title, bool showTitle = true)
        {
            // Builds one sheet named after title. With showTitle, row 1 holds the merged title and
            // row 2 the export time. One row follows for each header level, then one row per item.
            // The data is written to the fresh package, which the using block disposes once the
            // bytes are taken.
            using (ExcelPackage pck = new ExcelPackage())
            {
                ExcelWorksheet ws = pck.Workbook.Worksheets.Add(title);

                var columncount = columns.ExportColumnList.Count;
                var rowcount = 0;
                if (showTitle)
                {
                    //第一行 标题
                    rowcount++;
                    // rowcount is 1 here, so this merges row 1 from column 1 to the last export
                    // column.
                    ws.Cells[rowcount, 1, 1, columncount].Merge = true;
                    ws.Cells[rowcount, 1].Value = title;
                    // The named style is created once in a new package, so its name is unique
                    // within this workbook.
                    var style = ws.Workbook.Styles.CreateNamedStyle("headerStyle");
                    style.Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                    style.Style.Font.Bold = true;
                    style.Style.Font.Size = 20;
                    ws.Cells[rowcount, 1].StyleName = "headerStyle";
                    //第二行 导出时间
                    rowcount++;
                    // rowcount is 2 here, so the export time spans row 2 across all export columns
                    // and is aligned to the right.
                    ws.Cells[rowcount, 1, 2, columncount].Merge = true;
                    ws.Cells[rowcount, 1].Value = "导出时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                    ws.Cells[rowcount, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;
                }
                //标题
                for (var i = 0; i < columns.HeaderExportColumnList.Count; i++)
                {
                    // Each header level is one sheet row, made bold across all export columns.
                    rowcount++;
                    ws.Cells[rowcount, 1, rowcount, columncount].Style.Font.Bold = true;
                    var currentcolumncount = 1;
                    for (var j = 0; j < columns.HeaderExportColumnList[i].Count; j++)
                    {
                        var item = columns.HeaderExportColumnList[i][j];

                        // Skips cells already covered by a merge, such as one from an earlier
                        // header level with a RowSpan, or one placed just before in this row. The
                        // first item's column becomes the starting point for the rest of the row.
                        int colm = FindSpaceCol(ws, rowcount, currentcolumncount);
                        if (j == 0)
                            currentcolumncount = colm;

                        // The range reaches colm + ColSpan and rowcount + RowSpan, so it covers
                        // ColSpan + 1 columns and RowSpan + 1 rows. Example: RowSpan 1 and ColSpan
                        // 0 at row 3, column 1 merges A3:A4. On row 4, FindSpaceCol then skips the
                        // merged A4 and starts at column 2.
                        int end = colm + item.ColSpan;

                        // Merged, centred in both directions, and labelled in its top-left cell;
                        // currentcolumncount then moves past the span.
                        ExcelRange range = ws.Cells[rowcount, colm, item.RowSpan + rowcount, end];
                        range.Merge = true;
                        range.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                        range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        ws.Cells[rowcount, colm].Value = item.Title;
                        currentcolumncount += item.ColSpan;
                    }
                }

                // Freezes every row up to the last header row, so the title, the time and the
                // headers stay visible while scrolling.
                ws.View.FreezePanes(rowcount + 1, 1);//冻结行

                var fields = typeof(T);
                // When T has no public properties, for example when T is object, the properties of
                // the first item's runtime type are used. An empty list keeps the empty array, and
                // only header rows are written.
                PropertyInfo[] propertyList = fields.GetProperties();
                if (!propertyList.Any() && dtSource.Count > 0)
                    propertyList = dtSource[0].GetType().GetProperties();
                //内容  
                for (int k = 0; k < dtSource.Count(); k++)
                {
                    // Each item fills the next row. Columns follow ExportColumnList order, and a
                    // column is filled only by a property whose name equals its Field exactly.
                    rowcount++;
                    for (int x = 0; x < columncount; x++)
                    {
                        var item = columns.ExportColumnList[x];
                        ExcelRange range = ws.Cells[rowcount, x + 1];

                        // Every property is compared for every cell. A column whose Field matches
                        // no property is left empty.
                        foreach (var property in propertyList)
                        {
                            if (item.Field == property.Name)
                            {
                                var val = property.GetValue(dtSource[k]);
                                Type type = property.PropertyType;
                                // Nullable types are unwrapped so int? and DateTime? get the same
                                // formats. A null value leaves the cell blank.
                                type = type.Name == "Nullable`1" ? Nullable.GetUnderlyingType(type) : type;

                                if (val == null)
                                    range.Value = "";
                                else if (type == typeof(DateTime))
                                {
                                    // Nullable types were unwrapped above, so DateTime and
                                    // DateTime? share this format; the value stays a real date in
                                    // the cell.
                                    range.Style.Numberformat.Format = "yyyy-MM-dd hh:mm";
                                    range.Value = Convert.ToDateTime(val);
                                }
                                else if (type == typeof(int))
                                {
                                    range.Style.Numberformat.Format = "#0";
                                    range.Value = Convert.ToInt32(val);
                                }
                                else if ((type == typeof(double) || type == typeof(decimal)))
                                {
                                    // decimal and double are both written as double. A non-null
                                    // Precision only adds a display format, for example 1234.5
                                    // shows as "1,234.50".
                                    if (item.Precision != null)
                                        range.Style.Numberformat.Format = "#,##0.00";

                                    range.Value = Convert.ToDouble(val);
                                }
                                else
                                {
                                    // Types with no special format, such as strings, enums and
                                    // bool, are written as their text.
                                    range.Value = val == null ? "" : val.ToString();
                                }
                            }
                        }
                    }
                }

                // The font is applied to the whole used range, and then columns are auto-fitted to
                // their content.
                ws.Cells[ws.Dimension.Address].Style.Font.Name = "宋体";
                ws.Cells[ws.Dimension.Address].AutoFitColumns();
                for (var i = 1; i <= ws.Dimension.End.Column; i++)
                {
                    // Two units are added to each auto-fitted width, for every column up to the
                    // end of the used range.
                    ws.Column(i).Width = ws.Column(i).Width + 2;
                }
                // Returns the workbook as xlsx bytes.
                return pck.GetAsByteArray();
            }
        }

        /// <summary>
        /// 导出双表格
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dtSource1"></param>
        /// <param name="dtSource2"></param>
        /// <param name="columns1"></param>
        /// <param name="columns2"></param>
        /// <param name="title"></param>
        /// <param name="showTitle"></param>
        /// <returns></returns>
        public static byte[] ExportV2<T>(IList<T> dtSource1, IList<T> dtSource2, ExportColumnCollective columns1, ExportColumnCollective columns2, string title, bool showTitle = true)
        {
            // Writes two tables on one sheet. The first header is row 1 and its data rows are 2 to
            // n+1, where n is the length of the first list. The second header is row n+2 and its
            // data starts at n+3. Only the first header level of each column set is used.
            using (ExcelPackage pck = new ExcelPackage())
            {
                ExcelWorksheet ws = pck.Workbook.Worksheets.Add(title);
                var columncount = columns1.ExportColumnList.Count;
                var columncount2 = columns2.ExportColumnList.Count;

                ws.Cells[1, 1, 1, columncount].Style.Font.Bold = true;
                // The second header row is made bold in advance. Example: with 10 items in the
                // first list, it is row 12.
                ws.Cells[dtSource1.Count() + 2, 1, dtSource1.Count() + 2, columncount2].Style.Font.Bold = true;
                var currentcolumncount = 1;
                for (var j = 0; j < columncount; j++)
                {
                    var item = columns1.HeaderExportColumnList[0][j];
                    // The header loop indexes HeaderExportColumnList[0] by j up to the count of
                    // ExportColumnList, so the first header level must hold at least that many
                    // items.
                    int colm = FindSpaceCol(ws, 1, currentcolumncount);
                    if (j == 0)
                        currentcolumncount = colm;
                    int end = colm + item.ColSpan;
                    ExcelRange range = ws.Cells[1, colm, item.RowSpan + 1, end];
                    range.Merge = true;
                    range.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                    range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    ws.Cells[1, colm].Value = item.Title;
                    currentcolumncount += item.ColSpan;
                }

                // The column cursor is reset, so the second header is laid out from column 1 on
                // its own row.
                currentcolumncount = 1;
                for (var j = 0; j < columncount2; j++)
                {
                    var item = columns2.HeaderExportColumnList[0][j];
                    // Same placement as the first header, but on row n + 2.
                    int colm = FindSpaceCol(ws, dtSource1.Count() + 2, currentcolumncount);
                    if (j == 0)
                        currentcolumncount = colm;
                    int end = colm + item.ColSpan;
                    ExcelRange range = ws.Cells[dtSource1.Count() + 2, colm, item.RowSpan + dtSource1.Count() + 2, end];
                    range.Merge = true;
                    range.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                    range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    ws.Cells[dtSource1.Count() + 2, colm].Value = item.Title;
                    currentcolumncount += item.ColSpan;
                }

                var fields = typeof(T);
                // Both lists share the element type T, so both property arrays start the same.
                // Each falls back to its own first item's runtime type when T has no properties.
                var fields2 = typeof(T);
                PropertyInfo[] propertyList1 = fields.GetProperties();
                PropertyInfo[] propertyList2 = fields2.GetProperties();
                if (!propertyList1.Any() && dtSource1.Count > 0)
                    propertyList1 = dtSource1[0].GetType().GetProperties();
                if (!propertyList2.Any() && dtSource2.Count > 0)
                    propertyList2 = dtSource2[0].GetType().GetProperties();
                //内容  
                for (int k = 0; k < dtSource1.Count(); k++)
                {
                    for (int x = 0; x < columncount; x++)
                    {
                        var item = columns1.ExportColumnList[x];
                        // Item k of the first list goes to row k + 2, directly under the single
                        // header row at row 1.
                        ExcelRange range = ws.Cells[k + 2, x + 1];

                        foreach (var property in propertyList1)
                        {
                            if (item.Field == property.Name)
                            {
                                var val = property.GetValue(dtSource1[k]);
                                Type type = property.PropertyType;
                                type = type.Name == "Nullable`1" ? Nullable.GetUnderlyingType(type) : type;
                                if (val == null)
                                    range.Value = "";
                                else if (type == typeof(DateTime))
                                {
                                    range.Style.Numberformat.Format = "yyyy-MM-dd hh:mm";
                                    range.Value = Convert.ToDateTime(val);
                                }
                                else if (type == typeof(int))
                                {
                                    range.Style.Numberformat.Format = "#0";
                                    range.Value = Convert.ToInt32(val);
                                }
                                else if ((type == typeof(double) || type == typeof(decimal)))
                                {
                                    if (item.Precision != null)
                                        range.Style.Numberformat.Format = "#,##0.00";

                                    range.Value = Convert.ToDouble(val);
                                }
                                else
                                {
                                    range.Value = val == null ? "" : val.ToString();
                                }
                            }
                        }
                    }
                }
                //内容  
                int rowint = dtSource1.Count() + 2;
                // rowint starts at the second header row and is incremented before use, so the
                // first item of the second list lands on row n + 3.
                for (int k = 0; k < dtSource2.Count(); k++)
                {
                    rowint++;
                    for (int x = 0; x < columncount2; x++)
                    {
                        var item = columns2.ExportColumnList[x];
                        ExcelRange range = ws.Cells[rowint, x + 1];

                        foreach (var property in propertyList2)
                        {
                            if (item.Field == property.Name)
                            {
                                var val = property.GetValue(dtSource2[k]);
                                Type type = property.PropertyType;
                                type = type.Name == "Nullable`1" ? Nullable.GetUnderlyingType(type) : type;

                                if (val == null)
                                    range.Value = "";
                                else if (type == typeof(DateTime))
                                {
                                    range.Style.Numberformat.Format = "yyyy-MM-dd hh:mm";
                                    range.Value = Convert.ToDateTime(val);
                                }
                                else if (type == typeof(int))
                                {
                                    range.Style.Numberformat.Format = "#0";
                                    range.Value = Convert.ToInt32(val);
                                }
                                else if ((type == typeof(double) || type == typeof(decimal)))
                                {
                                    if (item.Precision != null)
                                        range.Style.Numberformat.Format = "#,##0.00";

                                    range.Value = Convert.ToDouble(val);
                                }
                                else
                                {
                                    range.Value = val == null ? "" : val.ToString();
                                }
                            }
                        }
                    }
                }

                ws.Cells[ws.Dimension.Address].Style.Font.Name = "宋体";
                ws.Cells[ws.Dimension.Address].AutoFitColumns();
                for (var i = 1; i <= ws.Dimension.End.Column; i++)
                {
                    ws.Column(i).Width = ws.Column(i).Width + 2;
                }

                return pck.GetAsByteArray();
            }
        }

        /// <summary>
        /// 找到最左侧的空闲列
        /// </summary>
        /// <param name="workSheet"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        static int FindSpaceCol(ExcelWorksheet workSheet, int row, int col)
        {
            // Moves right one column at a time until a cell of the given row is not part of a
            // merged range, and returns that column. Each merged cell crossed adds one recursive
            // call.
            if (workSheet.Cells[row, col].Merge)
            {
                return FindSpaceCol(workSheet, row, col + 1);
            }
            return col;
        }


        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="dtSource"></param>
        /// <param name="columns"></param>
        /// <param name="title"></param>
        /// <param name="showTitle"></param>
        /// <returns></returns>
        public static byte[] Export(List<ExpandoObject> dtSource, ExportColumnCollective columns, string title, bool showTitle = true)
        {
            // Same layout as Export<T>, with title, time and header rows, but each row is read
            // from an ExpandoObject by field name instead of by reflection.
            using (ExcelPackage pck = new ExcelPackage())
            {
                ExcelWorksheet ws = pck.Workbook.Worksheets.Add(title);

                var columncount = columns.ExportColumnList.Count;
                var rowcount = 0;
                if (showTitle)
                {
                    //第一行 标题
                    rowcount++;
                    ws.Cells[rowcount, 1, 1, columncount].Merge = true;
                    ws.Cells[rowcount, 1].Value = title;
                    var style = ws.Workbook.Styles.CreateNamedStyle("headerStyle");
                    style.Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
                    style.Style.Font.Bold = true;
                    style.Style.Font.Size = 20;
                    ws.Cells[rowcount, 1].StyleName = "headerStyle";
                    //第二行 导出时间
                    rowcount++;
                    ws.Cells[rowcount, 1, 2, columncount].Merge = true;
                    ws.Cells[rowcount, 1].Value = "导出时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                    ws.Cells[rowcount, 1].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;
                }
                //标题
                for (var i = 0; i < columns.HeaderExportColumnList.Count; i++)
                {
                    rowcount++;
                    ws.Cells[rowcount, 1, rowcount, columncount].Style.Font.Bold = true;
                    var currentcolumncount = 1;
                    for (var j = 0; j < columns.HeaderExportColumnList[i].Count; j++)
                    {
                        var item = columns.HeaderExportColumnList[i][j];

                        int colm = FindSpaceCol(ws, rowcount, currentcolumncount);
                        if (j == 0)
                            currentcolumncount = colm;

                        int end = colm + item.ColSpan;

                        ExcelRange range = ws.Cells[rowcount, colm, item.RowSpan + rowcount, end];
                        range.Merge = true;
                        range.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                        range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        ws.Cells[rowcount, colm].Value = item.Title;
                        currentcolumncount += item.ColSpan;
                    }
                }

                // Freezes all rows up to the last header row, as in Export<T>.
                ws.View.FreezePanes(rowcount + 1, 1);//冻结行

                //内容  
                for (int k = 0; k < dtSource.Count(); k++)
                {
                    rowcount++;
                    var dyobj = dtSource[k];
                    // Each item is serialized to JSON and read back as a dictionary keyed by
                    // member name. That dictionary is then looked up by each column's Field.
                    var rowData = Newtonsoft.Json.JsonConvert.SerializeObject(dyobj).DeserializeStringToDictionary<string, object>();

                    for (int x = 0; x < columncount; x++)
                    {
                        var item = columns.ExportColumnList[x];
                        ExcelRange range = ws.Cells[rowcount, x + 1];
                        // A field missing from the item leaves its cell empty.
                        if (rowData.ContainsKey(item.Field))
                        {
                            object val;
                            rowData.TryGetValue(item.Field, out val);

                            int n;
                            // Any value whose text parses as a 32-bit integer is written as a
                            // number. Example: "42" becomes 42, and "007" becomes 7. "4.5" or a
                            // value too large for int, such as "9999999999", stays text.
                            bool isNumeric = int.TryParse(val?.ToString(), out n);
                            if (isNumeric)
                            {
                                range.Style.Numberformat.Format = "#0";
                                range.Value = Convert.ToInt32(val);
                            }
                            else
                            {
                                range.Value = val == null ? "" : val.ToString();
                            }

                        }
                    }
                }

                // The font is set and columns are auto-fitted and widened by two, as in the other
                // exports, before the bytes are returned.
                ws.Cells[ws.Dimension.Address].Style.Font.Name = "宋体";
                ws.Cells[ws.Dimension.Address].AutoFitColumns();
                for (var i = 1; i <= ws.Dimension.End.Column; i++)
                {
                    ws.Column(i).Width = ws.Column(i).Width + 2;
                }
                return pck.GetAsByteArray();
            }
        }


    }
}
