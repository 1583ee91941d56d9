/*
 * Moves the JTAG TAP controller from one known state to another by clocking a TMS bit sequence
 * looked up in a fixed from/to table. The constructor stores the states and a TDI level, then
 * PrepareCommand splits the sequence into TMS sub-commands of at most 7 bits each. If TDO sampling
 * is asked for, reading sub-commands are used and HandleResponse later joins their received bits
 * into TdoValue. Otherwise HandleResponse leaves TdoValue at 0.
 */
using System;

namespace IxviTec.Server.Mpsse.Jtag.Commands
{
    internal class SetTapStateCommand : MpsseMetaCommand
    {
        #region Transition Matrix
        /// <summary>
        /// One table cell: how many TMS clocks the move needs and the TMS levels to send, least
        /// significant bit first.
        /// </summary>
        private struct TransitionEntry
        {
            private int bitCount;
            private int tmsPattern;

            public TransitionEntry(int bitCount, int tmsPattern)
            {
                this.bitCount = bitCount;
                this.tmsPattern = tmsPattern;
            }

            public int BitCount
            { get { return bitCount; } }

            public int TmsPattern
            { get { return tmsPattern; } }
        }

        /// <summary>
        /// Indexed as [from, to] by the integer values of TapStates, in the order named in the
        /// header comment. Diagonal cells are (0, 0), so asking to move to the current state adds
        /// no sub-commands.
        /// </summary>
        private static readonly TransitionEntry[,] stateMatrix = new TransitionEntry[,]
            {//RST=0 IDLE=1 DRS=2 DRC=3 DRSH=4 DREX1=5 DRP=6 DREX2=7 DRUPD=8 IRS=9 IRC=10 IRSH=11 IREX1=12 IRP=13 IREX2=14 IRUPD=15
                {/*From=0*/new TransitionEntry(0,0), new TransitionEntry(1,0), new TransitionEntry(2,2), new TransitionEntry(3,2), new TransitionEntry(4,2), new TransitionEntry(4,10), new TransitionEntry(5,10), new TransitionEntry(6,42), new TransitionEntry(5,26), new TransitionEntry(3,6), new TransitionEntry(4,6), new TransitionEntry(5,6), new TransitionEntry(5,22), new TransitionEntry(6,22), new TransitionEntry(7,86), new TransitionEntry(6,54)},//RST
                {/*From=1*/new TransitionEntry(3,7), new TransitionEntry(0,0), new TransitionEntry(1,1), new TransitionEntry(2,1), new TransitionEntry(3,1), new TransitionEntry(3,5), new TransitionEntry(4,5), new TransitionEntry(5,21), new TransitionEntry(4,13), new TransitionEntry(2,3), new TransitionEntry(3,3), new TransitionEntry(4,3), new TransitionEntry(4,11), new TransitionEntry(5,11), new TransitionEntry(6,43), new TransitionEntry(5,27)},//IDLE
                {/*From=2*/new TransitionEntry(2,3), new TransitionEntry(3,3), new TransitionEntry(0,0), new TransitionEntry(1,0), new TransitionEntry(2,0), new TransitionEntry(2,2), new TransitionEntry(3,2), new TransitionEntry(4,10), new TransitionEntry(3,6), new TransitionEntry(1,1), new TransitionEntry(2,1), new TransitionEntry(3,1), new TransitionEntry(3,5), new TransitionEntry(4,5), new TransitionEntry(5,21), new TransitionEntry(4,13)},//DRS
                {/*From=3*/new TransitionEntry(5,31), new TransitionEntry(3,3), new TransitionEntry(3,7), new TransitionEntry(0,0), new TransitionEntry(1,0), new TransitionEntry(1,1), new TransitionEntry(2,1), new TransitionEntry(3,5), new TransitionEntry(2,3), new TransitionEntry(4,15), new TransitionEntry(5,15), new TransitionEntry(6,15), new TransitionEntry(6,47), new TransitionEntry(7,47), new TransitionEntry(8,175), new TransitionEntry(7,111)},//DRC
                {/*From=4*/new TransitionEntry(5,31), new TransitionEntry(3,3), new TransitionEntry(3,7), new TransitionEntry(4,7), new TransitionEntry(0,0), new TransitionEntry(1,1), new TransitionEntry(2,1), new TransitionEntry(3,5), new TransitionEntry(2,3), new TransitionEntry(4,15), new TransitionEntry(5,15), new TransitionEntry(6,15), new TransitionEntry(6,47), new TransitionEntry(7,47), new TransitionEntry(8,175), new TransitionEntry(7,111)},//DRSH
                {/*From=5*/new TransitionEntry(4,15), new TransitionEntry(2,1), new TransitionEntry(2,3), new TransitionEntry(3,3), new TransitionEntry(3,2), new TransitionEntry(0,0), new TransitionEntry(1,0), new TransitionEntry(2,2), new TransitionEntry(1,1), new TransitionEntry(3,7), new TransitionEntry(4,7), new TransitionEntry(5,7), new TransitionEntry(5,23), new TransitionEntry(6,23), new TransitionEntry(7,87), new TransitionEntry(6,55)},//DREX1
                {/*From=6*/new TransitionEntry(5,31), new TransitionEntry(3,3), new TransitionEntry(3,7), new TransitionEntry(4,7), new TransitionEntry(2,1), new TransitionEntry(3,5), new TransitionEntry(0,0), new TransitionEntry(1,1), new TransitionEntry(2,3), new TransitionEntry(4,15), new TransitionEntry(5,15), new TransitionEntry(6,15), new TransitionEntry(6,47), new TransitionEntry(7,47), new TransitionEntry(8,175), new TransitionEntry(7,111)},//DRP
                {/*From=7*/new TransitionEntry(4,15), new TransitionEntry(2,1), new TransitionEntry(2,3), new TransitionEntry(3,3), new TransitionEntry(1,0), new TransitionEntry(2,2), new TransitionEntry(3,2), new TransitionEntry(0,0), new TransitionEntry(1,1), new TransitionEntry(3,7), new TransitionEntry(4,7), new TransitionEntry(5,7), new TransitionEntry(5,23), new TransitionEntry(6,23), new TransitionEntry(7,87), new TransitionEntry(6,55)},//DREX2
                {/*From=8*/new TransitionEntry(3,7), new TransitionEntry(1,0), new TransitionEntry(1,1), new TransitionEntry(2,1), new TransitionEntry(3,1), new TransitionEntry(3,5), new TransitionEntry(4,5), new TransitionEntry(5,21), new TransitionEntry(0,0), new TransitionEntry(2,3), new TransitionEntry(3,3), new TransitionEntry(4,3), new TransitionEntry(4,11), new TransitionEntry(5,11), new TransitionEntry(6,43), new TransitionEntry(5,27)},//DRUPD
                {/*From=9*/new TransitionEntry(1,1), new TransitionEntry(2,1), new TransitionEntry(3,5), new TransitionEntry(4,5), new TransitionEntry(5,5), new TransitionEntry(5,21), new TransitionEntry(6,21), new TransitionEntry(7,85), new TransitionEntry(6,53), new TransitionEntry(0,0), new TransitionEntry(1,0), new TransitionEntry(2,0), new TransitionEntry(2,2), new TransitionEntry(3,2), new TransitionEntry(4,10), new TransitionEntry(3,6)},//IRS
                {/*From=10*/new TransitionEntry(5,31), new TransitionEntry(3,3), new TransitionEntry(3,7), new TransitionEntry(4,7), new TransitionEntry(5,7), new TransitionEntry(5,23), new TransitionEntry(6,23), new TransitionEntry(7,87), new TransitionEntry(6,55), new TransitionEntry(4,15), new TransitionEntry(0,0), new TransitionEntry(1,0), new TransitionEntry(1,1), new TransitionEntry(2,1), new TransitionEntry(3,5), new TransitionEntry(2,3)},//IRC
                {/*From=11*/new TransitionEntry(5,31), new TransitionEntry(3,3), new TransitionEntry(3,7), new TransitionEntry(4,7), new TransitionEntry(5,7), new TransitionEntry(5,23), new TransitionEntry(6,23), new TransitionEntry(7,87), new TransitionEntry(6,55), new TransitionEntry(4,15), new TransitionEntry(5,15), new TransitionEntry(0,0), new TransitionEntry(1,1), new TransitionEntry(2,1), new TransitionEntry(3,5), new TransitionEntry(2,3)},//IRSH
                {/*From=12*/new TransitionEntry(4,15), new TransitionEntry(2,1), new TransitionEntry(2,3), new TransitionEntry(3,3), new TransitionEntry(4,3), new TransitionEntry(4,11), new TransitionEntry(5,11), new TransitionEntry(6,43), new TransitionEntry(5,27), new TransitionEntry(3,7), new TransitionEntry(4,7), new TransitionEntry(3,2), new TransitionEntry(0,0), new TransitionEntry(1,0), new TransitionEntry(2,2), new TransitionEntry(1,1)},//IREX1
                {/*From=13*/new TransitionEntry(5,31), new TransitionEntry(3,3), new TransitionEntry(3,7), new TransitionEntry(4,7), new TransitionEntry(5,7), new TransitionEntry(5,23), new TransitionEntry(6,23), new TransitionEntry(7,87), new TransitionEntry(6,55), new TransitionEntry(4,15), new TransitionEntry(5,15), new TransitionEntry(2,1), new TransitionEntry(3,5), new TransitionEntry(0,0), new TransitionEntry(1,1), new TransitionEntry(2,3)},//IRP
                {/*From=14*/new TransitionEntry(4,15), new TransitionEntry(2,1), new TransitionEntry(2,3), new TransitionEntry(3,3), new TransitionEntry(4,3), new TransitionEntry(4,11), new TransitionEntry(5,11), new TransitionEntry(6,43), new TransitionEntry(5,27), new TransitionEntry(3,7), new TransitionEntry(4,7), new TransitionEntry(1,0), new TransitionEntry(2,2), new TransitionEntry(3,2), new TransitionEntry(0,0), new TransitionEntry(1,1)},//IREX2
                {/*From=15*/new TransitionEntry(3,7), new TransitionEntry(1,0), new TransitionEntry(1,1), new TransitionEntry(2,1), new TransitionEntry(3,1), new TransitionEntry(3,5), new TransitionEntry(4,5), new TransitionEntry(5,21), new TransitionEntry(4,13), new TransitionEntry(2,3), new TransitionEntry(3,3), new TransitionEntry(4,3), new TransitionEntry(4,11), new TransitionEntry(5,11), new TransitionEntry(6,43), new TransitionEntry(0,0)}};//IRUPD

