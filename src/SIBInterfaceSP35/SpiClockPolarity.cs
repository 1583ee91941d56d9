/*
 * SPI clock polarity byte; HighToLow is 0x01 in bit 0, while phase uses bit 1.
 */
using System;

namespace SIBInterfaceSP35
{
	[Serializable]
	public enum SpiClockPolarity : byte
	{
		LowToHigh = 0x00,
		HighToLow = 0x01
	}
}
