/*
 * Splits a 16-bit value and direction into two three-byte set commands, high half first, and
 * expects no reply.
 */
using System.IO;

namespace IxviTec.Server.Mpsse.Commands
{
	public class SetBitsCommand : MpsseCommand
	{
		private int direction;
		private int value;

		public SetBitsCommand(int direction, int value)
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
			// Two commands of three bytes each.
			get { return 6; }
		}

		public override object ReturnValue
		{
			get { return null; }
		}

		protected internal override void SerializeRequest(Stream s)
		{
			// Each command sends value before direction. With value 0x1234 and direction 0xFF00,
			// the bytes are 0x12 and 0xFF after SET_BITS_HIGH, then 0x34 and 0x00 after
			// SET_BITS_LOW.
			s.WriteByte(SET_BITS_HIGH);
			s.WriteByte((byte) ((value >> 8) & 0xFF));
			s.WriteByte((byte) ((direction >> 8) & 0xFF));

			s.WriteByte(SET_BITS_LOW);
			s.WriteByte((byte) (value & 0xFF));
			s.WriteByte((byte) (direction & 0xFF));
		}

		protected internal override void DeserializeResponse(Stream s)
		{
			// No-op.
		}

		public override string ToString()
		{
			return string.Format("[Set Bits: direction={0:X4};value={1:X4}]", direction, value);
		}
	}
}
