namespace IxviTec.Client
{
	/// <summary>
	/// The I2C bus of the master board; the value is sent as one byte.
	/// </summary>
	public enum I2CBus : byte
	{
		Bus0 = 0
	}
}
