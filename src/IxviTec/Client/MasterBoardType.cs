/*
 * Integer master board kinds, with Unknown as the last value, 3.
 */
using System;

namespace IxviTec.Client
{
	[Serializable]
	public enum MasterBoardType : int
	{
		Tdk = 0,
		Sib = 1,
		Uwlink = 2,
		Unknown = 3
	}
}
