/*
 * Describes one MPSSE request that clocks up to a byte of bits out from TxValue while reading the
 * same number of bits back. SerializeRequest writes a three-byte request from the two edges and
 * the bit order, and DeserializeResponse later reads the single reply byte into RxValue, which
 * ReturnValue and ToString expose. RxValue holds 0 until a response has been read.
 */
using System.IO;

namespace IxviTec.Server.Mpsse.Commands
{
    public class ClockDataBitsInOutCommand : MpsseCommand
    {
        private int bitCount;

        private int txValue;
        private int rxValue;

        private ClockEdge txEdge;
        private ClockEdge rxEdge;

        private BitOrder bitOrder;

        public ClockDataBitsInOutCommand(int bitCount, int txValue, ClockEdge txEdge, ClockEdge rxEdge, BitOrder bitOrder)
        {
            this.bitCount = bitCount;
            this.txValue = txValue;
            this.txEdge = txEdge;
            this.rxEdge = rxEdge;

            this.bitOrder = bitOrder;
        }

        public int BitCount
        { get { return bitCount; } }

        public int TxValue
        { get { return txValue; } }

        public int RxValue
        { get { return rxValue; } }

        public ClockEdge TxEdge
        { get { return txEdge; } }

        public ClockEdge RxEdge
        { get { return rxEdge; } }

        public BitOrder BitOrder
        { get { return bitOrder; } }


        protected internal override int RxByteCount
        { get { return 1; } }

        protected internal override int TxByteCount
        { get { return 3; } }


        public override object ReturnValue
        { get { return rxValue; } }



        protected internal override void SerializeRequest(System.IO.Stream s)
        {
            // Each option ORs a flag onto the base opcode: 0x01 for driving data on the negative
            // edge, 0x04 for sampling on the negative edge, and 0x08 for LSB first. Negative out,
            // positive in and LSB first give 0x32 | 0x01 | 0x08 = 0x3B.
            int opCode = 0x32;

            if (txEdge == ClockEdge.Negative)
                opCode |= 0x01;

            if (rxEdge == ClockEdge.Negative)
                opCode |= 0x04;

            if (bitOrder == Mpsse.BitOrder.LsbFirst)
                opCode |= 0x08;

            s.WriteByte((byte)opCode);
            // The length is sent as bitCount minus one, followed by the low byte of txValue (the
            // cast drops any higher bits), giving the three bytes that TxByteCount declares.
            s.WriteByte((byte)(bitCount - 1));
            s.WriteByte((byte)txValue);

        }


        protected internal override void DeserializeResponse(System.IO.Stream s)
        {
            rxValue = s.ReadByte();
            if (bitOrder == Mpsse.BitOrder.LsbFirst)
            {
                // An LSB-first reply is right-aligned by shifting away the 8 - bitCount unused low
                // bits, for example a shift of 4 when 4 bits are clocked; an MSB-first reply is
                // kept as read.
                rxValue = rxValue >> (8 - bitCount);
            }

        }


        public override string ToString()
        {
            return string.Format("[Clock Data Bits In Out: BitOrder={0};TxEdge={1};RxEdge={2};BitCount={3};TDI={4:X2};TDO={5:X2}]", this.bitOrder, this.txEdge, this.rxEdge, this.bitCount, this.txValue, this.rxValue);
        }






    }
}
