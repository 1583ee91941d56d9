/*
 * Sends one GET_BITS_LOW byte and stores the single reply byte as rxValue, which is also returned
 * as ReturnValue.
 */
using System.IO;

namespace IxviTec.Server.Mpsse.Commands
{
	public class ReadBitsLowCommand : MpsseCommand
	{
		private int rxValue = 0;

		public ReadBitsLowCommand()
		{
		}

		public int RxValue
		{
			get { return rxValue; }
		}

		protected internal override int RxByteCount
		{
			get { return 1; }
		}

		protected internal override int TxByteCount
		{
			get { return 1; }
		}

		public override object ReturnValue
		{
			get { return rxValue; }
		}

		protected internal override void SerializeRequest(Stream s)
		{
			s.WriteByte(GET_BITS_LOW);
		}

		protected internal override void DeserializeResponse(Stream s)
		{
			// ReadByte returns -1 at the end of the stream, so rxValue can be -1 as well as 0 to
			// 255.
			rxValue = s.ReadByte();
		}

		public override string ToString()
		{
			return string.Format("[Read Bits Low: value={0:X2}]", ReturnValue);
		}
	}
}
