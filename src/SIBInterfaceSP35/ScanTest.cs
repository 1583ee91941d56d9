/*
 * Flags where NoScan aliases Normal at zero, and ModeDependent and ScanTest take bits 0 and 1.
 */
using System;

namespace SIBInterfaceSP35
{
	[Serializable]
	[Flags]
	public enum ScanTest : byte
	{
		Normal			= 0x00,
		NoScan			= Normal,
		ModeDependent	= 0x01,
		ScanTest		= 0x02
	}
}
