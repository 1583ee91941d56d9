/*
 * Builds a request that clocks byteCount bytes out of txBuffer while clocking the same number of
 * bytes back into rxBuffer. The request carries a three-byte header followed by the payload, and
 * the reply has exactly byteCount bytes. The two edges and the bit order are each folded into the
 * opcode separately, and the caller must pass DeserializeResponse the stream positioned at this
 * command's reply.
 */
using System;
using System.IO;

namespace IxviTec.Server.Mpsse.Commands
{
	public class ClockDataBytesInOutCommand : MpsseCommand
	{
		private byte[] txBuffer;
		private byte[] rxBuffer;
		private int txBufferOffset;
		private int rxBufferOffset;
		private int byteCount;
		private ClockEdge txEdge;
		private ClockEdge rxEdge;
		private BitOrder bitOrder;

		public ClockDataBytesInOutCommand(byte[] txBuffer, int txBufferOffset, byte[] rxBuffer, int rxBufferOffset, int byteCount,
																			ClockEdge txEdge, ClockEdge rxEdge,
																			BitOrder bitOrder)
		{
			this.txBuffer = txBuffer;
			this.txBufferOffset = txBufferOffset;
			this.rxBuffer = rxBuffer;
			this.rxBufferOffset = rxBufferOffset;
			this.byteCount = byteCount;
			this.txEdge = txEdge;
			this.rxEdge = rxEdge;
			this.bitOrder = bitOrder;
		}

		public byte[] TxBuffer
		{
			get { return txBuffer; }
		}

		public int TxBufferOffset
		{
			get { return txBufferOffset; }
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

		public ClockEdge TxEdge
		{
			get { return txEdge; }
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
			get { return byteCount; }
		}

		protected internal override int TxByteCount
		{
			// Three header bytes plus the payload taken from txBuffer.
			get { return 3 + byteCount; }
		}

		public override object ReturnValue
		{
			get { return null; }
		}

		protected internal override void SerializeRequest(Stream s)
		{
			// Starts at 0x30, adds 0x01 for a negative transmit edge, 0x04 for a negative receive
			// edge and 0x08 for LSB first; a negative transmit edge, positive receive edge and Lsb
			// give 0x39.
			int opCode = 0x30;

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
			// Length minus one, low byte first: a single byte is sent as 0x00 0x00, and 256 bytes
			// as 0xFF 0x00.
			s.WriteByte((byte) ((byteCount - 1) & 0xFF));
			s.WriteByte((byte) (((byteCount - 1) >> 8) & 0xFF));
			// The payload follows the header; txBuffer must hold byteCount bytes starting at
			// txBufferOffset.
			s.Write(txBuffer, txBufferOffset, byteCount);
		}

		protected internal override void DeserializeResponse(Stream s)
		{
			// Reply bytes fill rxBuffer from rxBufferOffset. The receive and transmit arrays and
			// offsets are independent of each other.
			s.Read(rxBuffer, rxBufferOffset, byteCount);
		}

		public override string ToString()
		{
			// Prints both buffers in full, not only the slices that were used.
			return string.Format("[Clock Data Bytes In Out: BitOrder={0};TxEdge={1}; RxEdge={2};ByteCount={3};TDI={4};TDO={5}]",
												bitOrder, txEdge, rxEdge, byteCount, BitConverter.ToString(txBuffer),
												BitConverter.ToString(rxBuffer));
		}
	}
}
