/*
 * Operation modes as bytes 0 to 3; their order differs from SP40_TargetMode, so casting between
 * the two changes the meaning.
 */
using System;

namespace SIBInterfaceSP35
{
	[Serializable]
	public enum OperationMode : byte
	{
		Test = 0,
		Debug = 1,
		Program = 2,
		Normal = 3
	}
}
