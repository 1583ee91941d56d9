/*
 * Reads a run of TDO bits into a caller's buffer by building MPSSE sub-commands at construction
 * and completing the last byte after they run. PrepareCommand may enter the shift state and clock
 * out pre-bypass bits. It then reads whole bytes straight into the buffer in chunks of at most
 * 65536 and reads the leftover bits. Last, it may clock out post-bypass bits and leave for the end
 * state. When it leaves with no post-bypass bits, the final data bit is captured by the state
 * change instead of a bits-in command, and HandleResponse merges that bit into the last byte.
 */
namespace IxviTec.Server.Mpsse.Jtag.Commands
{
    using IxviTec.Server.Mpsse.Commands;

    internal class ReadCommand : MpsseMetaCommand
    {
        private TapStates currentState;
        private TapStates shiftState;
        private byte[] tdoBuffer;
        private int tdoBufferOffset;
        private int bitCount;
        private int preBypassBitCount;
        private int postBypassBitCount;
        /// <summary>
        /// Byte used to fill every bypass byte and bypass bit; JtagInterface passes 0 for DR scans
        /// and 255 for IR scans.
        /// </summary>
        private int bypassValue;
        private TapStates endState;

        public ReadCommand(
            TapStates currentState,
            TapStates shiftState,
            byte[] tdoBuffer,
            int tdoBufferOffset,
            int bitCount,
            int preBypassBitCount,
            int postBypassBitCount,
            int bypassValue,
            TapStates endState)
        {
            this.currentState = currentState;
            this.shiftState = shiftState;
            this.tdoBuffer = tdoBuffer;
            this.tdoBufferOffset = tdoBufferOffset;
            this.bitCount = bitCount;
            this.preBypassBitCount = preBypassBitCount;
            this.postBypassBitCount = postBypassBitCount;
            this.bypassValue = bypassValue;
            this.endState = endState;

            this.PrepareCommand();
        }

        public override object ReturnValue
        {
            get { return null; }
        }

        protected void PrepareCommand()
        {
            int n = this.bitCount;
            int tdoOffset = this.tdoBufferOffset;
            int preBypass = this.preBypassBitCount;
            int postBypass = this.postBypassBitCount;

            // A bitCount of zero or less adds no sub-commands at all.
            if (n > 0)
            {
                // When the command leaves the shift state with no post-bypass bits, one data bit
                // is held back so that the state change itself clocks it. For bitCount 12, n
                // becomes 11, which gives one whole byte and three leftover bits, and the twelfth
                // bit comes from the exit.
                if ((this.endState != this.shiftState) && (postBypass == 0))
                {
                    n--;
                }

                // Pre-bypass bits are clocked only when this command enters the shift state; if it
                // starts already in the shift state, they are not sent.
                if (this.currentState != this.shiftState)
                {
                    this.SubCommands.Add(new SetTapStateCommand(this.currentState, this.shiftState));

                    if ((preBypass / 8) > 0)
                    {
                        byte[] bypassBuffer = new byte[(preBypass / 8)];

                        for (int i = 0; i < bypassBuffer.Length; i++)
                        {
                            bypassBuffer[i] = (byte)this.bypassValue;
                        }

                        this.SubCommands.Add(
                            new Mpsse.Commands.ClockDataBytesOutCommand(
                            bypassBuffer, 0, bypassBuffer.Length, ClockEdge.Negative, BitOrder.LsbFirst));
                    }

                    if ((preBypass % 8) > 0)
                    {
                        this.SubCommands.Add(
                            new Mpsse.Commands.ClockDataBitsOutCommand(
                            preBypass % 8, this.bypassValue, ClockEdge.Negative, BitOrder.LsbFirst));
                    }
                }

                // Each bytes-in command covers at most 65536 bytes and writes straight into
                // tdoBuffer at the running offset. For 70000 bytes this gives one command of 65536
                // at the start, then one of 4464.
                int byteCount = n / 8;

                while (byteCount >= 65536)
                {
                    this.SubCommands.Add(
                        new Mpsse.Commands.ClockDataBytesInCommand(
                        this.tdoBuffer, tdoOffset, 65536, ClockEdge.Positive, BitOrder.LsbFirst));

                    byteCount -= 65536;
                    tdoOffset += 65536;
                }

                if (byteCount > 0)
                {
                    this.SubCommands.Add(
                        new Mpsse.Commands.ClockDataBytesInCommand(
                        this.tdoBuffer, tdoOffset, byteCount, ClockEdge.Positive, BitOrder.LsbFirst));

                    tdoOffset += byteCount;
                }

                int bitsToClock = n % 8;

                // The leftover-bits command is not given the buffer; HandleResponse copies its
                // RxValue into the last byte.
                if (bitsToClock > 0)
                {
                    this.SubCommands.Add(
                        new Mpsse.Commands.ClockDataBitsInCommand(n % 8, ClockEdge.Positive, BitOrder.LsbFirst));
                }

                if (this.endState != this.shiftState)
                {
                    // The last post-bypass bit goes out with the state change, so one fewer is
                    // clocked here. For postBypass 10, nine remain, sent as one byte and one bit,
                    // and the tenth is sent by the exit with bypassValue.
                    if (postBypass > 0)
                    {
                        postBypass--;

                        if ((postBypass / 8) > 0)
                        {
                            byte[] bypassBuffer = new byte[(postBypass / 8)];

                            for (int i = 0; i < bypassBuffer.Length; i++)
                            {
                                bypassBuffer[i] = (byte)this.bypassValue;
                            }

                            this.SubCommands.Add(
                                new Mpsse.Commands.ClockDataBytesOutCommand(
                                bypassBuffer, 0, bypassBuffer.Length, ClockEdge.Negative, BitOrder.LsbFirst));
                        }

                        if ((postBypass % 8) > 0)
                        {
                            this.SubCommands.Add(
                                new Mpsse.Commands.ClockDataBitsOutCommand(
                                postBypass % 8, this.bypassValue, ClockEdge.Negative, BitOrder.LsbFirst));
                        }

                        this.SubCommands.Add(new SetTapStateCommand(this.shiftState, this.endState, this.bypassValue, false));
                    }
                    else
                    {
                        // No bypass bits remain after the data, so this state change carries the
                        // held-back data bit, and HandleResponse reads its TdoValue.
                        this.SubCommands.Add(new SetTapStateCommand(this.shiftState, this.endState, 0, true));
                    }
                }
            }
        }

