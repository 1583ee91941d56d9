/*
 * Master is 1 and Aux is 2; no member is zero, so default(MasterBoardPort) has no name.
 */
using System;

namespace IxviTec.Client
{
	[Serializable]
	public enum MasterBoardPort : int
	{
		Master = 1,
		Aux = 2
	}
}
