namespace IxviTec.Server.Mpsse
{
	/// <summary>
	/// The order in which MPSSE shifts the bits of a byte; Lsb and LsbFirst are the same.
	/// </summary>
	public enum BitOrder
	{
		Msb,
		Lsb,
		LsbFirst = Lsb
	}
}
