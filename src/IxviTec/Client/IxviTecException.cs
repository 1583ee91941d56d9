using System;
using System.Runtime.Serialization;

namespace IxviTec.Client
{
	/// <summary>
	/// The error the board library reports; serializable, because it crosses remoting.
	/// </summary>
	[Serializable]
	public class IxviTecException : Exception
	{
		public IxviTecException(string message) : base(message)
		{
		}

		protected IxviTecException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
