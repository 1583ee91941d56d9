/*
 * Byte choice between no inversion (0) and inversion (1), passed to the checkerboard flash reads
 * and writes.
 */
using System;

namespace SIBInterfaceSP35
{
	[Serializable]
	public enum InversionSelection : byte
	{
		NoInversion = 0x00,
		Inversion = 0x01
	}
}
