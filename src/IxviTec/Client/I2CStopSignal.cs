namespace IxviTec.Client
{
	/// <summary>
	/// How an I2C read ends; the value is sent as one byte.
	/// </summary>
	public enum I2CStopSignal : byte
	{
		UseStopCondition = 1
	}
}
