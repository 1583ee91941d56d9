/*
 * Flags for pins PP0, PP1 and PP2 in bits 0 to 2; None is zero.
 */
using System;

namespace SIBInterfaceSP35
{
	[Serializable]
	[Flags]
	public enum PortDirection : byte
	{
		None = 0x00,

		PP0 = 0x01,
		PP1 = 0x02,
		PP2 = 0x04
	}
}
