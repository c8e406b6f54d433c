using System;
using System.Collections.Generic;
using System.Linq;
using MSExcel = Microsoft.Office.Interop.Excel;

namespace MicroarrayIntersection
{
	/// <summary>
	/// Settings for one study, read from the first sheet of a spreadsheet in the current directory,
	/// or from a .txt parameter file (GSE.TextFile.cs).
	/// The constructor throws if the file is missing or either sample group is invalid.
	/// </summary>
	partial class GSE
	{
		/*** Fields ***/

		public string GSENumber;
		public string SeriesMatrixFile;
		public string AnnotationFile;
		public string Tail;
		public string Type;
		public string Direction;
		public double Threshold;
		public List<string> ExperimentalGroup;
		public List<string> ControlGroup;
		public Dictionary<string, string> AnnoDict;
		public Dictionary<string, int> SubDict;
		public int NumOfProbes;

		/*** Constructors ***/
		public GSE(string Filename)
		{
			if (!System.IO.File.Exists(System.IO.Directory.GetCurrentDirectory() + "\\" + Filename))
			{
				Console.WriteLine("Error: configuration file >" + Filename + "< is not found.");
				throw new Exception();
			}

			Console.WriteLine("Loading GSE from file >" + Filename + "<.");

			// Change culture to prevent exceptions when reading floats or numbers using . instead of , as decimal point
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");

			if (Filename.ToLower().EndsWith(".txt"))
			{
				ReadTextFile(Filename);
			}
			else
			{
				// Define variables
				MSExcel.Application App = new MSExcel.ApplicationClass();
				MSExcel.Workbook Workbook = App.Workbooks.Open(System.IO.Directory.GetCurrentDirectory() + "\\" + Filename, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
				MSExcel.Worksheet Sheet = (MSExcel.Worksheet)Workbook.Worksheets[1];
						
				/*** Read super-level settings ***/

				// GSE number
				if (Filename.ToLower().EndsWith(".xls"))
				{
					GSENumber = Filename.Substring(0, Filename.Length - 4);
				}

				else
				{
					GSENumber = Filename;
				}

				// Series matrix file
				SeriesMatrixFile = Convert.ToString(((MSExcel.Range)Sheet.Cells[3, 2]).Text);

				// Annotation file
				AnnotationFile = Convert.ToString(((MSExcel.Range)Sheet.Cells[4, 2]).Text); 

				// T-test tail
				Tail = Convert.ToString(((MSExcel.Range)Sheet.Cells[5, 2]).Text);
			
				// T-test type
				Type = Convert.ToString(((MSExcel.Range)Sheet.Cells[6, 2]).Text);

				// Regulation direction
				Direction = Convert.ToString(((MSExcel.Range)Sheet.Cells[7, 2]).Text);

				// P-Value threshold
				Threshold = Convert.ToDouble(Convert.ToString(((MSExcel.Range)Sheet.Cells[8, 2]).Text));

				/*** Add experiment and control groups ***/

				NumOfProbes = 0;

				// Expermental subjects
				ExperimentalGroup = new List<string>();

				int I = 0;
				string Sample;

				while (true)
				{
					// Read sample, break if empty, otherwise add to list
					Sample = Convert.ToString(((MSExcel.Range)Sheet.Cells[13 + I, 1]).Text);

					if (Sample == "")
					{
						break;
					}

					ExperimentalGroup.Add(Sample.Trim());
					I++;
				}

				// Control subjects
				ControlGroup = new List<string>();
				int J = 0;

				while (true)
				{
					// Read sample, break if empty, otherwise add to list
					Sample = Convert.ToString(((MSExcel.Range)Sheet.Cells[13 + J, 3]).Text);

					if (Sample == "")
					{
						break;
					}

					ControlGroup.Add(Sample.Trim());
					J++;
				}

				// Close file
				Workbook.Close(true, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
				App.Quit();

				// Clean-up
				if (System.Runtime.InteropServices.Marshal.IsComObject(Sheet)) System.Runtime.InteropServices.Marshal.ReleaseComObject(Sheet);
				if (System.Runtime.InteropServices.Marshal.IsComObject(Workbook)) System.Runtime.InteropServices.Marshal.ReleaseComObject(Workbook);
				if (System.Runtime.InteropServices.Marshal.IsComObject(App)) System.Runtime.InteropServices.Marshal.ReleaseComObject(App);
				GC.Collect();
			}

			/*** Check for equal sized subject lists within GSE object ***/
			if (Type == "Paired" && ExperimentalGroup.Count != ControlGroup.Count)
			{
				Console.WriteLine("Error: experimental and control groups are not the same size.");
				throw new Exception();
			}

			/*** Check for minimal number of subjects within GSE object ***/
			if (ExperimentalGroup.Count < 2 || ControlGroup.Count < 2)
			{
				Console.WriteLine("Error: experimental or control groups contain less than two subjects.");
				throw new Exception();
			}
		}
	}
}
