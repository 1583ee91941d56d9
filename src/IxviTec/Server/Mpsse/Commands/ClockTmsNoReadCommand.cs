/*
 * Builds a three-byte request that clocks TMS bits together with one TDI bit and reads nothing
 * back; TxByteCount and RxByteCount match that.
 */
using System.IO;

namespace IxviTec.Server.Mpsse.Commands
{
	public class ClockTmsNoReadCommand : MpsseCommand
	{
		private int bitCount;
		private int tmsValue;
		private int txValue;
		private ClockEdge txEdge;
		private BitOrder bitOrder;

		public ClockTmsNoReadCommand(int bitCount, int tmsValue, int txValue, ClockEdge txEdge, BitOrder bitOrder)
		{
			this.bitCount = bitCount;
			this.tmsValue = tmsValue;
			this.txValue = txValue;
			this.txEdge = txEdge;
			this.bitOrder = bitOrder;
		}

		public int BitCount
		{
			get { return bitCount; }
		}

		public int TmsValue
		{
			get { return tmsValue; }
		}

		public int TxValue
		{
			get { return txValue; }
		}

		public ClockEdge TxEdge
		{
			get { return txEdge; }
		}

		public BitOrder BitOrder
		{
			get { return bitOrder; }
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
			// Starts at 0x42, adds 0x01 for a negative edge and 0x08 for LSB first.
			int opCode = 0x42;

			if (txEdge == ClockEdge.Negative)
			{
				opCode |= 0x01;
			}

			if (bitOrder == BitOrder.Lsb)
			{
				opCode |= 0x08;
			}

			s.WriteByte((byte) opCode);
			// Count minus one, so 5 bits are sent as 4; a bitCount of 0 wraps to 0xFF.
			s.WriteByte((byte) (bitCount - 1));
			// The TDI bit lands in bit 7 and the TMS bits fill the low bits: txValue 1 with
			// tmsValue 0x03 gives 0x83. Only bit 0 of txValue survives the byte cast, and tmsValue
			// must stay below 0x80 to leave bit 7 alone.
			s.WriteByte((byte) ((txValue << 7) | tmsValue));
		}

		protected internal override void DeserializeResponse(Stream s)
		{
			// No-op.
		}

		public override string ToString()
		{
			return string.Format("[Clock TMS no Read: TxEdge={0};BitCount={1};TDI={2};TMS={3:X2}]", txEdge, bitCount, txValue,
												tmsValue);
		}
	}
}
