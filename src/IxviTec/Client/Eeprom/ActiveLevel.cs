/*
 * Byte-backed signal level: Low is 0, High is 1 and Unknown is 255.
 */
using System;

namespace IxviTec.Client.Eeprom
{
	[Serializable]
	public enum ActiveLevel : byte
	{
		Unknown = 255,
		Low = 0,
		High = 1
	}
}
