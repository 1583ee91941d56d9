/*
 * Measurement status flags that combine bitwise; OK is zero, 0x10 has no name, and Undefined sets
 * all eight bits.
 */
using System;

namespace SIBInterfaceSP35
{
	[Serializable]
	[Flags]
	public enum StatusCode : byte
	{
		OK = 0x00,
		Underflow = 0x01,
		Overflow = 0x02,
		WireBond = 0x04,
		DiagnosticResistor = 0x08,
		InputError = 0x20,
		Undefined = 0xFF
	}
}
