namespace IxviTec.Server.Mpsse
{
	/// <summary>
	/// The clock edge on which MPSSE data is written or read.
	/// </summary>
	public enum ClockEdge
	{
		Positive,
		Negative
	}
}
