/*
 * Compares two microarray series in one Excel workbook. For each dataset, LoadAnnotation maps
 * probe IDs to gene symbols. LoadSubject then writes the chosen sample values into a worksheet,
 * with formulas for group means, their difference and a t-test p-value. ScanProbe reads the
 * computed rows back and groups usable probes by gene into D1 or D2. Intersect takes the genes
 * present in both, sorts each into one cell of a 2x2 table with CheckCond, and writes the counts,
 * a chi-square p-value, an odds ratio with 95% interval and the gene lists to the third sheet. All
 * steps share static fields, so calls must follow the order in Main, which saves only when nothing
 * failed and always closes Excel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;
using System.Globalization;
using System.Threading;

namespace MicroarrayIntersection
{
    class Program
    {
        /// <summary>
        /// Settings of the first and second dataset; Intersect reads them for labels, directions
        /// and thresholds.
        /// </summary>
        static GSE G1;
        static GSE G2;
        static Excel.Application MyApp;
        static Excel.Workbook MyBook;
        static Excel.Worksheet MySheet1; // GSE1.series_matrix.txt
        static Excel.Worksheet MySheet2; // GSE2.series_matrix.txt
        static Excel.Worksheet MySheet3; // Intersection
        /// <summary>
        /// Gene symbol to the probes measuring it, for the first and second dataset; filled by
        /// ScanProbe and read by Intersect.
        /// </summary>
        static Dictionary<string, List<Probe>> D1;
        static Dictionary<string, List<Probe>> D2;
        /// <summary>
        /// Genes in cells a, b, c and d of the 2x2 table built by Intersect; used as sets, so the
        /// values stay null.
        /// </summary>
        static Dictionary<string, string> A;
        static Dictionary<string, string> B;
        static Dictionary<string, string> C;
        static Dictionary<string, string> D;

        /// <summary>
        /// Fills G.AnnoDict with probe ID to upper-cased gene symbol. The header is the first line
        /// not starting with ^, ! or #. Headers are compared lower-cased, so KeyColumn must arrive
        /// lower-cased, as Main supplies it. With KeyColumn empty, the gene column is "gene symbol"
        /// or "gene_symbol". Otherwise it is KeyColumn itself or KeyColumn with spaces turned into
        /// underscores, so "gene symbol" also matches a header "Gene_Symbol". If several headers
        /// match, the last one wins.
        /// </summary>
        public static void  LoadAnnotation(GSE G, string KeyColumn)
        {
            Console.WriteLine("\tLoading annotation from file >" + G.AnnotationFile + "<.");
            G.AnnoDict = new Dictionary<string, string>();
            if (!System.IO.File.Exists(Directory.GetCurrentDirectory()
                + @"\" + G.AnnotationFile))
            {
                Console.WriteLine("Error: annotation file >" + G.AnnotationFile + "< is not found.");
                throw new Exception();
            }
            StreamReader SR = new StreamReader(Directory.GetCurrentDirectory()
                + @"\" + G.AnnotationFile);
            string Line = SR.ReadLine();
            while (Line.StartsWith("^") ||
                   Line.StartsWith("!") ||
                   Line.StartsWith("#"))
            {
                Line = SR.ReadLine();
            }
            string[] Values = Line.Split('\t');
            int IDColumn = -1;
            int GeneColumn = -1;
            for (int i = 0; i < Values.Length; i++)
            {
                string C = Values[i].ToLower();
                if (C == "id")
                {
                    IDColumn = i;
                }
                if (KeyColumn == "")
                {
                    if (C == "gene symbol" || C == "gene_symbol")
                    {
                        GeneColumn = i;
                    }
                }
                else if (C == KeyColumn || C == KeyColumn.Replace(" ", "_"))
                {
                    GeneColumn = i;
                }
            }
            if (IDColumn < 0)
            {
                Console.WriteLine("Error: annotation file >" + G.AnnotationFile + "< does not contain column \"ID.\"");
                SR.Close();
                throw new Exception();
            }
            if (GeneColumn < 0)
            {
                Console.WriteLine("Error: annotation file >" + G.AnnotationFile + "< does not contain column \"Gene Symbol.\"");
                SR.Close();
                throw new Exception();
            }
            while ((Line = SR.ReadLine()) != null)
            {
                if (!Line.StartsWith("!"))
                {
                    Values = Line.Split('\t');
                    // Rows too short to reach both columns are skipped silently instead of
                    // aborting.
                    if (IDColumn < Values.Length && GeneColumn < Values.Length)
                    {
                        string ID = Values[IDColumn];
                        // Upper-casing lets symbols from the two datasets compare equal regardless
                        // of case, since Intersect matches gene keys exactly.
                        string Gene = Values[GeneColumn].ToUpper();
                        // Surrounding quotes are stripped so the ID matches the probe IDs that
                        // LoadSubject strips the same way; the gene value keeps any quotes.
                        if (ID.StartsWith("\"") && ID.EndsWith("\""))
                        {
                            ID = ID.Substring(1, ID.Length - 2);
                        }
                        // A repeated ID aborts the run rather than letting one row overwrite
                        // another.
                        if (G.AnnoDict.ContainsKey(ID))
                        {
                            Console.WriteLine("Error: annotation file >" + G.AnnotationFile + "< contains duplicated IDs.");
                            SR.Close();
                            throw new Exception();
                        }
                        G.AnnoDict.Add(ID, Gene);
                    }
                }
            }
            SR.Close();
        }

        /// <summary>
        /// Copies the series-matrix table into worksheet W and builds its formulas. Rows 1-2 are
        /// headers and data starts at row 3. Column A holds the probe ID, B the gene symbol and C-F
        /// the formulas; from G on come the experimental samples, then the control samples.
        /// Requires AnnoDict from LoadAnnotation. It increments G.NumOfProbes once per data row,
        /// and ScanProbe uses that count to know how many rows to read.
        /// </summary>
        public static void  LoadSubject(GSE G, Excel.Worksheet W)
        {
            Console.WriteLine("\tLoading subjects from file >" + G.SeriesMatrixFile + "<.");            
            G.SubDict = new Dictionary<string, int>();            
            if (!System.IO.File.Exists(Directory.GetCurrentDirectory()
                + @"\" + G.SeriesMatrixFile))
            {
                Console.WriteLine("Error: series-matrix file >" + G.SeriesMatrixFile + "< is not found.");
                throw new Exception();
            }
            StreamReader SR = new StreamReader(Directory.GetCurrentDirectory()
                + @"\" + G.SeriesMatrixFile);
            string Line;
            while ((Line = SR.ReadLine()) != null && Line != "!series_matrix_table_begin") ;
            Line = SR.ReadLine();
            // The first header field is stored too, so each subject's index equals its field
            // position in every data row.
            string[] Values = Line.Split('\t');
            for (int i = 0; i < Values.Length; i++)
            {
                if (Values[i].StartsWith("\"") && Values[i].EndsWith("\""))
                {
                    Values[i] = Values[i].Substring(1, Values[i].Length - 2);
                }
                if (G.SubDict.ContainsKey(Values[i]))
                {
                    Console.WriteLine("Error: series-matrix file >" + G.SeriesMatrixFile + "< contains duplicated subjects.");
                    SR.Close();
                    throw new Exception();
                }
                G.SubDict.Add(Values[i], i);
            }
            for (int i = 0; i < G.ExperimentalGroup.Count; i++)
            {
                if (!G.SubDict.ContainsKey(G.ExperimentalGroup[i]))
                {
                    Console.WriteLine("Error: experimental subject >" + G.ExperimentalGroup[i] + "< is not found.");
                    SR.Close();
                    throw new Exception();
                }
                // Cells is 1-based. With 3 experimental and 2 control subjects, the experimental
                // labels go to G-I and the control labels to J-K.
                W.Cells[2, 7+i] = G.ExperimentalGroup[i];
            }
            for (int i = 0; i < G.ControlGroup.Count; i++)
            {
                if (!G.SubDict.ContainsKey(G.ControlGroup[i]))
                {
                    Console.WriteLine("Error: control subject >" + G.ControlGroup[i] + "< is not found.");
                    SR.Close();
                    throw new Exception();
                }
                W.Cells[2, 7 + G.ExperimentalGroup.Count + i] = G.ControlGroup[i];
            }
            Console.WriteLine("\tLoading array from file >" + G.SeriesMatrixFile + "<.");
            // Text format keeps probe IDs and gene symbols in A and B from being turned into
            // numbers or dates.
            W.get_Range("A1", "B1").EntireColumn.NumberFormat = "@";
            int DataLine = 0;
            // Six fixed columns plus one per subject: 11 for the example above, so rows span A-K.
            int NumberOfColumns = 6 + G.ExperimentalGroup.Count + G.ControlGroup.Count;
            while ((Line = SR.ReadLine()) != "!series_matrix_table_end")
            {
                G.NumOfProbes++;
                // L is 0-based, so L[6 + i] lands in column 7 + i. L[2]-L[5] stay empty because
                // columns C-F receive formulas afterwards.
                string[] L = new string[NumberOfColumns];
                for (int i = 0; i < L.Length; i++)
                {
                    L[i] = "";
                }
                Values = Line.Split('\t');
                if (Values[0].StartsWith("\"") && Values[0].EndsWith("\""))
                {
                    Values[0] = Values[0].Substring(1, Values[0].Length - 2);
                }
                L[0] = Values[0];
                L[1] = G.AnnoDict.ContainsKey(Values[0]) ? G.AnnoDict[Values[0]] : "";
                for (int i = 0; i < G.ExperimentalGroup.Count; i++)
                {
                    try
                    {
                        Convert.ToDouble(Values[G.SubDict[G.ExperimentalGroup[i]]]);
                        L[6 + i] = Values[G.SubDict[G.ExperimentalGroup[i]]];
                    }
                    catch
                    {
                        L[6 + i] = "";                                                                        
                    }
                }
                for (int i = 0; i < G.ControlGroup.Count; i++)
                {
                    try
                    {
                        Convert.ToDouble(Values[G.SubDict[G.ControlGroup[i]]]);
                        L[6 + G.ExperimentalGroup.Count + i] = Values[G.SubDict[G.ControlGroup[i]]];
                    }
                    catch
                    {
                        L[6 + G.ExperimentalGroup.Count + i] = ""; 
                    }
                }
                // One Value2 write per probe fills the whole row; data row n goes to sheet row 3 +
                // n.
                W.get_Range(Utils.ColumnLetter(1) + (3 + DataLine), Utils.ColumnLetter(NumberOfColumns) + (3 + DataLine)).Value2 = L;
                DataLine++;
                if ((DataLine % 5000) == 0)
                {
                    Console.WriteLine("\t\t" + DataLine + " probes read.");
                }
            }
            Console.WriteLine("\t\t" + DataLine + " probes read."); 
            Excel.Range R;            
            // R1C1 offsets are relative to each formula's own column. From C (3), RC[+4] is G and
            // RC[+3+E] is column 6+E, the last experimental sample; with E=3 that is G:I.
            R = W.get_Range("C3", "C" + (2 + G.NumOfProbes));
            R.FormulaR1C1 = "=AVERAGE(RC[+4]:RC[+" + (3 + G.ExperimentalGroup.Count) + "])";
            R = W.get_Range("D3", "D" + (2 + G.NumOfProbes));
            // From D (4), the range starts at column 7+E and ends at 6+E+C, covering the control
            // samples; with E=3 and C=2 that is J:K.
            R.FormulaR1C1 = "=AVERAGE(RC[+" + (3 + G.ExperimentalGroup.Count) + "]:RC[+" + (3 + G.ExperimentalGroup.Count + G.ControlGroup.Count - 1) + "])";
            R = W.get_Range("E3", "E" + (2 + G.NumOfProbes));
            // Mean1 - Mean2, so a positive value means the experimental mean is higher.
            R.FormulaR1C1 = "=RC[-2]-RC[-1]";
            string Tail = "";
            // Only these two exact texts are accepted; they become the tails argument of TTEST.
            if (G.Tail == "One-tailed distribution")
            {
                Tail = "1";
            }
            else if (G.Tail == "Two-tailed distribution")
            {
                Tail = "2";
            }
            else
            {
                Console.WriteLine("Error: unknown t-test parameter (tail) >" + G.Tail + "<.");
                throw new Exception();
            }
            string Type = "";
            // This is the type argument of TTEST: 1 paired, 2 equal variance, 3 unequal variance;
            // any other text aborts.
            if (G.Type == "Paired")
            {
                Type = "1";
            }
            else if (G.Type == "2 Series with equal standard deviation")
            {
                Type = "2";
            }
            else if (G.Type == "2 Series with unequal standard deviation")
            {
                Type = "3";
            }
            else
            {
                Console.WriteLine("Error: unknown t-test parameter (type) >" + G.Type + "<.");
                throw new Exception();
            }         
            R = W.get_Range("F3", "F" + (2 + G.NumOfProbes));
            // From F (6), the first range runs from G to column 6+E and the second from column 7+E
            // to 6+E+C, the same sample blocks the means use.
            R.FormulaR1C1 = "=TTEST(RC[+1]:RC[+" + G.ExperimentalGroup.Count + "],RC[+" + (G.ExperimentalGroup.Count+1) + "]:RC[+" + (G.ExperimentalGroup.Count + G.ControlGroup.Count) + "]," + Tail + "," + Type + ")";
            W.Cells[2, 1] = "Probe ID";
            W.Cells[2, 2] = "Gene Symbol";
            W.Cells[2, 3] = "Mean1";
            W.Cells[2, 4] = "Mean2";
            W.Cells[2, 5] = "Mean1 - Mean2";
            W.Cells[2, 6] = "P-value";
            // Rows 1 and 2 of each column are merged into a single header cell.
            for (int i = 1; i <= (6 + G.ExperimentalGroup.Count + G.ControlGroup.Count); i++)
            {
                W.get_Range(Utils.ColumnLetter(i) + "1", Utils.ColumnLetter(i) + "2").Merge(System.Reflection.Missing.Value);
            }
            R = W.get_Range("C3", Utils.ColumnLetter(6 + G.ExperimentalGroup.Count + G.ControlGroup.Count)
                + (2 + G.NumOfProbes));
            R.NumberFormat = "#,##0.00";            
            R = W.get_Range("F3", "F" + (2 + G.NumOfProbes));
            R.EntireColumn.NumberFormat = "0.00E+00";     
            // Each sample column's values are set back through the Formula property, so Excel
            // re-enters them as if typed into the cells.
            for (int i = 0; i < G.ExperimentalGroup.Count + G.ControlGroup.Count; i++)
            {
                R = W.get_Range(Utils.ColumnLetter(7 + i) + "3",
                Utils.ColumnLetter(7 + i) + (2 + G.NumOfProbes));
                R.Formula = R.Value2;
            }
            W.get_Range("C1", Utils.ColumnLetter(6 + G.ExperimentalGroup.Count + G.ControlGroup.Count) + "1").EntireColumn.AutoFit();
            W.get_Range("A1", "B1").ColumnWidth =  20;
            W.get_Range("A1", "A2").EntireRow.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
            W.get_Range("A1", "A2").EntireRow.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
            W.get_Range("A1", Utils.ColumnLetter(6 + G.ExperimentalGroup.Count + G.ControlGroup.Count) + (2 + G.NumOfProbes)).Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
            W.get_Range("A1", Utils.ColumnLetter(6 + G.ExperimentalGroup.Count + G.ControlGroup.Count) + (2 + G.NumOfProbes)).Borders.Weight = (int)Excel.XlBorderWeight.xlThin;
            // The sheet is named after the dataset number taken from its input file name.
            W.Name = G.GSENumber;
            SR.Close();
        }

        /// <summary>
        /// True only when the gene has exactly one probe and that probe is shared with other genes.
        /// ScanProbe drops such genes: a gene whose only probe is annotated "A /// B" is left out.
        /// </summary>
        public static bool HasOneHomologyProbe(List<Probe> L)
        {
            if (L.Count == 1)
            {
                if (!L[0].IsUnique)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads back the computed sheet and groups usable probes by gene. A probe counts only when
        /// it has a gene and numeric means and p-value. Excel error cells come back as the number
        /// checked against here and are treated as missing.
        /// </summary>
        public static void ScanProbe(GSE G, Excel.Worksheet W, Dictionary<string, List<Probe>> D)
        {            
            Console.WriteLine("\tCalculating t-test.");
            Dictionary<string, List<Probe>> Gene2ProbeList = new Dictionary<string, List<Probe>>();            
            int DataLine = 0;                      
            // Reads the same rows LoadSubject wrote, 3 through 2 + NumOfProbes.
            for (int i = 3; i < 3 + G.NumOfProbes; i++)
            {
                DataLine++;
                if ((DataLine % 5000) == 0)
                {
                    Console.WriteLine("\t\t" + DataLine + " probes calculated.");
                }                
                // A range's Value2 comes back as a 1-based array, so L[1, 1] is column A and L[1,
                // 6] is the p-value in F.
                object[,] L = (object[,])W.get_Range("A" + i, "F" + i).Value2;
                string Probe = L[1, 1].ToString();
                string Gene = L[1, 2] == null ? "" : L[1, 2].ToString();
                string Mean1 = L[1, 3] == null ? "" : L[1, 3].ToString();
                string Mean2 = L[1, 4] == null ? "" : L[1, 4].ToString();
                string Mean = L[1, 5] == null ? "" : L[1, 5].ToString();
                string PValue = L[1, 6] == null ? "" : L[1, 6].ToString();
                double dMean1 = double.NaN;
                double dMean2 = double.NaN;
                double dPValue = double.NaN;
                if (Mean1 != "" && Mean1 != "-2146826281")
                {
                    try
                    {
                        dMean1 = Convert.ToDouble(Mean1);
                    }
                    catch
                    {
                        dMean1 = double.NaN;
                    }
                }
                if (Mean2 != "" && Mean2 != "-2146826281")
                {
                    try
                    {
                        dMean2 = Convert.ToDouble(Mean2);
                    }
                    catch
                    {
                        dMean2 = double.NaN;
                    }
                }
                if (Mean != "" && Mean != "-2146826281")
                {
                    try
                    {
                        Convert.ToDouble(Mean);
                    }
                    catch
                    {

                    }
                }
                if (PValue != "" && PValue != "-2146826281")
                {
                    try
                    {
                        dPValue = Convert.ToDouble(PValue);
                    }
                    catch
                    {
                        dPValue = double.NaN;
                    }
                }
                // Rows lacking a gene symbol, or a numeric Mean1, Mean2 or p-value, are left out;
                // the difference in column E plays no part.
                if (Gene != "" && !double.IsNaN(dMean1) && !double.IsNaN(dMean2) && !double.IsNaN(dPValue))
                {
                    // Direction compares the experimental mean with the control mean: Mean1 5.2
                    // and Mean2 4.8 gives "Up", and equal means keep "Nt".
                    string Direction = "Nt";
                    if (dMean1 > dMean2)
                    {
                        Direction = "Up";
                    }
                    if (dMean1 < dMean2)
                    {
                        Direction = "Down";
                    }

                    // Multiple symbols separated by "///" are split and trimmed: "TP53 /// MDM2"
                    // yields two genes, and the probe is marked not unique.
                    string[] GL = Gene.Split(new string[] { "///" }, StringSplitOptions.RemoveEmptyEntries);
                    for (int j = 0; j < GL.Length; j++)
                    {
                        GL[j] = GL[j].Trim();
                    }
                    // One Probe object is shared by the lists of all its genes.
                    Probe P = new Probe(Probe, Direction, dPValue, GL.Length == 1);
                    foreach (string GI in GL)
                    {
                        if (!Gene2ProbeList.ContainsKey(GI))
                        {
                            List<Probe> PL = new List<Probe>();
                            PL.Add(P);
                            Gene2ProbeList.Add(GI, PL);
                        }
                        else
                        {
                            List<Probe> PL = Gene2ProbeList[GI];
                            PL.Add(P);
                        }
                    }
                }
            }
            Console.WriteLine("\t\t" + DataLine + " probes calculated.");
            // D must not already hold any of these genes, since Add throws on a duplicate key;
            // Main passes a new dictionary for each dataset.
            foreach (KeyValuePair<string, List<Probe>> KVP in Gene2ProbeList)
            {
                string Gene = KVP.Key;
                List<Probe> P = KVP.Value;
                if (!HasOneHomologyProbe(P))
                {
                    D.Add(Gene, P);
                }
            }
        }

        /// <summary>
        /// The order matters: LoadSubject needs AnnoDict from LoadAnnotation, and ScanProbe needs
        /// the rows, formulas and NumOfProbes that LoadSubject writes.
        /// </summary>
        public static void ProcessingMicroarrayData(GSE G, Excel.Worksheet W, Dictionary<string, List<Probe>> D, string KeyColumn)
        {
            LoadAnnotation(G, KeyColumn);
            LoadSubject(G, W);            
            ScanProbe(G, W, D);            
        }

        /// <summary>
        /// Decides whether a gene meets a dataset's direction and threshold. If the gene has any
        /// unique probe, only unique probes count and one passing probe is enough. Otherwise at
        /// least two shared probes must pass. A probe passes when its Direction equals the given
        /// text exactly and its p-value is strictly below the threshold. With "Up" and 0.05, two
        /// shared probes Up at 0.01 and 0.03 pass, but one alone would not. An empty list gives
        /// false.
        /// </summary>
        public static bool CheckCond(string Direction, double Threshold, List<Probe> L)
        {
            List<Probe> LU = new List<Probe>();
            List<Probe> LN = new List<Probe>();
            foreach (Probe P in L)
            {
                if (P.IsUnique)
                {
                    LU.Add(P);
                }
                else
                {
                    LN.Add(P);
                }
            }
            if (LU.Count >= 1)
            {
                foreach (Probe P in LU)
                {
                    if (P.Direction == Direction && P.PValue < Threshold)
                    {                        
                        return true;
                    }
                }
                return false;
            }
            else
            {
                int e = 0;
                foreach (Probe P in LN)
                {
                    if (P.Direction == Direction && P.PValue < Threshold)
                    {
                        e++;
                    }
                }
                return e >= 2;
            }
        }

        public static void Intersect(Excel.Worksheet W)
        {
            Console.WriteLine("Intersecting.");
            // Genes present in both datasets; used as a set.
            Dictionary<string, string> G = new Dictionary<string, string>();
            foreach (KeyValuePair<string, List<Probe>> I1 in D1)
            {
                if (D2.ContainsKey(I1.Key))
                {
                    G.Add(I1.Key, null);                    
                }
            }
            int[,] L = { { 0, 0 }, { 0, 0 } };
            A = new Dictionary<string, string>();
            B = new Dictionary<string, string>();
            C = new Dictionary<string, string>();
            D = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> KVP in G)
            {
                List<Probe> P1 = D1[KVP.Key];
                List<Probe> P2 = D2[KVP.Key];
                // The four conditions cover every combination of the two CheckCond results, so
                // each shared gene lands in exactly one of A-D.
                if (CheckCond(G1.Direction, G1.Threshold, P1) &&
                    CheckCond(G2.Direction, G2.Threshold, P2))
                {
                    // L[0,0], L[0,1], L[1,0] and L[1,1] count cells a, b, c and d; rows follow the
                    // first dataset, columns the second.
                    L[0, 0]++;
                    A.Add(KVP.Key, null);
                }
                if (CheckCond(G1.Direction, G1.Threshold, P1) &&
                    !CheckCond(G2.Direction, G2.Threshold, P2))
                {
                    L[0, 1]++;
                    B.Add(KVP.Key, null);
                }
                if (!CheckCond(G1.Direction, G1.Threshold, P1) &&
                    CheckCond(G2.Direction, G2.Threshold, P2))
                {
                    L[1, 0]++;
                    C.Add(KVP.Key, null);
                }
                if (!CheckCond(G1.Direction, G1.Threshold, P1) &&
                    !CheckCond(G2.Direction, G2.Threshold, P2))
                {
                    L[1, 1]++;
                    D.Add(KVP.Key, null);
                }
            }
            // Counts go to C4 (a), D4 (b), C5 (c) and D5 (d); row 6 and column E get the totals,
            // and E6 the grand total.
            W.Cells[4, 3] = L[0, 0];
            W.Cells[4, 4] = L[0, 1];
            W.Cells[5, 3] = L[1, 0];
            W.Cells[5, 4] = L[1, 1];
            W.get_Range("C6", "D6").FormulaR1C1 = "=R[-2]C+R[-1]C";
            W.get_Range("E4", "E5").FormulaR1C1 = "=RC[-2]+RC[-1]";
            W.get_Range("E6", "E6").Formula = "=E4+E5";
            // Expected counts under independence are row total times column total over the grand
            // total. With a=10, b=20, c=30, d=40, C8 = 30 * 40 / 100 = 12.
            W.get_Range("C8", "C8").Formula = "=(C4+D4)*(C4+C5)/E6";
            W.get_Range("D8", "D8").Formula = "=(C4+D4)*(D4+D5)/E6";
            W.get_Range("C9", "C9").Formula = "=(C5+D5)*(C4+C5)/E6";
            W.get_Range("D9", "D9").Formula = "=(C5+D5)*(D4+D5)/E6";
            // CHITEST compares the observed table with the expected one and returns a p-value.
            W.get_Range("H4", "H4").Formula = "=CHITEST(C4:D5,C8:D9)";
            // Odds ratio ad/bc; the example gives 10 * 40 / (20 * 30) = 0.67. A zero in any cell
            // makes H5, H6 or H7 show an Excel error.
            W.get_Range("H5", "H5").Formula = "=(C4 * D5) / (D4 * C5)";
            // The 95% interval is exp(ln OR -/+ 1.96 * sqrt(1/a + 1/b + 1/c + 1/d)), with the
            // lower bound here and the upper bound in H7.
            W.get_Range("H6", "H6").Formula = "=EXP(LN(H5)-1.96*SQRT((1/C4)+(1/D4)+(1/C5)+(1/D5)))";
            W.get_Range("H7", "H7").Formula = "=EXP(LN(H5)+1.96*SQRT((1/C4)+(1/D4)+(1/C5)+(1/D5)))";
            
            // Columns B-E are text so gene symbols are not turned into dates or numbers; the range
            // reaches the last row of the longest list.
            W.get_Range("B16", "E" + (16 + Math.Max(Math.Max(A.Count, B.Count), Math.Max(C.Count, D.Count)))).EntireColumn.NumberFormat = "@";
            int i = 0;
            string[] S = new string[A.Count];
            foreach (KeyValuePair<string, string> KVP in A)
            {                
                S[i++] = KVP.Key;                
            }
            if (A.Count > 0)
            {
                // Transpose turns the 1-D array into a column, filling B17 downward; each list is
                // written only when it is non-empty.
                W.get_Range("B17", "B" + (16 + A.Count)).Value2 =
                    MyApp.WorksheetFunction.Transpose(S);
            }
            i = 0;
            S = new string[B.Count];
            foreach (KeyValuePair<string, string> KVP in B)
            {
                S[i++] = KVP.Key;
            }
            if (B.Count > 0)
            {
                W.get_Range("C17", "C" + (16 + B.Count)).Value2 =
                    MyApp.WorksheetFunction.Transpose(S);
            }
            i = 0;
            S = new string[C.Count];
            foreach (KeyValuePair<string, string> KVP in C)
            {
                S[i++] = KVP.Key;
            }
            if (C.Count > 0)
            {
                W.get_Range("D17", "D" + (16 + C.Count)).Value2 =
                    MyApp.WorksheetFunction.Transpose(S);
            }
            i = 0;
            S = new string[D.Count];
            foreach (KeyValuePair<string, string> KVP in D)
            {
                S[i++] = KVP.Key;
            }
            if (D.Count > 0)
            {
                W.get_Range("E17", "E" + (16 + D.Count)).Value2 =
                    MyApp.WorksheetFunction.Transpose(S);
            }

            // Row labels describe the first dataset and column labels the second. With direction
            // "Up" and a threshold of 0.05, the labels read "Up (0.05)" and "Not up".
            W.Cells[4, 1] = G1.GSENumber;
            W.Cells[4, 2] = G1.Direction+" ("+string.Format("{0:F2}", G1.Threshold)+")";
            W.Cells[5, 2] = "Not "+G1.Direction.ToLower();
            W.Cells[2, 3] = G2.GSENumber;
            W.Cells[3, 3] = G2.Direction+" ("+string.Format("{0:F2}", G2.Threshold)+")";
            W.Cells[3, 4] = "Not "+G2.Direction.ToLower();            
            W.Cells[4, 7] = "P-value";
            W.Cells[5, 7] = "Odds Ratio";
            W.Cells[6, 7] = "Lower 95% CI";
            W.Cells[7, 7] = "Upper 95% CI";
            W.Cells[11, 1] = "a = (" + G1.GSENumber + " " + G1.Direction.ToLower() + ") and ("                
                + G2.GSENumber+" " + G2.Direction.ToLower() + ")";
            W.Cells[12, 1] = "b = (" + G1.GSENumber + " " + G1.Direction.ToLower() + ") and ("
                + G2.GSENumber + " not " + G2.Direction.ToLower() + ")";
            W.Cells[13, 1] = "c = (" + G1.GSENumber + " not " + G1.Direction.ToLower() + ") and ("
                + G2.GSENumber + " " + G2.Direction.ToLower() + ")";
            W.Cells[14, 1] = "d = (" + G1.GSENumber + " not " + G1.Direction.ToLower() + ") and ("
                + G2.GSENumber + " not " + G2.Direction.ToLower() + ")";
            W.Cells[16, 2] = "a"; W.Cells[16, 3] = "b"; W.Cells[16, 4] = "c"; W.Cells[16, 5] = "d";
            W.get_Range("A4", "A5").Merge(Type.Missing);
            W.get_Range("C2", "D2").Merge(Type.Missing);

            W.get_Range("A4", "A5").NumberFormat = "@";
            W.get_Range("C2", "D2").NumberFormat = "@";
            W.get_Range("H4", "H4").NumberFormat = "0.00E+00";            
            W.get_Range("C4", "E6").NumberFormat = "#,##0";
            W.get_Range("C8", "D9").NumberFormat = "#,##0.00";
            W.get_Range("H5", "H7").NumberFormat = "#,##0.00";

            W.get_Range("C4", "D5").Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
            W.get_Range("C4", "D5").Borders.Weight = (int)Excel.XlBorderWeight.xlThin;
            W.get_Range("C8", "D9").Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
            W.get_Range("C8", "D9").Borders.Weight = (int)Excel.XlBorderWeight.xlThin;
            W.get_Range("B16", "E" + (16 + Math.Max(Math.Max(A.Count, B.Count), Math.Max(C.Count, D.Count)))).Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
            W.get_Range("B16", "E" + (16 + Math.Max(Math.Max(A.Count, B.Count), Math.Max(C.Count, D.Count)))).Borders.Weight = (int)Excel.XlBorderWeight.xlThin;
            
            W.get_Range("A1", "H1").EntireColumn.AutoFit();
            W.get_Range("A4", "B5").HorizontalAlignment = Excel.XlHAlign.xlHAlignRight;
            W.get_Range("A4", "B5").VerticalAlignment =
                Excel.XlVAlign.xlVAlignCenter;
            W.get_Range("C2", "D3").HorizontalAlignment =
                Excel.XlHAlign.xlHAlignCenter;
            W.get_Range("C2", "D3").VerticalAlignment =
                Excel.XlVAlign.xlVAlignCenter;
            W.get_Range("B16", "E16").HorizontalAlignment =
                Excel.XlHAlign.xlHAlignCenter;
            W.get_Range("B16", "E16").VerticalAlignment =
                Excel.XlVAlign.xlVAlignCenter;
            W.get_Range("B1", "E1").ColumnWidth = 12;
            W.Name = "Intersection";            
        }

        public static void Main(string[] Args)
        {            
            // Two dataset files are required and a key column name is optional; any other count
            // prints usage and exits.
            if (Args.Length != 2 &&
                Args.Length != 3)
            {
                Console.WriteLine("Usage: cu-dream GSE1.xls GSE2.xls [KeyColumn]");
                Console.WriteLine("Note that the last argument (KeyColumn) is optional.");
                Environment.Exit(0);
            }
            string KeyColumn = "";
            if (Args.Length == 3)
            {
                // Lower-cased because LoadAnnotation compares it with lower-cased headers.
                KeyColumn = Args[2].ToLower();
            }
            Console.WriteLine("**************************************************");
            Console.WriteLine("* Microarray Intersection Software               *");
            Console.WriteLine("*     Written by Alex Example                    *");
            Console.WriteLine("*                Department of Mathematics       *");
            Console.WriteLine("*                Example University              *");
            Console.WriteLine("*                Email: dev@univ.example         *");
            Console.WriteLine("**************************************************");
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                MyApp = new Excel.ApplicationClass();
            }
            catch
            {
                Console.WriteLine("Error: cannot connect to Microsoft Excel.");
                Environment.Exit(0);
            }
            // The code takes sheets 1 to 3, so the new workbook must have at least three
            // worksheets.
            MyBook = MyApp.Workbooks.Add(Type.Missing);
            MySheet1 = (Excel.Worksheet)MyBook.Worksheets[1];
            MySheet2 = (Excel.Worksheet)MyBook.Worksheets[2];
            MySheet3 = (Excel.Worksheet)MyBook.Worksheets[3];
                        
            bool HasError = false;
            try
            {                
                // Datasets are processed one after the other; any exception from either of them or
                // from Intersect skips the save below.
                G1 = new GSE(Args[0]);                                
                D1 = new Dictionary<string, List<Probe>>();                
                ProcessingMicroarrayData(G1, MySheet1, D1, KeyColumn);
                G2 = new GSE(Args[1]);
                D2 = new Dictionary<string, List<Probe>>();                
                ProcessingMicroarrayData(G2, MySheet2, D2, KeyColumn);
                Intersect(MySheet3);
            }
            catch (Exception E)
            {
                HasError = true;
                Console.WriteLine("The program has been terminated with an error.");
                Console.WriteLine(E.ToString());
            }
            finally
            {
                if (!HasError)
                {
                    Console.WriteLine("Saving file.");
                    // Inputs GSE1.xls and GSE2.xls give Intersect_GSE1_GSE2.xlsx in the working
                    // directory. Any file of that name is deleted first, so SaveAs writes a new
                    // one.
                    string FileName = "Intersect_" + G1.GSENumber + "_" + G2.GSENumber + ".xlsx";
                    System.IO.File.Delete(Directory.GetCurrentDirectory() + @"\" + FileName);
                    MyBook.SaveAs(Directory.GetCurrentDirectory() + @"\" + FileName, Excel.XlFileFormat.xlWorkbookDefault,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Excel.XlSaveAsAccessMode.xlExclusive,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                }
                // Runs on both paths: the book is closed without saving again, Excel quits, and
                // the COM references are released and collected so the program holds no references
                // to Excel.
                MyBook.Close(false, Type.Missing, Type.Missing);
                MyApp.Quit();
                if (System.Runtime.InteropServices.Marshal.IsComObject(MySheet1)) System.Runtime.InteropServices.Marshal.ReleaseComObject(MySheet1);
                if (System.Runtime.InteropServices.Marshal.IsComObject(MySheet2)) System.Runtime.InteropServices.Marshal.ReleaseComObject(MySheet2);
                if (System.Runtime.InteropServices.Marshal.IsComObject(MySheet3)) System.Runtime.InteropServices.Marshal.ReleaseComObject(MySheet3);
                if (System.Runtime.InteropServices.Marshal.IsComObject(MyBook)) System.Runtime.InteropServices.Marshal.ReleaseComObject(MyBook);
                if (System.Runtime.InteropServices.Marshal.IsComObject(MyApp)) System.Runtime.InteropServices.Marshal.ReleaseComObject(MyApp);                
                System.GC.Collect();
            }

            // The process ends with exit code 0 in every path.
            Environment.Exit(0);
        }
    }
}
