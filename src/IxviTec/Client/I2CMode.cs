namespace IxviTec.Client
{
	/// <summary>
	/// The bus condition an I2C condition command generates; the value is sent as one byte.
	/// </summary>
	public enum I2CMode : byte
	{
		Start = 0,
		Restart = 1,
		Stop = 2
	}
}
