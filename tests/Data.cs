using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Teldetix.Contracts.Questions;
using Teldetix.Host;

namespace MainWizard.Tests
{
    /// <summary>
    /// Engines over small workbooks for the tests, and the example's data files.
    /// </summary>
    internal static class Data
    {
        public static string ExampleFile(string name)
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "example", "data", name)))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "example", "data", name);
        }

        /// <summary>
        /// The example's raw data and codebook (QUESTION/VARIABLES/VALUES), all codebook rows selected.
        /// </summary>
        public static HostEngine Example()
        {
            var settings = new HostSettings { SourceFormat = OriginFormat.NTABLE, CodesNotOvercode = new List<int> { 98, 99 } };
            settings.ImportTypeParams[OriginFormat.NTABLE] = new Dictionary<string, string>
            {
                ["Multiple_ValueToIgnore"] = "0",
                ["Multiple_ValueToCount"] = "1"
            };
            return HostEngine.FromCsvFiles(ExampleFile("rawdata.csv"), ExampleFile("codebook.csv"), settings);
        }

        /// <summary>
        /// An engine over raw data given as CSV text and an optional source sheet of rows of cells,
        /// all of them selected.
        /// </summary>
        public static HostEngine Engine(string rawCsv, params string[][] sourceRows)
        {
            var workbook = new Workbook();
            workbook.LoadRawDataCsv(rawCsv);
            workbook.SetSourceSheet(sourceRows);
            if (sourceRows.Length > 0)
            {
                workbook.SelectAllSourceRows();
            }
            return new HostEngine(workbook, new HostSettings { SourceFormat = OriginFormat.NTABLE, CodesNotOvercode = new List<int> { 98, 99 } });
        }

        /// <summary>
        /// Values recalculates through a call combiner, a moment after the change.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < until)
            {
                Thread.Sleep(20);
            }
        }
    }
}
