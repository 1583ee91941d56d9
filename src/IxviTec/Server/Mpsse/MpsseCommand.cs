using System;
using System.IO;

namespace IxviTec.Server.Mpsse
{
	/// <remarks>
	/// Base class for executable MPSSE commands which act as serializer and deserializer
	/// for fast MPSSE command execution on Mpsse interface.
	/// </remarks>
    public abstract class MpsseCommand
	{
		protected internal const byte MPSSE_WRITE_NEG = 0x01;
		protected internal const byte MPSSE_BITMODE = 0x02;
		protected internal const byte MPSSE_READ_NEG = 0x04;
		protected internal const byte MPSSE_LSB = 0x08;
		protected internal const byte MPSSE_DO_WRITE = 0x10;
		protected internal const byte MPSSE_DO_READ = 0x20;
		protected internal const byte MPSSE_WRITE_TMS = 0x40;
		
		protected internal const byte SET_BITS_LOW = 0x80;
		protected internal const byte SET_BITS_HIGH = 0x82;
		protected internal const byte GET_BITS_LOW = 0x81;
		protected internal const byte GET_BITS_HIGH = 0x83;
		
		protected internal const byte LOOPBACK_START = 0x84;
		protected internal const byte LOOPBACK_END = 0x85;
		
		/// <summary>
		/// A clock divisor command. The interface appends a SEND_IMMEDIATE byte after every batch
		/// so that responses are returned without waiting.
		/// </summary>
		protected internal const byte TCK_DIVISOR = 0x86;

		protected internal const byte SEND_IMMEDIATE = 0x87;

		public MpsseCommand()
		{
		}
		
		/// <summary>
		/// Gets value returned by the command execution. 
		/// </summary>
		/// <remarks>
		/// The type of object depends on the type of command.
		/// </remarks>
		/// <returns>Object which contains command return value.</returns>
		public abstract object ReturnValue
		{
			get;
		}

		/// <summary>
		/// Gets number of bytes to be read on deserialization.
		/// </summary>
		/// <returns>Number of bytes read at deserialization (ResponseCommand).</returns>
		protected internal abstract int RxByteCount
		{
			get;
		}

        /// <summary>
        /// Gets number of bytes to be written on serialization.
        /// </summary>
        /// <returns>Number of bytes written at serialization (RequestCommand).</returns>
		protected internal abstract int TxByteCount
		{
			get;
		}

		/// <summary>
		/// Writes request command or sub command to specific stream.
		/// </summary>
		/// <remarks>
		/// Writes the request content to the existing stream instance.
		/// </remarks>
		/// <param name="s">Output stream.</param>
		protected internal abstract void SerializeRequest(Stream s);

		/// <summary>
		/// Reads response command or sub command from specific stream.
		/// </summary>
		/// <remarks>
		/// Reads the response content from the existing stream instance.
        /// The way how to handle return values is defined be concrete implementations.
		/// </remarks>
		/// <param name="s">Input stream.</param>
		protected internal abstract void DeserializeResponse(Stream s);
    }
}
