/*
 * Integer error codes; Unknown and UnknownCommand share 0 and so compare equal, and no member has
 * value 2.
 */
using System;

namespace IxviTec.Client
{
	[Serializable]
	public enum ErrorCode : int
	{
		Unknown = 0,
		UnknownCommand = 0,
		CrcError = 1,
		TooManyDataSend = 3,
		TooFewDataSend = 4,
		InvalidEscapeSequence = 5
	}
}