        #endregion


        private TapStates from;
        private TapStates to;
        /// <summary>
        /// Only bit 0 is used; it is held on TDI for every TMS clock of the move.
        /// </summary>
        private int tdiValue;
        /// <summary>
        /// Selects the reading TMS sub-command and makes HandleResponse collect TDO.
        /// </summary>
        private bool sampleTdo;
        private int tdoValue;

        public SetTapStateCommand(TapStates from, TapStates to)
            : this(from, to, 0, false)
        { }

        public SetTapStateCommand(TapStates from, TapStates to, int tdiValue)
            : this(from, to, tdiValue, false)
        { }

        /// <summary>
        /// The shorter constructors forward here with TDI 0 and no TDO sampling. PrepareCommand
        /// runs last because it reads every field set above it.
        /// </summary>
        public SetTapStateCommand(TapStates from, TapStates to, int tdiValue, bool sampleTdo)
            : base(2)
        {
            this.from = from;
            this.to = to;
            this.tdiValue = tdiValue;
            this.sampleTdo = sampleTdo;

            PrepareCommand();
        }

        public TapStates From
        { get { return from; } }

        public TapStates To
        { get { return to; } }

        public int TdiValue
        { get { return tdiValue; } }

        public bool SampleTdo
        { get { return sampleTdo; } }

