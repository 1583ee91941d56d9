/*
 * Builds one JTAG shift that writes TDI bits and captures TDO bits as a list of MPSSE
 * sub-commands. The list can move the TAP into the shift state, clock pre-bypass filler, exchange
 * whole data bytes and then leftover bits, and finally leave for the end state. When the shift
 * must end and there is no post-bypass filler, the last data bit is held back and sent on the exit
 * move's first TMS clock so its TDO is sampled there. HandleResponse runs after the sub-commands
 * have replied and writes the final partial TDO byte from their results.
 */
namespace IxviTec.Server.Mpsse.Jtag.Commands
{
    internal class WriteReadCommand : MpsseMetaCommand
    {
        private TapStates currentState;
        private TapStates shiftState;
        
        /// <summary>
        /// Input and output buffers are addressed from their own offsets, and both advance by the
        /// same byte count.
        /// </summary>
        private byte[] tdiBuffer;
        private int tdiBufferOffset;

        private byte[] tdoBuffer;
        private int tdoBufferOffset;

        private int bitCount;
        /// <summary>
        /// Pre-bypass and post-bypass bits are filler clocked before and after the data using
        /// bypassValue; their TDO is not captured.
        /// </summary>
        private int preBypassBitCount;
        private int postBypassBitCount;
        private int bypassValue;

        private TapStates endState;

        public WriteReadCommand(
            TapStates currentState, TapStates shiftState,
            byte[] tdiBuffer, int tdiBufferOffset,
            byte[] tdoBuffer, int tdoBufferOffset,
            int bitCount,
            int preBypassBitCount, int postBypassBitCount, int bypassValue,
            TapStates endState)
        {
            this.currentState = currentState;
            this.shiftState = shiftState;
            this.tdiBuffer = tdiBuffer;
            this.tdiBufferOffset = tdiBufferOffset;
            this.tdoBuffer = tdoBuffer;
            this.tdoBufferOffset = tdoBufferOffset;
            this.bitCount = bitCount;
            this.endState = endState;

            this.preBypassBitCount = preBypassBitCount;
            this.postBypassBitCount = postBypassBitCount;
            this.bypassValue = bypassValue;

            PrepareCommand();


        }

        




        public override object ReturnValue
        { get { return null; } }



        /// <summary>
        /// Nothing is added when bitCount is 0 or less.
        /// </summary>
        protected void PrepareCommand()
        {
            int currBitcount = bitCount;
            int currTdoDataByteOffset = tdoBufferOffset;
            int currTdiDataByteOffset = tdiBufferOffset;
            int currPreBypassBitCount = preBypassBitCount;
            int currPostBypassBitCount = postBypassBitCount;

            if (currBitcount > 0)
            {
                // Example: bitCount 13, no post-bypass, leaving shift: 12 bits are clocked here as
                // 1 byte plus 4 bits, and the 13th goes with the exit move.
                if ((endState != shiftState) && (currPostBypassBitCount == 0))
                {//The last bit must be in its own command because it shall be sent with the TMSout command
                 //1. if there is postbypass bit count, we don't need to consider it, because, the postbypass bits shall be sent by the follow the EXIT1/EXIT2 state
                 //2. if the postbypass is 0, we need to consider the last bit of the real data is considered as postbypass bit
                    currBitcount--;
                }

                // Pre-bypass filler is sent only when this command enters the shift state itself,
                // so a shift that is already in progress gets none.
                if (currentState != shiftState)
                {
                    SubCommands.Add(new SetTapStateCommand(currentState, shiftState));

                    // Filler is split into whole bytes and a remainder; 11 pre-bypass bits become
                    // 1 byte plus 3 bits.
                    if (currPreBypassBitCount / 8 > 0x00)
                    {
                        byte[] bypass = new byte[currPreBypassBitCount / 8];
                        for (int i = 0; i < bypass.Length; i++)
                        {
                            bypass[i] = (byte)bypassValue;
                        }

                        SubCommands.Add(new IxviTec.Server.Mpsse.Commands.ClockDataBytesOutCommand(bypass, 0, bypass.Length, ClockEdge.Negative, BitOrder.LsbFirst));
                    }

                    if (currPreBypassBitCount % 8 > 0x00)
                    {
                        SubCommands.Add(new IxviTec.Server.Mpsse.Commands.ClockDataBitsOutCommand(currPreBypassBitCount % 8, bypassValue, ClockEdge.Negative, BitOrder.LsbFirst));
                    }

                }


                int byteCount = currBitcount / 8;
                // Each byte exchange carries at most 0x10000 bytes; 0x18000 bytes become one
                // 0x10000 sub-command and one 0x8000 sub-command, with both offsets advancing in
                // step.
                while (byteCount >= 0x10000)
                {
                    SubCommands.Add(new IxviTec.Server.Mpsse.Commands.ClockDataBytesInOutCommand(tdiBuffer, currTdiDataByteOffset, tdoBuffer, currTdoDataByteOffset, 0x10000, ClockEdge.Negative, ClockEdge.Positive, BitOrder.LsbFirst));
                    currTdiDataByteOffset += 0x10000;
                    currTdoDataByteOffset += 0x10000;
                    byteCount -= 0x10000;
                }

                if (byteCount > 0)
                {
                    SubCommands.Add(new IxviTec.Server.Mpsse.Commands.ClockDataBytesInOutCommand(tdiBuffer, currTdiDataByteOffset, tdoBuffer, currTdoDataByteOffset, byteCount, ClockEdge.Negative, ClockEdge.Positive, BitOrder.LsbFirst));
                    currTdiDataByteOffset += byteCount;
                    currTdoDataByteOffset += byteCount;
                }

                // Leftover bits come from the next TDI byte and are read through
                // ClockDataBitsInOutCommand; HandleResponse later copies the bits it received.
                int bitcount8 = currBitcount % 8;
                int tdiValue = 0;
                if (bitcount8 > 0)
                {
                    tdiValue = (int)tdiBuffer[currTdiDataByteOffset];
                    SubCommands.Add(new IxviTec.Server.Mpsse.Commands.ClockDataBitsInOutCommand(bitcount8, tdiValue, ClockEdge.Negative, ClockEdge.Positive, BitOrder.LsbFirst));
                }

                if (endState != shiftState)
                {
                    //Send The Right Value Exit1/Exit2 based on the postbypassbitcount
                    if (currPostBypassBitCount > 0)
                    {
                        // One post-bypass bit is kept for the exit move's first TMS clock, and
                        // only the rest is clocked here. The exit passes bypassValue as its TDI,
                        // and only bit 0 of that value is driven.
                        currPostBypassBitCount--;
                        if (currPostBypassBitCount / 8 > 0x00)
                        {
                            byte[] bypass = new byte[currPostBypassBitCount / 8];
                            for (int i = 0; i < bypass.Length; i++)
                            {
                                bypass[i] = (byte)bypassValue;
                            }

                            SubCommands.Add(new IxviTec.Server.Mpsse.Commands.ClockDataBytesOutCommand(bypass, 0, bypass.Length, ClockEdge.Negative, BitOrder.LsbFirst));
                        }

                        if (currPostBypassBitCount % 8 > 0x00)
                        {
                            SubCommands.Add(new IxviTec.Server.Mpsse.Commands.ClockDataBitsOutCommand(currPostBypassBitCount % 8, bypassValue, ClockEdge.Negative, BitOrder.LsbFirst));
                        }
                        SubCommands.Add(new SetTapStateCommand(shiftState, endState, bypassValue, false));

                    }
                    else
                    {
                        // Shifting right by bitcount8 puts the held-back bit at bit 0, the only
                        // TDI bit SetTapStateCommand uses, and TDO sampling is switched on to
                        // capture its output. For bitCount 13 this is byte 1 shifted right by 4.
                        SubCommands.Add(new SetTapStateCommand(shiftState, endState, tdiBuffer[currTdiDataByteOffset] >> bitcount8, true));
                    }

                }

            }
        }


