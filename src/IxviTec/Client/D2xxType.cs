/*
 * Integer codes for device chip types; no member has value 3, and Unknown is 255.
 */
using System;

namespace IxviTec.Client
{
	[Serializable]
	public enum D2xxType : int
	{
		Device_232BM = 0,
		Device_232AM = 1,
		Device_100AX = 2,
		Device_2232C = 4,
		Unknown = 255
	}
}
