/*
 * Loads one dataset's settings from a text file into this GSE: the series-matrix and annotation
 * file names, the experimental and control subjects, the t-test tail, the direction and p-value
 * threshold, and the t-test type. The dataset number comes from the file name, e.g. "GSE1.xls"
 * gives "GSE1".
 */
using System;
using System.Collections.Generic;

namespace MicroarrayIntersection
{
    partial class GSE
    {
        public string Line;
        /// <summary>
        /// Scratch buffer reused for every record; after a successful read it holds the last
        /// record's values.
        /// </summary>
        public string[] Values;
        public IList<string> Headers;

        private void ReadTextFile(string FileName)
        {
            try
            {
                // The name is resolved against the working directory with a backslash separator.
                FileName = System.IO.Directory.GetCurrentDirectory() + "\\" + FileName;
                this.GSENumber = System.IO.Path.GetFileNameWithoutExtension(FileName);
                // Each call with the next index, 2 through 6, yields one record. A record with too
                // few fields throws an index error, which the outer catch reports as an unreadable
                // file.
                this.Values = File.GetValuesFromLine(FileName, 1, 2);
                this.SeriesMatrixFile = this.Values[0];
                this.AnnotationFile = this.Values[1];                
                this.Values = File.GetValuesFromLine(FileName, 1, 3);
                this.ExperimentalGroup = new List<string>();
                for (int i = 0; i < this.Values.Length; i++)
                {
                    this.ExperimentalGroup.Add(this.Values[i]);
                }
                this.Values = File.GetValuesFromLine(FileName, 1, 4);
                this.ControlGroup = new List<string>();
                for (int i = 0; i < this.Values.Length; i++)
                {
                    this.ControlGroup.Add(this.Values[i]);
                }                                
                this.Values = File.GetValuesFromLine(FileName, 1, 5);
                this.Tail = this.Values[0];
                this.Direction = this.Values[1];
                try
                {
                    Threshold = Convert.ToDouble(this.Values[2]);
                }
                catch
                {
                    // The exception thrown here is caught by the outer catch, so a bad threshold
                    // prints both messages before the final rethrow.
                    Console.WriteLine("Error: threshold of " + GSENumber + " is not correct.");
                    throw new Exception();                    
                }
                this.Values = File.GetValuesFromLine(FileName, 1, 6);
                this.Type = this.Values[0];
            }
            catch
            {
                Console.WriteLine("Error: cannot read input file " + FileName);
                throw new Exception();   
            }
        }
    }
}