        /// <summary>
        /// Fills in the last, partial byte of tdoBuffer. When a bit is held back for the exit, this
        /// relies on the sub-command order built in PrepareCommand: the partial-bits read second to
        /// last, then the exit move last.
        /// </summary>
        protected override void HandleResponse()
        {
            if ((endState != shiftState) && (postBypassBitCount == 0))
            {
                // These values repeat PrepareCommand's split after the held-back bit. For bitCount
                // 13, bitcount8 is 4 and byteCount is 1; for bitCount 9, bitcount8 is 0, so no
                // partial-bits read was made and only the exit bit is stored.
                int bitcount8 = (bitCount - 1) % 8;
                int byteCount = (bitCount - 1) / 8;
                int tdoValue = 0;
                if (bitcount8 > 0)
                {
                    tdoValue = ((IxviTec.Server.Mpsse.Commands.ClockDataBitsInOutCommand)SubCommands[SubCommands.Count - 2]).RxValue;
                }

                // Bit 0 of the exit move's TDO is placed just above the partial bits. For bitCount
                // 13 it becomes bit 4 of tdoBuffer[tdoBufferOffset + 1].
                tdoValue = tdoValue | (((SetTapStateCommand)SubCommands[SubCommands.Count-1]).TdoValue & 0x01) << bitcount8;
                tdoBuffer[tdoBufferOffset + byteCount] = (byte)tdoValue;
            }
            else
            {
                // No bit was held back, so the partial-bits read is the last bits read among the
                // sub-commands. With a whole number of bytes, nothing is left to copy here.
                int bitcount8 = bitCount % 8;
                int byteCount = bitCount / 8;
                int tdoValue = 0;
                if (bitcount8 > 0)
                {
                    // The search goes backward for the first ClockDataBitsInOutCommand, skipping
                    // any trailing filler and exit commands.
                    for (int i = SubCommands.Count - 1; i >= 0; i--)
                    {
                        IxviTec.Server.Mpsse.Commands.ClockDataBitsInOutCommand bitsCommand = SubCommands[i] as IxviTec.Server.Mpsse.Commands.ClockDataBitsInOutCommand;
                        if (bitsCommand != null)
                        {
                            tdoValue = bitsCommand.RxValue;
                            break;
                        }
                    }
                    tdoBuffer[tdoBufferOffset + byteCount] = (byte)tdoValue;
                }
            }



        }






    }
}
