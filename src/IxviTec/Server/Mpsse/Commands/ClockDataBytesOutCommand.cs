/*
 * Builds a request that clocks byteCount bytes from txBuffer out with no reply. The header is
 * three bytes, followed by the payload, so TxByteCount grows with byteCount and RxByteCount stays
 * 0.
 */
using System;
using System.IO;

namespace IxviTec.Server.Mpsse.Commands
{
	public class ClockDataBytesOutCommand : MpsseCommand
	{
		private byte[] txBuffer;
		private int txBufferOffset;
		private int byteCount;
		private ClockEdge txEdge;
		private BitOrder bitOrder;

		public ClockDataBytesOutCommand(byte[] txBuffer, int txBufferOffset, int byteCount, ClockEdge txEdge,
															BitOrder bitOrder)
		{
			this.txBuffer = txBuffer;
			this.txBufferOffset = txBufferOffset;
			this.byteCount = byteCount;
			this.txEdge = txEdge;
			this.bitOrder = bitOrder;
		}

		public byte[] Buffer
		{
			get { return txBuffer; }
		}

		public int TxBufferOffset
		{
			get { return txBufferOffset; }
		}

		public int ByteCount
		{
			get { return byteCount; }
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
			// Three header bytes plus the payload.
			get { return 3 + byteCount; }
		}

		public override object ReturnValue
		{
			get { return null; }
		}

		protected internal override void SerializeRequest(Stream s)
		{
			// Starts at 0x10, adds 0x01 for a negative transmit edge and 0x08 for LSB first;
			// Positive with Lsb gives 0x18.
			int opCode = 0x10;

			if (txEdge == ClockEdge.Negative)
			{
				opCode |= 0x01;
			}

			if (bitOrder == BitOrder.Lsb)
			{
				opCode |= 0x08;
			}

			s.WriteByte((byte) opCode);
			// Length minus one, low byte first: 1000 bytes give 999 = 0x03E7, written as 0xE7 then
			// 0x03.
			s.WriteByte((byte) ((byteCount - 1) & 0xFF));
			s.WriteByte((byte) (((byteCount - 1) >> 8) & 0xFF));
			// Writes byteCount bytes from txBuffer starting at txBufferOffset, so the array must
			// hold that many bytes past the offset.
			s.Write(txBuffer, txBufferOffset, byteCount);
		}

		protected internal override void DeserializeResponse(Stream s)
		{
			// No-op.
		}

		public override string ToString()
		{
			return string.Format("[Clock Data Bytes Out: BitOrder={0};TxEdge={1};ByteCount={2};TDI={3}]",
												bitOrder, txEdge, byteCount, BitConverter.ToString(txBuffer));
		}
	}
}
