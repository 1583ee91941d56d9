/*
 * Describes one MPSSE request that clocks a few bits in without driving data out. SerializeRequest
 * writes a two-byte request built from the edge and bit-order settings, and DeserializeResponse
 * reads the one reply byte into RxValue, which ReturnValue and ToString expose. The calls must
 * come in that order, since RxValue stays 0 until a response has been read.
 */
using System.IO;

namespace IxviTec.Server.Mpsse.Commands
{
    public class ClockDataBitsInCommand : MpsseCommand
    {
        private int bitCount;

        private int rxValue;

        private ClockEdge rxEdge;
        private BitOrder bitOrder;

        public ClockDataBitsInCommand(int bitCount, ClockEdge rxEdge, BitOrder bitOrder)
        {
            this.bitCount = bitCount;
            this.rxEdge = rxEdge;
            this.bitOrder = bitOrder;
        }

        public int BitCount
        { get { return bitCount; } }

        public int RxValue
        { get { return rxValue; } }

        public ClockEdge RxEdge
        { get { return rxEdge; } }

        public BitOrder BitOrder
        { get { return bitOrder; } }


        protected internal override int RxByteCount
        { get { return 1; } }

        protected internal override int TxByteCount
        { get { return 2; } }


        public override object ReturnValue
        { get { return rxValue; } }



        protected internal override void SerializeRequest(System.IO.Stream s)
        {
            // Flags are ORed onto the base opcode: 0x04 when sampling on the negative edge and
            // 0x08 for least-significant-bit first, so both together give 0x22 | 0x04 | 0x08 =
            // 0x2E.
            int opCode = 0x22;
            if (rxEdge == ClockEdge.Negative)
                opCode |= 0x04;
            if (bitOrder == Mpsse.BitOrder.LsbFirst)
                opCode |= 0x08;

            s.WriteByte((byte)opCode);
            // The count goes out as bitCount minus one, so 1 to 8 bits are sent as 0 to 7.
            s.WriteByte((byte)(bitCount - 1));

        }


        protected internal override void DeserializeResponse(System.IO.Stream s)
        {
            rxValue = s.ReadByte();
            if (bitOrder == Mpsse.BitOrder.LsbFirst)
            {
                // With LSB first the received bits sit in the top of the byte, so the unused low
                // bits are shifted away; for bitCount 3 the shift is 5, which moves bits 5..7 down
                // to 0..2.
                rxValue = rxValue >> (8 - bitCount);
            }

        }


        public override string ToString()
        {
            return string.Format("[Clock Data Bits In: BitOrder={0};RxEdge={1};BitCount={2};TDO={3:X2}]", this.bitOrder, this.rxEdge, this.bitCount, this.rxValue);
        }






    }






}
