namespace IxviTec.Server.Util
{
	/// <summary>
	/// Running CRC-16/CCITT (polynomial 0x1021, start value 0xFFFF, MSB first) over the bytes of a
	/// frame.
	/// </summary>
	internal class CrcCcitt
	{
		private int crc = 0xFFFF;

		public int Crc
		{
			get { return crc; }
		}

		public void ClearCrc()
		{
			crc = 0xFFFF;
		}

		public void UpdateCrc(byte value)
		{
			crc ^= value << 8;
			for (int bit = 0; bit < 8; bit++)
			{
				crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
			}
		}

		public void UpdateCrc(byte[] data)
		{
			foreach (byte value in data)
			{
				UpdateCrc(value);
			}
		}
	}
}
