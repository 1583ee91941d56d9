/*
 * Turns a requested frequency into a 16-bit divisor and writes it after TCK_DIVISOR, with no reply
 * expected.
 */
using System.IO;

namespace IxviTec.Server.Mpsse.Commands
{
	public class SetClockDivisorCommand : MpsseCommand
	{
		private double frequency;

		public SetClockDivisorCommand(double frequency)
		{
			this.frequency = frequency;
		}

		public double Frequency
		{
			get { return frequency; }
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
			// The divisor is 6000000 divided by the frequency, truncated, minus one: 1000000 Hz
			// gives 5, and 700000 Hz gives 8.57, truncated to 8, then 7. Above 6000000 Hz the
			// result is -1, which is sent as 0xFF 0xFF.
			int i = (int) (6000000.0/frequency) - 1;
			s.WriteByte(TCK_DIVISOR);
			// Low byte first, then high byte.
			s.WriteByte((byte) (i & 0xFF));
			s.WriteByte((byte) ((i >> 8) & 0xFF));
		}

		protected internal override void DeserializeResponse(Stream s)
		{
			// No-op.
		}

		public override string ToString()
		{
			return string.Format("[Set Clk Divisor: HZ={0}]", frequency);
		}
	}
}
