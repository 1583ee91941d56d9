/*
 * Builds a request that clocks byteCount bytes in, then copies the reply into rxBuffer at
 * rxBufferOffset. RxByteCount tells the caller how many reply bytes belong to this command, and
 * DeserializeResponse must be given the stream positioned at those bytes.
 */
using System;
using System.IO;

namespace IxviTec.Server.Mpsse.Commands
{
	public class ClockDataBytesInCommand : MpsseCommand
	{
		private byte[] rxBuffer;
		private int rxBufferOffset;
		private int byteCount;
		private ClockEdge rxEdge;
		private BitOrder bitOrder;

		public ClockDataBytesInCommand(byte[] rxBuffer, int rxBufferOffset, int byteCount, ClockEdge rxEdge,
																	 BitOrder bitOrder)
		{
			this.rxBuffer = rxBuffer;
			this.rxBufferOffset = rxBufferOffset;
			this.byteCount = byteCount;
			this.rxEdge = rxEdge;
			this.bitOrder = bitOrder;
		}

		public byte[] RxBuffer
		{
			get { return rxBuffer; }
		}

		public int RxBufferOffset
		{
			get { return rxBufferOffset; }
		}

		public int ByteCount
		{
			get { return byteCount; }
		}

		public ClockEdge RxEdge
		{
			get { return rxEdge; }
		}

		public BitOrder BitOrder
		{
			get { return bitOrder; }
		}

		protected internal override int RxByteCount
		{
			// Reply size equals the requested byte count, while the request itself is always three
			// bytes.
			get { return byteCount; }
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
			// Starts at 0x20, adds 0x04 for a negative receive edge and 0x08 for LSB first;
			// Negative with Lsb gives 0x2C.
			int opCode = 0x20;

			if (rxEdge == ClockEdge.Negative)
			{
				opCode |= 0x04;
			}

			if (bitOrder == BitOrder.Lsb)
			{
				opCode |= 0x08;
			}

			s.WriteByte((byte) opCode);
			// The length is byteCount minus one as a little-endian 16-bit value: 300 gives 299 =
			// 0x012B, written as 0x2B then 0x01. A byteCount from 1 to 65536 fits.
			s.WriteByte((byte) ((byteCount - 1) & 0xFF));
			s.WriteByte((byte) (((byteCount - 1) >> 8) & 0xFF));
		}

		protected internal override void DeserializeResponse(Stream s)
		{
			// rxBuffer must have room for byteCount bytes from rxBufferOffset onward.
			s.Read(rxBuffer, rxBufferOffset, byteCount);
		}

		public override string ToString()
		{
			// Prints the whole rxBuffer, not just the slice this command fills.
			return string.Format("[Clock Data Bytes In: BitOrder={0};RxEdge={1};ByteCount={2};TDO={3}]",
												bitOrder, rxEdge, byteCount, BitConverter.ToString(rxBuffer));
		}
	}
}
