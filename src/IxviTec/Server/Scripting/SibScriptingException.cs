using System;
using System.Runtime.Serialization;

namespace IxviTec.Server.Scripting
{
	/// <summary>
	/// A command sequence that cannot be parsed or run.
	/// </summary>
	[Serializable]
	public class SibScriptingException : Exception
	{
		public SibScriptingException(string message) : base(message)
		{
		}

		public SibScriptingException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected SibScriptingException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
