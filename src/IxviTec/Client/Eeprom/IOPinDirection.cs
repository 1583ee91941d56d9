/*
 * Byte pin-direction states; Unknown is zero and each other state takes one distinct bit, 1
 * through 16.
 */
using System;

namespace IxviTec.Client.Eeprom
{
	[Serializable]
	public enum IOPinDirection : byte
	{
		Unknown = 0,
		Output0 = 1,
		Output1 = 2,
		OutputL = 4,
		OutputH = 8,
		HiZ = 16
	}
}
