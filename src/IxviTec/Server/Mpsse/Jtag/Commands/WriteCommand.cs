namespace IxviTec.Server.Mpsse.Jtag.Commands
{
    /// <summary>
    /// Shifts bitCount bits from tdiBuffer into the data or instruction register. The bits are
    /// wrapped in bypass bits for the other chips on the chain, and the TAP can optionally be left
    /// in endState. Nothing is read back.
    /// </summary>
    internal class WriteCommand : MpsseMetaCommand
    {
        private TapStates currentState;
        private TapStates shiftState;


        private byte[] tdiBuffer;
        private int tdiBufferOffset;

        private int bitCount;
        private int preBypassBitCount;
        private int postBypassBitCount;
        private int bypassValue;



        private TapStates endState;


        public WriteCommand(
            TapStates currentState, TapStates shiftState, 
            byte[] tdiBuffer, int tdiBufferOffset,
            int bitCount, 
            int preBypassBitCount, int postBypassBitCount, int bypassValue, 
            TapStates endState)
        {
            this.currentState = currentState;
            this.shiftState = shiftState;
            this.tdiBuffer = tdiBuffer;
            this.tdiBufferOffset = tdiBufferOffset;
            this.bitCount = bitCount;

            this.preBypassBitCount = preBypassBitCount;
            this.postBypassBitCount = postBypassBitCount;
            this.bypassValue = bypassValue;
            this.endState = endState;

            PrepareCommand();


        }

        


        public override object ReturnValue
        { get { return null; } }


        protected void PrepareCommand()
        {
            // Working copies, so the stored fields stay as passed in.
            int currBitcount = bitCount;
            int currDataByteOffset = tdiBufferOffset;
            int currPreBypassBitCount = preBypassBitCount;
            int currPostBypassBitCount = postBypassBitCount;

            // A zero or negative bitCount adds no sub-commands, so no state move happens either.
            if (currBitcount > 0)
            {
                if ((endState != shiftState) && (currPostBypassBitCount == 0))
                {//The last bit must be in its own command because it shall be sent with the TMSout command
                 //1. if there is postbypass bit count, we don't need to consider it, because, the postbypass bits shall be sent by the follow the EXIT1/EXIT2 state
                 //2. if the postbypass is 0, we need to consider the last bit of the real data is considered as postbypass bit
                    currBitcount--;
                }

                // Pre-bypass bits are clocked only when this command enters the shift state
                // itself. If already shifting, the caller must already have sent them.
                if (currentState != shiftState)
                {
                    SubCommands.Add(new SetTapStateCommand(currentState, shiftState));
                    if (currPreBypassBitCount / 8 > 0x00)
                    {
                        // Each byte is filled with the low 8 bits of bypassValue.
                        byte[] bypass = new byte[currPreBypassBitCount / 8];
                        
                        //fill the bypass value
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

                /* Sleecting Right the OpCode Bytes And Bits According to the Current Bit*/
                int bytecount = currBitcount / 8;
                // Data bytes are sent in blocks of at most 0x10000 bytes each.
                while (bytecount >= 0x10000)
                {
                    SubCommands.Add(new IxviTec.Server.Mpsse.Commands.ClockDataBytesOutCommand(tdiBuffer, currDataByteOffset, 0x10000, ClockEdge.Negative, BitOrder.LsbFirst));
                    currDataByteOffset += 0x10000;
                    bytecount -= 0x10000;
                }

                if (bytecount > 0)
                {
                    SubCommands.Add(new IxviTec.Server.Mpsse.Commands.ClockDataBytesOutCommand(tdiBuffer, currDataByteOffset, bytecount, ClockEdge.Negative, BitOrder.LsbFirst));
                    currDataByteOffset += bytecount;
                }

                // The leftover bits are taken from the low end of the next byte, since the order
                // is LSB first.
                int bitcount8 = currBitcount % 8;
                int tdiValue = 0;
                if (bitcount8 > 0)
                {
                    tdiValue = (int)tdiBuffer[currDataByteOffset];
                    SubCommands.Add(new IxviTec.Server.Mpsse.Commands.ClockDataBitsOutCommand(bitcount8, tdiValue, ClockEdge.Negative, BitOrder.LsbFirst));
                }

                if (endState != shiftState)
                {

                    //Send The Right Value Exit1/Exit2 based on the postbypassbitcount
                    if (currPostBypassBitCount > 0)
                    {
                        // One post-bypass bit is kept back to ride on the TMS exit clock. The data
                        // is all sent by this point, so only bypass bits remain. Example: 10
                        // post-bypass bits gives 1 byte, then 1 bit, then the exit.
                        currPostBypassBitCount--; // To Shift Out the TMS with One Bit, and then the left post-bypass bits shall be shifted Out
                        
                        //fill the bypass value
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

                        // Bit 0 of bypassValue is what goes out on TDI during the exit.
                        SubCommands.Add(new SetTapStateCommand(shiftState, endState, bypassValue, false));

                    }
                    else
                    {
                        // The last data bit is bit bitcount8 of the current byte. Example:
                        // bitCount 12 with one bit held back gives 11, i.e. 1 byte plus 3 bits, so
                        // bit 3 of the second byte is sent on the exit.
                        SubCommands.Add(new SetTapStateCommand(shiftState, endState, tdiBuffer[currDataByteOffset] >> bitcount8, false));
                    }
                }


            }

        }

        protected override void HandleResponse()
        {
        }

    }
}
