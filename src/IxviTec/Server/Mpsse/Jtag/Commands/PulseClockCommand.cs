/*
 * Moves the TAP controller from a given state to a target state and then pulses the clock a given
 * number of times there, all as one meta-command. The constructor fills SubCommands at once: first
 * a SetTapStateCommand, then a nested command that writes the pulses as TMS clock commands of up
 * to seven pulses each and expects no response bytes. A count of zero leaves only the state
 * change.
 */
namespace IxviTec.Server.Mpsse.Jtag.Commands
{
    using System.IO;
    using IxviTec.Server.Mpsse.Commands;

    internal class PulseClockCommand : MpsseMetaCommand
    {
        private TapStates currentState;
        private TapStates shiftState;
        private int count;

        public PulseClockCommand(TapStates currentState, TapStates shiftState, int count)
            : base(2)
        {
            this.currentState = currentState;
            this.shiftState = shiftState;
            this.count = count;

            this.PrepareCommand();
        }

        public TapStates CurrentState
        {
            get { return this.currentState; }
        }

        public TapStates ShiftState
        {
            get { return this.shiftState; }
        }

        public int Count
        {
            get { return this.count; }
        }

        public override object ReturnValue
        {
            get { return null; }
        }

        /// <summary>
        /// The order matters: the pulses must come after the state change so that they are clocked
        /// in the target state.
        /// </summary>
        protected void PrepareCommand()
        {
            this.SubCommands.Add(new SetTapStateCommand(this.currentState, this.shiftState));
            this.SubCommands.Add(new _PulseClockCommand(this.count));
        }

        protected override void HandleResponse()
        {
        }

        private class _PulseClockCommand : MpsseCommand
        {
            private int count;

            public _PulseClockCommand(int count)
            {
                this.count = count;
            }

            public int Count
            {
                get { return this.count; }
            }

            protected internal override int RxByteCount
            {
                get { return 0; }
            }

            protected internal override int TxByteCount
            {
                // Each group of up to 7 pulses uses one 3-byte TMS command. For example, a count
                // of 20 gives 2 full groups plus 1 partial group, which is 9 bytes.
                get { return (3 * (this.count / 7)) + ((this.count % 7) > 0 ? 3 : 0); }
            }

            public override object ReturnValue
            {
                get { return null; }
            }

            /// <summary>
            /// Writes one three-byte group for every seven pulses, then one group for the rest,
            /// with the length byte one less than that group's pulse count. For a count of 9 this
            /// gives one group with length 6, then one with length 1.
            /// </summary>
            protected internal override void SerializeRequest(Stream s)
            {
                int n = this.count;
                int tmsValues = 0x4B;

                while (n >= 7)
                {
                    n -= 7;
                    s.WriteByte((byte)tmsValues);
                    s.WriteByte(6);
                    s.WriteByte((byte)0);
                }

                if (n > 0)
                {
                    s.WriteByte((byte)tmsValues);
                    s.WriteByte((byte)(n - 1));
                    s.WriteByte((byte)0);
                }
            }

            protected internal override void DeserializeResponse(Stream s)
            {
            }
        }
    }
}
