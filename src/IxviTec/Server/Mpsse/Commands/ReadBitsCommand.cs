/*
 * Sends two one-byte read requests, high then low, and joins the two reply bytes into one 16-bit
 * value, which is also the ReturnValue.
 */
using System.IO;

namespace IxviTec.Server.Mpsse.Commands
{
	public class ReadBitsCommand : MpsseCommand
	{
		private int rxValue = 0;

		public ReadBitsCommand()
		{
		}

		public int RxValue
		{
			get { return rxValue; }
		}

		protected internal override int RxByteCount
		{
			get { return 2; }
		}

		protected internal override int TxByteCount
		{
			get { return 2; }
		}

		public override object ReturnValue
		{
			get { return rxValue; }
		}

		protected internal override void SerializeRequest(Stream s)
		{
			s.WriteByte(GET_BITS_HIGH);
			s.WriteByte(GET_BITS_LOW);
		}

		protected internal override void DeserializeResponse(Stream s)
		{
			// Replies come back in request order, so the first byte is the high one: 0x12 then
			// 0x34 give 0x1234.
			rxValue = s.ReadByte() << 8;
			rxValue |= s.ReadByte();
		}

		public override string ToString()
		{
			return string.Format("[Read Bits: value={0:X4}]", ReturnValue);
		}
	}
}
