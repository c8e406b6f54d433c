/*
 * Calls the program's rules directly, not through a process. Covered are CheckCond and
 * HasOneHomologyProbe, Utils.ColumnLetter, LoadAnnotation, the GSE constructor and LoadSubject's
 * checks. Each test gets its own Studies folder as the current directory, with GSE1.txt written
 * there, so the relative file names in the calls resolve into it; Dispose deletes the folder.
 * Failures are expected as a thrown Exception plus a printed message, and Fails catches that
 * message by redirecting Console.Out while the call runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace MicroarrayIntersection.Tests
{
    /// <summary>Direct calls, run in a folder of the two studies' files.</summary>
    public class RuleTests : IDisposable
    {
        readonly Studies S = new Studies();

        public RuleTests()
        {
            // The current directory is shared by the whole process, which is why Studies turns off
            // parallel test runs.
            Directory.SetCurrentDirectory(S.Folder);
            S.WriteParameters("GSE1.txt", "GSE1_series_matrix.txt");
        }

        public void Dispose()
        {
            S.Dispose();
        }

        /// <summary>Asserts that the call throws and returns what it printed.</summary>
        static string Fails(Action Call)
        {
            StringWriter Output = new StringWriter();
            TextWriter Console = System.Console.Out;
            System.Console.SetOut(Output);
            try
            {
                // Assert.Throws matches the exact type, so a derived exception such as
                // FileNotFoundException would fail the test.
                Assert.Throws<Exception>(Call);
            }
            finally
            {
                // Restored in finally so that a failing assertion does not leave later tests
                // writing into this StringWriter.
                System.Console.SetOut(Console);
            }
            return Output.ToString();
        }

        [Fact]
        public void CheckCondPassesOnOneUniqueProbeOrElseTwoSharedOnes()
        {
            Probe UniqueUp = new Probe("P1", "Up", 0.01, true);
            Probe UniqueDown = new Probe("P2", "Down", 0.01, true);
            Probe UniqueAtThreshold = new Probe("P3", "Up", 0.05, true);
            Probe SharedUp = new Probe("P4", "Up", 0.01, false);
            Probe SharedDown = new Probe("P5", "Down", 0.01, false);
            // P1 is Up with 0.01 below the 0.05 threshold, so one passing unique probe is enough.
            Assert.True(Program.CheckCond("Up", 0.05, new List<Probe> { UniqueDown, UniqueUp }));
            // Unique probes, when present, decide alone: P2 points Down and P3 sits at the
            // threshold, not below it, so the two shared Up probes do not rescue the gene.
            Assert.False(Program.CheckCond("Up", 0.05, new List<Probe> { UniqueDown, UniqueAtThreshold, SharedUp, SharedUp }));
            // With no unique probe, one shared Up probe is not enough, and a Down one does not
            // count.
            Assert.False(Program.CheckCond("Up", 0.05, new List<Probe> { SharedUp, SharedDown }));
            // The same shared probe listed twice counts as two, which is enough.
            Assert.True(Program.CheckCond("Up", 0.05, new List<Probe> { SharedUp, SharedDown, SharedUp }));
        }

        [Fact]
        public void HasOneHomologyProbeDropsOnlyAGeneWhoseSingleProbeIsShared()
        {
            // A gene whose only probe is shared is dropped, as B is in the end-to-end run; a
            // single unique probe or two shared ones keep it.
            Assert.True(Program.HasOneHomologyProbe(new List<Probe> { new Probe("P1", "Up", 0.01, false) }));
            Assert.False(Program.HasOneHomologyProbe(new List<Probe> { new Probe("P1", "Up", 0.01, true) }));
            Assert.False(Program.HasOneHomologyProbe(new List<Probe> { new Probe("P1", "Up", 0.01, false), new Probe("P2", "Up", 0.01, false) }));
        }

        [Theory]
        [InlineData(1, "A")]
        [InlineData(26, "Z")]
        [InlineData(27, "AA")]
        [InlineData(52, "AZ")]
        [InlineData(53, "BA")]
        [InlineData(256, "IV")]
        public void ColumnLetterNamesColumnsUpToIV(int Column, string Letters)
        {
            // For example, 256 gives IV: 255 / 26 = 9 picks I, the ninth letter, and 255 % 26 = 21
            // picks V, the twenty-second.
            Assert.Equal(Letters, Utils.ColumnLetter(Column));
        }

        [Fact]
        public void ColumnLetterRefusesColumnsOutsideOneTo256()
        {
            // IV is the last letter pair allowed, so anything past 256 columns throws.
            Assert.Throws<Exception>(() => Utils.ColumnLetter(0));
            Assert.Throws<Exception>(() => Utils.ColumnLetter(257));
        }

        [Fact]
        public void LoadAnnotationMapsIDsToTheGeneOrKeyColumn()
        {
            GSE G = new GSE("GSE1.txt");
            // An empty key picks the Gene Symbol column; P1's quotes in GPL1.annot are gone from
            // the key.
            Program.LoadAnnotation(G, "");
            Assert.Equal("A /// B", G.AnnoDict["P1"]);
            // The lower-case key with a space finds the header Gene_ID, and P2 then maps to that
            // column's 11.
            Program.LoadAnnotation(G, "gene id");
            Assert.Equal("11", G.AnnoDict["P2"]);
            S.Write("Lower.annot", "ID\tgene_symbol\nP1\tabc\n");
            G.AnnotationFile = "Lower.annot";
            Program.LoadAnnotation(G, "");
            // The header gene_symbol is still found, and the value abc comes back upper-cased.
            Assert.Equal("ABC", G.AnnoDict["P1"]);
        }

        [Theory]
        [InlineData("Probe\tGene Symbol\nP1\tA\n", "does not contain column \"ID.\"")]
        [InlineData("ID\tSymbol\nP1\tA\n", "does not contain column \"Gene Symbol.\"")]
        [InlineData("ID\tGene Symbol\nP1\tA\n\"P1\"\tB\n", "contains duplicated IDs.")]
        public void LoadAnnotationStopsOnABadHeaderOrDuplicatedIDs(string Annotation, string Message)
        {
            S.Write("Bad.annot", Annotation);
            GSE G = new GSE("GSE1.txt");
            G.AnnotationFile = "Bad.annot";
            // In the third case "P1" and P1 collide, so quotes are stripped before IDs are
            // compared.
            Assert.Contains("Error: annotation file >Bad.annot< " + Message, Fails(() => Program.LoadAnnotation(G, "")));
        }

        [Fact]
        public void GSEReadsTheTextFormat()
        {
            S.WriteParameters("Study.txt", "GSE2_series_matrix.txt", "S1 S2", "C1 C2 C3", "2 Series with equal standard deviation", "0.01");
            GSE G = new GSE("Study.txt");
            Assert.Equal(new[] { "Study", "GSE2_series_matrix.txt", "GPL1.annot", "Two-tailed distribution", "Up", "2 Series with equal standard deviation" },
                new[] { G.GSENumber, G.SeriesMatrixFile, G.AnnotationFile, G.Tail, G.Direction, G.Type });
            Assert.Equal(0.01, G.Threshold);
            Assert.Equal(new[] { "S1", "S2" }, G.ExperimentalGroup);
            Assert.Equal(new[] { "C1", "C2", "C3" }, G.ControlGroup);
        }

        [Theory]
        [InlineData("GSE1.txt", "S1 S2 S3", "C1 C2", "Paired", "0.05", "Error: experimental and control groups are not the same size.")]
        [InlineData("GSE1.txt", "S1", "C1 C2", "2 Series with equal standard deviation", "0.05", "Error: experimental or control groups contain less than two subjects.")]
        [InlineData("GSE1.txt", "S1 S2", "C1 C2", "Paired", "low", "Error: threshold of GSE1 is not correct.")]
        [InlineData("Missing.txt", "S1 S2", "C1 C2", "Paired", "0.05", "Error: configuration file >Missing.txt< is not found.")]
        public void GSEStopsOnBadGroupsAThresholdThatIsNoNumberOrAMissingFile(string Name, string Experimental, string Control, string Type, string Threshold, string Message)
        {
            // Overwrites the GSE1.txt of the constructor; for Missing.txt the file is written but
            // a different name is opened.
            S.WriteParameters("GSE1.txt", "GSE1_series_matrix.txt", Experimental, Control, Type, Threshold);
            Assert.Contains(Message, Fails(() => new GSE(Name)));
        }

        [Theory]
        [InlineData("Three-tailed", "Paired", "S1", "Error: unknown t-test parameter (tail) >Three-tailed<.")]
        [InlineData("Two-tailed distribution", "Unpaired", "S1", "Error: unknown t-test parameter (type) >Unpaired<.")]
        [InlineData("Two-tailed distribution", "Paired", "S2", "Error: series-matrix file >Duplicated.txt< contains duplicated subjects.")]
        public void LoadSubjectStopsOnAnUnknownTailOrTypeOrADuplicatedSubject(string Tail, string Type, string FirstSubject, string Message)
        {
            // Reusing the series-matrix layout of Studies without quotes; with FirstSubject S2
            // that subject heads two columns.
            S.Write("Duplicated.txt", "!series_matrix_table_begin\nID_REF\t" + FirstSubject + "\tS2\tS3\tC1\tC2\tC3\nP1\t1\t2\t3\t4\t5\t6\n!series_matrix_table_end\n");
            GSE G = new GSE("GSE1.txt");
            G.AnnoDict = new Dictionary<string, string>();
            G.SeriesMatrixFile = "Duplicated.txt";
            G.Tail = Tail;
            G.Type = Type;
            // Workbooks.Add gives a fresh three-sheet workbook, and Worksheets counts from 1, so
            // this is its first, empty sheet.
            Excel.Worksheet Sheet = (Excel.Worksheet)new Excel.ApplicationClass().Workbooks.Add(System.Type.Missing).Worksheets[1];
            Assert.Contains(Message, Fails(() => Program.LoadSubject(G, Sheet)));
        }
    }
}
