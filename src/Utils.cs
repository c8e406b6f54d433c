using System;

namespace MicroarrayIntersection
{
	class Utils
	{
		/// <summary>
		/// Accepts 1 to 256 only. Above that the first-letter index would pass 'Z' and the result
		/// would need three letters.
		/// </summary>
		public static string ColumnLetter(int n)
		{
			if (n < 1 || n > 256)
			{
				throw new Exception();
			}

			// Create an array containing letters
			char[] Letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();

			// If before column Z, no need to recursion, simply return the letter
			if (n <= 26)
			{
				return Letters[n - 1].ToString();
			}

			else
			{
				// Determine how many >= Z
				int NLetters = (n - 1) / 26 - 1;

				// Determine what is the first letter
				string FirstLetter = Letters[NLetters].ToString();

				// Determine what is the last letter. Don't recurse to prevent overflow
				int LastLetter = ((n - 1) % 26);

				// Return
				return FirstLetter + Letters[LastLetter].ToString();
			}
		}
	}
}
