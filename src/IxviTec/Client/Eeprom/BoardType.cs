/*
 * Byte codes for master, family and module boards, with Unknown set to 255.
 */
using System;

namespace IxviTec.Client.Eeprom
{
	[Serializable]
	public enum BoardType : byte
	{
		MasterBoard = 0,
		FamilyBoard = 1,
		ModuleBoard = 2,
		Unknown = 255
	}
}