        /// <summary>
        /// Puts the partial last byte together after execution. When a bit is held back for the
        /// exit, this relies on the fixed order of the sub-commands: the bits-in command, if any, is
        /// second to last and the state change is last.
        /// </summary>
        protected override void HandleResponse()
        {
            if ((this.endState != this.shiftState) && (this.postBypassBitCount == 0))
            {
                // Continuing the 12-bit example, n is 3 and offset is 1. The three bits from the
                // bits-in command are ORed with the exit bit shifted to position 3, and the result
                // is stored in the second byte.
                int n = (this.bitCount - 1) % 8;
                int offset = (this.bitCount - 1) / 8;

                int value = 0;

                // With no leftover bits, as for bitCount 9, the exit bit alone forms the last byte
                // at position 0.
                if (n > 0)
                {
                    Mpsse.Commands.ClockDataBitsInCommand cmd = (Mpsse.Commands.ClockDataBitsInCommand)
                        this.SubCommands[this.SubCommands.Count - 2];

                    value = cmd.RxValue;
                }

                SetTapStateCommand cmd1 = (SetTapStateCommand)this.SubCommands[this.SubCommands.Count - 1];

                value |= (cmd1.TdoValue & 0x01) << n;

                this.tdoBuffer[this.tdoBufferOffset + offset] = (byte)value;
            }
            else
            {
                // The bits-in command may be followed by bypass commands and a state change, so it
                // is found by searching backwards.
                int n = this.bitCount % 8;
                int offset = this.bitCount / 8;

                if (n > 0)
                {
                    int index = this.SubCommands.Count - 1;

                    while (!(this.SubCommands[index] is Mpsse.Commands.ClockDataBitsInCommand))
                    {
                        index--;
                    }

                    int value = ((Mpsse.Commands.ClockDataBitsInCommand)
                        this.SubCommands[index]).RxValue;

                    this.tdoBuffer[this.tdoBufferOffset + offset] = (byte)value;
                }
            }
        }
    }
}
