namespace MicroarrayIntersection
{
	/// <summary>
	/// Result for one probe: its identifier, regulation direction, p-value and uniqueness flag.
	/// IsUnique is true when its gene-symbol cell held exactly one symbol, so a probe mapped to
	/// several genes is shared by each of their lists.
	/// </summary>
	class Probe
	{
		/*** Fields ***/
		public string ProbeID;
		public string Direction; // Up, Down, Nt
		public double PValue;
		public bool IsUnique;

		/*** Constructors ***/

		// Constructor which take multiple arguments
		public Probe(string ProbeID, string Direction, double PValue, bool IsUnique)
		{
			this.ProbeID = ProbeID;
			this.Direction = Direction;
			this.PValue = PValue;
			this.IsUnique = IsUnique;
		}
	}
}