        public int TdoValue
        { get { return tdoValue; } }

        public override object ReturnValue
        { get { return tdoValue; } }




        protected void PrepareCommand()
        {
            int bitCount = 0;
            int tmsPattern = 0;


            // No range check is made here: a TapStates value outside 0..15 would index past the
            // table.
            bitCount = stateMatrix[(int)from, (int)to].BitCount;
            tmsPattern = stateMatrix[(int)from, (int)to].TmsPattern;

            // A move longer than 7 bits is split into 7-bit pieces. For an 8-bit entry, the first
            // sub-command sends pattern & 0x7F on 7 clocks, then the pattern is shifted right by 7
            // and a second sub-command sends the remaining 1 bit.
            while (bitCount > 0)
            {
                int chunkBitCount = Math.Min(bitCount, 7);
                if (sampleTdo)
                {
                    // TMS is driven on the negative edge and TDO is sampled on the positive edge,
                    // both LSB first, with the TDI bit from tdiValue.
                    SubCommands.Add(new IxviTec.Server.Mpsse.Commands.ClockTmsWithReadCommand(chunkBitCount, tmsPattern & 0x7F, tdiValue & 0x01, ClockEdge.Negative, ClockEdge.Positive, BitOrder.LsbFirst));
                }
                else
                {
                    SubCommands.Add(new IxviTec.Server.Mpsse.Commands.ClockTmsNoReadCommand(chunkBitCount, tmsPattern & 0x7F, tdiValue & 0x01, ClockEdge.Negative, BitOrder.LsbFirst));
                }

                // Both counters advance together, so chunk n always carries pattern bits 7n
                // upward.
                bitCount = bitCount - chunkBitCount;
                tmsPattern = tmsPattern >> 7;
            }



        }

        /// <summary>
        /// Only runs the merge when reading sub-commands were built. The casts depend on that,
        /// since in the other case SubCommands holds only non-reading commands.
        /// </summary>
        protected override void HandleResponse()
        {
            if (sampleTdo)
            {
                tdoValue = 0;
                // Walks from the last chunk to the first, shifting 7 places before each OR, so the
                // first chunk's bits end up lowest. With two chunks that returned a then b, the
                // result is (b << 7) | a.
                for (int index = SubCommands.Count - 1; index >= 0; index--)
                {
                    tdoValue = tdoValue << 7;
                    tdoValue = tdoValue | ((IxviTec.Server.Mpsse.Commands.ClockTmsWithReadCommand)SubCommands[index]).RxValue;
                }
            }
        }







    }
}
