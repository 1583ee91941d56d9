/*
 * Builds a three-byte request that clocks data bits out from one byte of txValue and expects no
 * reply, so DeserializeResponse reads nothing.
 */
using System.IO;

namespace IxviTec.Server.Mpsse.Commands
{
	public class ClockDataBitsOutCommand : MpsseCommand
	{
		private int bitCount;
		private int txValue;
		private ClockEdge txEdge;
		private BitOrder bitOrder;

		public ClockDataBitsOutCommand(int bitCount, int txValue, ClockEdge txEdge, BitOrder bitOrder)
		{
			this.bitCount = bitCount;
			this.txValue = txValue;
			this.txEdge = txEdge;
			this.bitOrder = bitOrder;
		}

		public int BitCount
		{
			get { return bitCount; }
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
			// Matches the three bytes that SerializeRequest writes.
			get { return 3; }
		}

		public override object ReturnValue
		{
			get { return null; }
		}

		protected internal override void SerializeRequest(Stream s)
		{
			// Starts at 0x12, adds 0x01 for a negative transmit edge and 0x08 for LSB first;
			// Negative with Lsb gives 0x1B.
			int opCode = 0x12;

			if (txEdge == ClockEdge.Negative)
			{
				opCode |= 0x01;
			}

			if (bitOrder == BitOrder.Lsb)
			{
				opCode |= 0x08;
			}

			s.WriteByte((byte) opCode);
			// Sent as the count minus one, so 8 bits become 7. A bitCount of 0 wraps to 0xFF in
			// the byte cast.
			s.WriteByte((byte) (bitCount - 1));
			// Only the low eight bits of txValue are sent.
			s.WriteByte((byte) txValue);
		}

		protected internal override void DeserializeResponse(Stream s)
		{
			// No-op;
		}

		public override string ToString()
		{
			return string.Format("[Clock Data Bits Out: BitOrder={0};TxEdge={1};BitCount={2};TDI={3:X2}]",
												bitOrder, txEdge, bitCount, txValue);
		}
	}
}
