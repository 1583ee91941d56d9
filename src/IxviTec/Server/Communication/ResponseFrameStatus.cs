namespace IxviTec.Server.Communication
{
	/// <summary>
	/// The status byte of a response frame.
	/// </summary>
	public enum ResponseFrameStatus : byte
	{
		Ack = 0x06,
		Nak = 0x15,
		Esc = 0x1B
	}
}
