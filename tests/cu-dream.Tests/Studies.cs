/*
 * Sets up two small microarray studies in a fresh temporary folder. It writes one annotation file,
 * GPL1.annot, and two series-matrix files built from Values, whose only difference is the expected
 * regulation of each probe. WriteParameters adds a study's settings, either as an .xls workbook or
 * in tab-separated text. Run starts cu-dream.exe under mono in that folder and returns its console
 * output. Result, Table and Lists read back the saved .xlsx. Tests are not run in parallel because
 * RuleTests changes the process-wide current directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MicroarrayIntersection.Tests
{
    /// <summary>Two small studies in a temporary folder, and cu-dream.exe run there under mono.</summary>
    public class Studies : IDisposable
    {
        /// <summary>
        /// A new Guid per instance keeps every test's files apart.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "cu-dream-" + Guid.NewGuid().ToString("N"));

        // Subjects S1 S2 S3 (experimental) and C1 C2 C3 (controls) of probes P1 to P6, one row a study.
        static readonly string[][] Values =
        {
            new[] { "4 5 6 1 2 3", "1 2 3 4 5 6", "4 5 6 1 2 3", "1 2 3 1 2 3", "4 5 6 1 2 3", "1 2 3 1 2 3" },
            new[] { "4 5 6 1 2 3", "4 5 6 1 2 3", "4 5 6 1 2 3", "4 5 6 1 2 3", "1 2 3 1 2 3", "1 2 null 1 2 3" },
        };

        public Studies()
        {
            Directory.CreateDirectory(Folder);
            // A few ^, ! and # lines precede the header row, and P1 is quoted while the others are
            // not, so the loader has to skip and unquote.
            Write("GPL1.annot", "^PLATFORM = GPL1\n!Platform_title = test\n#ID = probe\nID\tGene Symbol\tGene_ID\n"
                + "\"P1\"\tA /// B\t11 /// 12\nP2\tA\t11\nP3\tC\t13\nP4\tD\t14\nP5\tE\t15\nP6\tF\t16\n");
            for (int s = 1; s <= 2; s++)
            {
                // Subjects and IDs are quoted as in a series matrix, and the table sits between
                // the begin and end markers.
                string Matrix = "!Series_title\t\"GSE" + s + "\"\n!series_matrix_table_begin\n\"ID_REF\"\t\"S1\"\t\"S2\"\t\"S3\"\t\"C1\"\t\"C2\"\t\"C3\"\n";
                for (int p = 1; p <= 6; p++)
                {
                    // Spaces become tabs; the null of P6 in study 2 is a cell holding no number.
                    Matrix += "\"P" + p + "\"\t" + Values[s - 1][p - 1].Replace(' ', '\t') + "\n";
                }
                Write("GSE" + s + "_series_matrix.txt", Matrix + "!series_matrix_table_end\n");
            }
        }

        public void Write(string Name, string Text)
        {
            System.IO.File.WriteAllText(Path.Combine(Folder, Name), Text);
        }

        /// <summary>
        /// Parameters for a two-tailed test of Up: a workbook (.xls), or GSE.TextFile.cs's text format
        /// for a name ending in .txt.
        /// </summary>
        public void WriteParameters(string Name, string Matrix, string Experimental = "S1 S2 S3", string Control = "C1 C2 C3",
            string Type = "2 Series with unequal standard deviation", string Threshold = "0.05")
        {
            if (Name.EndsWith(".txt"))
            {
                // Rows Title, Files (matrix then annotation), Experimental, Control, Test (tail,
                // direction, threshold) and Type, each label followed by tab-separated values.
                Write(Name, "Title\tStudy\nFiles\t" + Matrix + "\tGPL1.annot\nExperimental\t" + Experimental.Replace(' ', '\t')
                    + "\nControl\t" + Control.Replace(' ', '\t') + "\nTest\tTwo-tailed distribution\tUp\t" + Threshold + "\nType\t" + Type + "\n");
                return;
            }
            // The .xls layout has matrix, annotation, tail, type and direction in B3 to B7, the
            // threshold in B8, and subjects from row 13 down, experimental in column A and
            // controls in column C.
            IWorkbook Book = new HSSFWorkbook();
            ISheet Sheet = Book.CreateSheet("Parameters");
            string[] Settings = { Matrix, "GPL1.annot", "Two-tailed distribution", Type, "Up" };
            for (int i = 0; i < Settings.Length; i++)
            {
                Sheet.CreateRow(2 + i).CreateCell(1).SetCellValue(Settings[i]);
            }
            // The threshold is stored as a number, so a value like low throws here and can only be
            // tested in the text format.
            Sheet.CreateRow(7).CreateCell(1).SetCellValue(double.Parse(Threshold, System.Globalization.CultureInfo.InvariantCulture));
            string[][] Groups = { Experimental.Split(' '), Control.Split(' ') };
            for (int g = 0; g < 2; g++)
            {
                for (int i = 0; i < Groups[g].Length; i++)
                {
                    (Sheet.GetRow(12 + i) ?? Sheet.CreateRow(12 + i)).CreateCell(2 * g).SetCellValue(Groups[g][i]);
                }
            }
            using (Stream S = System.IO.File.Create(Path.Combine(Folder, Name)))
            {
                Book.Write(S);
            }
        }

        /// <summary>Writes both studies' parameter files, GSE1 and GSE2 with the extension given, and runs on them.</summary>
        public string RunBoth(string Extension, params string[] KeyColumn)
        {
            WriteParameters("GSE1" + Extension, "GSE1_series_matrix.txt");
            WriteParameters("GSE2" + Extension, "GSE2_series_matrix.txt");
            // A key column, if given, becomes the third argument.
            return Run(new[] { "GSE1" + Extension, "GSE2" + Extension }.Concat(KeyColumn).ToArray());
        }

        /// <summary>Runs cu-dream.exe in the folder and returns what it printed.</summary>
        public string Run(params string[] Args)
        {
            string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cu-dream.exe");
            ProcessStartInfo Info = new ProcessStartInfo("mono", "\"" + Exe + "\" " + string.Join(" ", Args.Select(A => "\"" + A + "\"")))
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // Lets Mono find files whatever their case and path separators.
            Info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process P = Process.Start(Info))
            {
                // Reading all output before WaitForExit keeps a full pipe from stalling the child.
                string Output = P.StandardOutput.ReadToEnd();
                P.WaitForExit();
                return Output;
            }
        }

        public IWorkbook Result(string Name)
        {
            using (Stream S = System.IO.File.OpenRead(Path.Combine(Folder, Name)))
            {
                return new XSSFWorkbook(S);
            }
        }

        /// <summary>The Intersection sheet's a, b, c and d.</summary>
        public static double[] Table(ISheet Sheet)
        {
            // C4, D4, C5 and D5: a and b above c and d.
            return new[] { Sheet.GetRow(3).GetCell(2), Sheet.GetRow(3).GetCell(3), Sheet.GetRow(4).GetCell(2), Sheet.GetRow(4).GetCell(3) }
                .Select(C => C.NumericCellValue).ToArray();
        }

        /// <summary>The gene lists a, b, c and d, each joined by spaces, joined by "|".</summary>
        public static string Lists(ISheet Sheet)
        {
            // Columns B to E from row 17 down to the last row; each list ends at its first empty
            // or missing cell.
            return string.Join("|", Enumerable.Range(1, 4).Select(c => string.Join(" ",
                Enumerable.Range(16, Sheet.LastRowNum - 15).Select(r => Sheet.GetRow(r)?.GetCell(c)?.StringCellValue).TakeWhile(G => !string.IsNullOrEmpty(G)))));
        }

        public void Dispose()
        {
            // Removes the folder and everything the run wrote into it.
            Directory.Delete(Folder, true);
        }
    }
}
