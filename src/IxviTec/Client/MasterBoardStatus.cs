/*
 * Master board states from NotInitialized at 0, which is also the default, through Ok at 6.
 */
using System;

namespace IxviTec.Client
{
	[Serializable]
	public enum MasterBoardStatus : int
	{
		NotInitialized = 0,
		Initializing = 1,
		NotResponding = 2,
		Reconfiguring = 3,
		DeviceInitializationFailed = 4,
		Closed = 5,
		Ok = 6
	}
}
