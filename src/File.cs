using System;
using System.Collections.Generic;

namespace MicroarrayIntersection
{
    class File
    {
        /// <summary>
        /// Returns the tab-separated cells of line LineNumber (counted from 1) of the file, from
        /// cell StartIndex on, trimmed and without empty cells. Cell 0 is the line's label. A
        /// missing file or line throws.
        /// </summary>
        public static string[] GetValuesFromLine(string FileName, int StartIndex, int LineNumber)
        {
            string[] Lines = System.IO.File.ReadAllLines(FileName);
            if (LineNumber < 1 || LineNumber > Lines.Length)
            {
                throw new Exception();
            }
            List<string> Values = new List<string>();
            string[] Cells = Lines[LineNumber - 1].Split('\t');
            for (int i = StartIndex; i < Cells.Length; i++)
            {
                if (Cells[i].Trim() != "")
                {
                    Values.Add(Cells[i].Trim());
                }
            }
            return Values.ToArray();
        }
    }
}
