/*
 * Writes SET_BITS_LOW followed by one value byte and one direction byte, and expects no reply.
 */
using System.IO;

namespace IxviTec.Server.Mpsse.Commands
{
	public class SetBitsLowCommand : MpsseCommand
	{
		private int direction;
		private int value;

		public SetBitsLowCommand(int direction, int value)
		{
			this.direction = direction;
			this.value = value;
		}

		public int Direction
		{
			get { return direction; }
		}

		public int Value
		{
			get { return value; }
		}

		protected internal override int RxByteCount
		{
			get { return 0; }
		}

		protected internal override int TxByteCount
		{
			get { return 3; }
		}

		public override object ReturnValue
		{
			get { return null; }
		}

		protected internal override void SerializeRequest(Stream s)
		{
			s.WriteByte(SET_BITS_LOW);
			// Value is sent before direction, each cut to its low byte, so 0x1FF is sent as 0xFF.
			s.WriteByte((byte) value);
			s.WriteByte((byte) direction);
		}

		protected internal override void DeserializeResponse(Stream s)
		{
			// No-op.
		}

		public override string ToString()
		{
			return string.Format("[Set Bits Low: direction={0:X2};value={1:X2}]", direction, value);
		}
	}
}
