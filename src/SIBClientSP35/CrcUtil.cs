namespace SIBClientSP35
{
	/// <summary>
	/// A utility class to calculate CRC
	/// </summary>
	internal class CrcUtil
	{
		private const uint CRC_GENERATOR_POLYNOMIAL = 0x1021;
		private const uint BIT_0 = 0x0001;

		private CrcUtil()
		{
		}

		/// <summary>
		/// CRC calculation
		/// </summary>
		/// <param name="crcDataArray">Data for which CRC needs to be calculated</param>
		/// <param name="numOfBytes">Number of bytes for which CRC needs to be calculated</param>
		/// <returns>16 bit CRC</returns>
		public static uint CalculateCrc(byte[] crcDataArray, int numOfBytes)
		{
			int i, j;
			byte temp, temp2;
			// The register starts at 0xFFFF, so zero bytes return 0xFFFF.
			uint crcReg = 0xFFFF;

			// numOfBytes must not exceed the array length, or indexing throws.
			for (i = 0; i < numOfBytes; i++)
			{
				temp = crcDataArray[i];
				for (j = 0; j < 8; j++)
				{
					temp2 = (byte)((temp & 0x80));
					if ((crcReg & 0x8000) != 0)
					{
						temp2 ^= 0x80;
					}
					// Shifting a uint leaves bits above bit 15, and the return value is never
					// masked to 16 bits.
					crcReg = crcReg << 1;
					if (temp2 != 0)
					{
						// Feedback applies the polynomial and also sets bit 0.
						crcReg = (crcReg ^ CRC_GENERATOR_POLYNOMIAL) | BIT_0;
					}
					temp = (byte)(temp << 1);
				}
			}
			return crcReg;
		}
	}
}
