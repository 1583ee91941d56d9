/*
 * SPI chip-select polarity byte: LowActive is 0 and HighActive is 1.
 */
using System;

namespace SIBInterfaceSP35
{
	[Serializable]
	public enum SpiChipSelectLevel : byte
	{
		LowActive = 0x00,
		HighActive = 0x01
	}
}
