/*
 * Builds the same TMS-plus-TDI request as the no-read variant, adding a receive edge, and reads
 * one reply byte. DeserializeResponse stores that byte, adjusted for bit order, in rxValue, which
 * is also returned as ReturnValue.
 */
using System.IO;

namespace IxviTec.Server.Mpsse.Commands
{
	public class ClockTmsWithReadCommand : MpsseCommand
	{
		private int bitCount;
		private int tmsValue;
		private int txValue;
		/// <summary>
		/// Stays 0 until DeserializeResponse runs.
		/// </summary>
		private int rxValue = 0x00;
		private ClockEdge txEdge;
		private ClockEdge rxEdge;
		private BitOrder bitOrder;

		public ClockTmsWithReadCommand(int bitCount, int tmsValue, int txValue, ClockEdge txEdge, ClockEdge rxEdge,
																	 BitOrder bitOrder)
		{
			this.bitCount = bitCount;
			this.tmsValue = tmsValue;
			this.txValue = txValue;
			this.txEdge = txEdge;
			this.rxEdge = rxEdge;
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

		public int RxValue
		{
			get { return rxValue; }
		}

		public ClockEdge TxEdge
		{
			get { return txEdge; }
		}

		public ClockEdge RxEdge
		{
			get { return rxEdge; }
		}

		protected internal override int RxByteCount
		{
			get { return 1; }
		}

		protected internal override int TxByteCount
		{
			get { return 3; }
		}

		public override object ReturnValue
		{
			get { return rxValue; }
		}

		protected internal override void SerializeRequest(Stream s)
		{
			// Starts at 0x62, adds 0x01 for a negative transmit edge, 0x04 for a negative receive
			// edge and 0x08 for LSB first.
			int opCode = 0x62;

			if (txEdge == ClockEdge.Negative)
			{
				opCode |= 0x01;
			}

			if (rxEdge == ClockEdge.Negative)
			{
				opCode |= 0x04;
			}

			if (bitOrder == BitOrder.Lsb)
			{
				opCode |= 0x08;
			}

			s.WriteByte((byte) opCode);
			s.WriteByte((byte) (bitCount - 1));
			// Same packing as the no-read command: TDI in bit 7 and TMS in the low bits.
			s.WriteByte((byte) ((txValue << 7) | tmsValue));
		}

		protected internal override void DeserializeResponse(Stream s)
		{
			// ReadByte returns -1 at the end of the stream, and that value is stored as is.
			rxValue = s.ReadByte();

			if (bitOrder == BitOrder.Lsb)
			{
				// For LSB first, the top bitCount bits of the reply are shifted down to bit 0:
				// bitCount 3 and a reply of 0xE0 give 0xE0 >> 5 = 0x07. For MSB first, the byte is
				// kept as read.
				rxValue = rxValue >> (8 - bitCount);
			}
		}

		public override string ToString()
		{
			return string.Format("[Clock TMS with Read: TxEdge={0};RxEdge={1};BitCount={2};TDI={3};TMS={4:X2};TDO={5:X2}]",
												txEdge, rxEdge, bitCount, txValue, tmsValue, rxValue);
		}
	}
}
