/*
 * SPI clock edge byte; ActiveOnFallingEdge is 0x02, in bit 1, not 0x01.
 */
using System;

namespace SIBInterfaceSP35
{
	[Serializable]
	public enum SpiClockPhase : byte
	{
		ActiveOnRisingEdge = 0x00,
		ActiveOnFallingEdge = 0x02
	}
}
