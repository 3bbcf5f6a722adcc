using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using QuaviNia.XTime.Common.Helper;

namespace Example
{
    public class Policy
    {
        public string No { get; set; }
    }

    class Program
    {
        static void Main()
        {
            // Export a small list, then import the bytes as an uploaded .xlsx.
            var columns = new ExportColumnCollective();
            columns.ExportColumnList.Add(new ExportColumn { Field = "No", Title = "保单号" });
            columns.HeaderExportColumnList.Add(columns.ExportColumnList);
            var bytes = EPPlusHelper.Export(new List<Policy> { new Policy { No = "P001" }, new Policy { No = "P002" } }, columns, "保单");

            DataTable dt = EPPlusHelper.ImportImp(new MemoryStream(bytes), ".xlsx", out ImportModel model, "");
            foreach (DataRow row in dt.Rows)
                Console.WriteLine("保单号: " + row["保单号"]);

            // A baby born at 32 weeks 3 days, on its 100th day today.
            var days = DateTimeHelper.GetBabysBirthDays(DateTime.Today.AddDays(-99), 32, 3);
            Console.WriteLine("出生天数: " + days.OriginalDays + ", 矫正天数: " + days.CorrectedDays);
        }
    }
}
