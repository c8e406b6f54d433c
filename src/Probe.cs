namespace MicroarrayIntersection
{
	/// <summary>
	/// Result for one probe: its identifier, regulation direction, p-value and uniqueness flag.
	/// </summary>
	class Probe
	{
		/*** Fields ***/
		public string ProbeID;
		public string Direction;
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
