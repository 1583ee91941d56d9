/*
 * Drives a JTAG TAP controller over an MPSSE link and keeps track of the TAP state so that each
 * scan knows where it starts. Every operation either runs at once through ExecuteCommand or is
 * queued on a JtagTransaction. When it runs at once, it starts from currentState and then sets
 * that field to its end state. When it is queued, it starts from the transaction's CurrentState
 * and advances that instead. ExecuteTransaction runs a queued transaction only if the interface is
 * still in the state the transaction was created in, then adopts the transaction's final state.
 * The IR and DR bypass bit counts set here are passed into every scan, with fill value 255 for IR
 * scans and 0 for DR scans.
 */
namespace IxviTec.Server.Mpsse.Jtag
{
    using System;
    using System.ComponentModel;
    using IxviTec.Server.Mpsse;
    using IxviTec.Server.Mpsse.Commands;
    using IxviTec.Server.Mpsse.Jtag.Commands;

    internal class JtagInterface : MpsseInterface
    {
        /// <summary>
        /// TAP state as last set by an executed command or transaction. New commands are built from
        /// it, so it has to match the hardware; queued commands leave it unchanged until
        /// ExecuteTransaction runs them.
        /// </summary>
        private TapStates currentState;
        /// <summary>
        /// Bypass bit counts for IR and DR scans; they all start at zero, and Reset clears them
        /// again.
        /// </summary>
        private int preIrBypassBitCount = 0;
        private int postIrBypassBitCount = 0;
        private int preDrBypassBitCount = 0;
        private int postDrBypassBitCount = 0;

        /// <summary>
        /// Passes 6000000.0 as the default frequency to the base.
        /// </summary>
        public JtagInterface(IntPtr handle)
            : this(handle, 6000000.0)
        {
        }

        public JtagInterface(IntPtr handle, double frequency)
            : base(handle, frequency, 11, 8)
        {
        }

        public override MpsseTransaction CreateTransaction()
        {
            // The transaction takes the current state as its start. Queuing on it advances only
            // its own state, and any immediate operation done before it is executed makes
            // ExecuteTransaction reject it.
            return new JtagTransaction(this, this.currentState);
        }

        /// <summary>
        /// Only a JtagTransaction carries the start and end states that this method checks and
        /// updates, so any other transaction type is rejected.
        /// </summary>
        public override void ExecuteTransaction(MpsseTransaction transaction)
        {
            JtagTransaction jt = transaction as JtagTransaction;

            if (jt == null)
            {
                throw new ArgumentException("Invalid tranaction object.", "transaction");
            }

            // Rejects a transaction whose start state no longer matches, for example after an
            // immediate WriteDR, or after another transaction with the same start has already been
            // executed, because its commands were built from the old state.
            if (this.currentState != jt.StartState)
            {
                throw new ArgumentException("Cannot execute transaction due to different states.", "transaction");
            }

            base.ExecuteTransaction(jt);

            // The final state is adopted only after the base call returns; if execution throws,
            // the tracked state stays as it was.
            this.currentState = jt.CurrentState;
        }

        /// <summary>
        /// Reading does no I/O; it reports the tracked state, which does not yet include
        /// transactions that have been queued but not executed.
        /// </summary>
        public TapStates CurrentState
        {
            get { return this.currentState; }
            // Setting the property drives the hardware at once through SetTapState; it is not a
            // plain store.
            set { this.SetTapState(value, null); }
        }

        /// <summary>
        /// Passing null runs the change now; passing a transaction queues it and advances that
        /// transaction's state instead.
        /// </summary>
        public void SetTapState(TapStates desired, MpsseTransaction transaction)
        {
            if (Enum.IsDefined(typeof(TapStates), desired) == false)
            {
                throw new InvalidEnumArgumentException("value", (int)desired, typeof(TapStates));
            }

            if (transaction == null)
            {
                // The tracked state changes only after ExecuteCommand returns, so a command that
                // throws leaves it unchanged.
                this.ExecuteCommand(new SetTapStateCommand(this.currentState, desired));
                this.currentState = desired;
            }
            else
            {
                // A transaction of another type is rejected before anything is queued, so no state
                // is touched.
                JtagTransaction jt = transaction as JtagTransaction;

                if (jt == null)
                {
                    throw new ArgumentException("transaction object not valid.", "transaction");
                }

                // The from-state comes from the transaction, not the interface, so consecutive
                // queued commands chain from one another's end states.
                this.QueueCommand(new SetTapStateCommand(jt.CurrentState, desired), jt);
                jt.CurrentState = desired;
            }
        }

        /// <summary>
        /// The bypass counts are read when each scan command is built. Changing them affects later
        /// calls and commands queued afterwards, but not commands already queued.
        /// </summary>
        public int PreIrBypassBitCount
        {
            get
            {
                return this.preIrBypassBitCount;
            }

            set
            {
                // Zero is allowed; ReadCommand then adds no bypass commands on that side of the
                // data.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Value cannot be negative.");
                }

                this.preIrBypassBitCount = value;
            }
        }

        public int PreDrBypassBitCount
        {
            get
            {
                return this.preDrBypassBitCount;
            }

            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Value cannot be negative.");
                }

                this.preDrBypassBitCount = value;
            }
        }

        public int PostIrBypassBitCount
        {
            get
            {
                return this.postIrBypassBitCount;
            }

            set
            {
                // For the post counts, zero also changes ReadCommand when the end state differs
                // from the shift state: the last data bit is then taken during the exit from the
                // shift state.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Value cannot be negative.");
                }

                this.postIrBypassBitCount = value;
            }
        }

        public int PostDrBypassBitCount
        {
            get
            {
                return this.postDrBypassBitCount;
            }

            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Value cannot be negative.");
                }

                this.postDrBypassBitCount = value;
            }
        }

        /// <summary>
        /// The base reset runs first, then the bypass counts are cleared, and then the TAP is reset
        /// at once, which leaves currentState at TestLogicReset.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            this.preIrBypassBitCount = 0;
            this.preDrBypassBitCount = 0;
            this.postIrBypassBitCount = 0;
            this.postDrBypassBitCount = 0;

            this.ResetTapController();
        }

        public void ResetTapController()
        {
            this.ResetTapController(null);
        }

        /// <summary>
        /// The reset command is built without the tracked state as input, and afterwards the state
        /// is set to TestLogicReset whatever it was before.
        /// </summary>
        public void ResetTapController(MpsseTransaction transaction)
        {
            if (transaction == null)
            {
                this.ExecuteCommand(new ClockTmsNoReadCommand(5, 31, 0, ClockEdge.Negative, BitOrder.LsbFirst));

                this.currentState = TapStates.TestLogicReset;
            }
            else
            {
                JtagTransaction jt = transaction as JtagTransaction;

                if (jt == null)
                {
                    throw new ArgumentException("transaction object not valid.", "transaction");
                }

                this.QueueCommand(new ClockTmsNoReadCommand(5, 31, 0, ClockEdge.Negative, BitOrder.LsbFirst), jt);

                // Only the transaction's state moves here; the interface state follows when the
                // transaction is executed.
                jt.CurrentState = TapStates.TestLogicReset;
            }
        }

        public void CycleClock(int count)
        {
            this.CycleClock(count, null);
        }

        /// <summary>
        /// Leaves the TAP in RunTestIdle after pulsing there. A count of 0 still moves the TAP to
        /// RunTestIdle, with no pulses.
        /// </summary>
        public void CycleClock(int count, MpsseTransaction transaction)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", count, "count is negative.");
            }

            if (transaction == null)
            {
                // A state change is always included, even when the TAP is already in RunTestIdle,
                // and it starts from the tracked state, so that state has to be right here.
                this.ExecuteCommand(new PulseClockCommand(this.currentState, TapStates.RunTestIdle, count));

                this.currentState = TapStates.RunTestIdle;
            }
            else
            {
                JtagTransaction jt = transaction as JtagTransaction;

                if (jt == null)
                {
                    throw new ArgumentException("transaction object not valid.", "transaction");
                }

                this.QueueCommand(new PulseClockCommand(jt.CurrentState, TapStates.RunTestIdle, count), jt);

                jt.CurrentState = TapStates.RunTestIdle;
            }
        }

        /// <summary>
        /// Shifts through ShiftDR, ends in RunTestIdle and runs at once.
        /// </summary>
        public void WriteDR(byte[] buffer, int offset, int bitCount)
        {
            this.WriteDR(buffer, offset, bitCount, TapStates.RunTestIdle, null);
        }

        public void WriteDR(byte[] buffer, int offset, int bitCount, TapStates nextState)
        {
            this.WriteDR(buffer, offset, bitCount, nextState, null);
        }

        /// <summary>
        /// Writes bitCount bits taken from buffer, starting at byte offset, while in ShiftDR, using
        /// the DR bypass counts and fill value 0, then leaves for nextState.
        /// </summary>
        public void WriteDR(
            byte[] buffer,
            int offset,
            int bitCount,
            TapStates nextState,
            MpsseTransaction transaction)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", offset, "offset is negative.");
            }

            if (bitCount < 0)
            {
                throw new ArgumentOutOfRangeException("bitCount", bitCount, "bitCount is negative.");
            }

            // The capacity check is in bits. With a 4-byte buffer and offset 1 there are 24 bits,
            // so bitCount 25 is rejected. An offset past the end makes the left side negative, so
            // it fails for any bitCount.
            if (((buffer.Length - offset) * 8) < bitCount)
            {
                throw new ArgumentException("The sum of offset and bitCount is greater than the buffer length.");
            }

            if (Enum.IsDefined(typeof(TapStates), nextState) == false)
            {
                throw new InvalidEnumArgumentException("nextState", (int)nextState, typeof(TapStates));
            }

            if (transaction == null)
            {
                this.ExecuteCommand(
                    new WriteCommand(
                    this.currentState,
                    TapStates.ShiftDR,
                    buffer,
                    offset,
                    bitCount,
                    this.preDrBypassBitCount,
                    this.postDrBypassBitCount,
                    0,
                    nextState));

                this.currentState = nextState;
            }
            else
            {
                JtagTransaction jt = transaction as JtagTransaction;

                if (jt == null)
                {
                    throw new ArgumentException("transaction object not valid.", "transaction");
                }

                // The command is built now, with the transaction's state and the current DR bypass
                // counts, but it is sent only when the transaction is executed.
                this.QueueCommand(
                    new WriteCommand(
                    jt.CurrentState,
                    TapStates.ShiftDR,
                    buffer,
                    offset,
                    bitCount,
                    this.preDrBypassBitCount,
                    this.postDrBypassBitCount,
                    0,
                    nextState),
                    jt);

                jt.CurrentState = nextState;
            }
        }

        public void WriteIR(byte[] buffer, int offset, int bitCount)
        {
            this.WriteIR(buffer, offset, bitCount, TapStates.RunTestIdle, null);
        }

        public void WriteIR(byte[] buffer, int offset, int bitCount, TapStates nextState)
        {
            this.WriteIR(buffer, offset, bitCount, nextState, null);
        }

        /// <summary>
        /// Same as WriteDR, but through ShiftIR with the IR bypass counts and fill value 255, so
        /// bypass bytes are all ones.
        /// </summary>
        public void WriteIR(
            byte[] buffer,
            int offset,
            int bitCount,
            TapStates nextState,
            MpsseTransaction transaction)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", offset, "offset is negative.");
            }

            if (bitCount < 0)
            {
                throw new ArgumentOutOfRangeException("bitCount", bitCount, "bitCount is negative.");
            }

            if (((buffer.Length - offset) * 8) < bitCount)
            {
                throw new ArgumentException("The sum of offset and bitCount is greater than the buffer length.");
            }

            if (Enum.IsDefined(typeof(TapStates), nextState) == false)
            {
                throw new InvalidEnumArgumentException("nextState", (int)nextState, typeof(TapStates));
            }

            if (transaction == null)
            {
                this.ExecuteCommand(
                    new WriteCommand(
                    this.currentState,
                    TapStates.ShiftIR,
                    buffer,
                    offset,
                    bitCount,
                    this.preIrBypassBitCount,
                    this.postIrBypassBitCount,
                    255,
                    nextState));

                this.currentState = nextState;
            }
            else
            {
                JtagTransaction jt = transaction as JtagTransaction;

                if (jt == null)
                {
                    throw new ArgumentException("transaction object not valid.", "transaction");
                }

                this.QueueCommand(
                    new WriteCommand(
                    jt.CurrentState,
                    TapStates.ShiftIR,
                    buffer,
                    offset,
                    bitCount,
                    this.preIrBypassBitCount,
                    this.postIrBypassBitCount,
                    255,
                    nextState),
                    jt);

                jt.CurrentState = nextState;
            }
        }

        public void ReadDR(byte[] buffer, int offset, int bitCount)
        {
            this.ReadDR(buffer, offset, bitCount, TapStates.RunTestIdle, null);
        }

        public void ReadDR(byte[] buffer, int offset, int bitCount, TapStates nextState)
        {
            this.ReadDR(buffer, offset, bitCount, nextState, null);
        }

        /// <summary>
        /// Reads bitCount TDO bits into buffer from byte offset, through ShiftDR. ReadCommand fills
        /// whole bytes as they are received but writes the last partial byte in HandleResponse, so
        /// with a transaction the buffer is complete only once the transaction has been executed.
        /// </summary>
        public void ReadDR(
            byte[] buffer,
            int offset,
            int bitCount,
            TapStates nextState,
            MpsseTransaction transaction)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", offset, "offset is negative.");
            }

            if (bitCount < 0)
            {
                throw new ArgumentOutOfRangeException("bitCount", bitCount, "bitCount is negative.");
            }

            // The same capacity check as in WriteDR, here for the buffer that receives the bits.
            if (((buffer.Length - offset) * 8) < bitCount)
            {
                throw new ArgumentException("The sum of offset and bitCount is greater than the buffer length.");
            }

            // nextState may be ShiftDR itself. ReadCommand then reads every bit with clock
            // commands and adds no exit, and a following ReadDR starts there without entering the
            // state again or sending pre-bypass bits.
            if (Enum.IsDefined(typeof(TapStates), nextState) == false)
            {
                throw new InvalidEnumArgumentException("nextState", (int)nextState, typeof(TapStates));
            }

            if (transaction == null)
            {
                // Fill value 0 is used for the bypass bits that ReadCommand clocks out around the
                // data.
                this.ExecuteCommand(
                    new ReadCommand(
                        this.currentState,
                        TapStates.ShiftDR,
                        buffer,
                        offset,
                        bitCount,
                        this.preDrBypassBitCount,
                        this.postDrBypassBitCount,
                        0,
                        nextState));

                this.currentState = nextState;
            }
            else
            {
                JtagTransaction jt = transaction as JtagTransaction;

                if (jt == null)
                {
                    throw new ArgumentException("transaction object not valid.", "transaction");
                }

                this.QueueCommand(
                    new ReadCommand(
                        jt.CurrentState,
                        TapStates.ShiftDR,
                        buffer,
                        offset,
                        bitCount,
                        this.preDrBypassBitCount,
                        this.postDrBypassBitCount,
                        0,
                        nextState),
                    jt);

                jt.CurrentState = nextState;
            }
        }

        public void ReadIR(byte[] buffer, int offset, int bitCount)
        {
            this.ReadIR(buffer, offset, bitCount, TapStates.RunTestIdle, null);
        }

        public void ReadIR(byte[] buffer, int offset, int bitCount, TapStates nextState)
        {
            this.ReadIR(buffer, offset, bitCount, nextState, null);
        }

        /// <summary>
        /// IR counterpart of ReadDR: it uses ShiftIR, the IR bypass counts and fill value 255.
        /// </summary>
        public void ReadIR(
            byte[] buffer,
            int offset,
            int bitCount,
            TapStates nextState,
            MpsseTransaction transaction)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", offset, "offset is negative.");
            }

            if (bitCount < 0)
            {
                throw new ArgumentOutOfRangeException("bitCount", bitCount, "bitCount is negative.");
            }

            if (((buffer.Length - offset) * 8) < bitCount)
            {
                throw new ArgumentException("The sum of offset and bitCount is greater than the buffer length.");
            }

            if (Enum.IsDefined(typeof(TapStates), nextState) == false)
            {
                throw new InvalidEnumArgumentException("nextState", (int)nextState, typeof(TapStates));
            }

            if (transaction == null)
            {
                this.ExecuteCommand(
                    new ReadCommand(
                        this.currentState,
                        TapStates.ShiftIR,
                        buffer,
                        offset,
                        bitCount,
                        this.preIrBypassBitCount,
                        this.postIrBypassBitCount,
                        255,
                        nextState));

                this.currentState = nextState;
            }
            else
            {
                JtagTransaction jt = transaction as JtagTransaction;

                if (jt == null)
                {
                    throw new ArgumentException("transaction object not valid.", "transaction");
                }

                this.QueueCommand(
                    new ReadCommand(
                        jt.CurrentState,
                        TapStates.ShiftIR,
                        buffer,
                        offset,
                        bitCount,
                        this.preIrBypassBitCount,
                        this.postIrBypassBitCount,
                        255,
                        nextState),
                    jt);

                jt.CurrentState = nextState;
            }
        }

        public void WriteReadDR(
            byte[] tdiValue,
            int tdiOffset,
            byte[] tdoValue,
            int tdoOffset,
            int bitCount)
        {
            this.WriteReadDR(tdiValue, tdiOffset, tdoValue, tdoOffset, bitCount, TapStates.RunTestIdle, null);
        }

        public void WriteReadDR(
            byte[] tdiValue,
            int tdiOffset,
            byte[] tdoValue,
            int tdoOffset,
            int bitCount,
            TapStates nextState)
        {
            this.WriteReadDR(tdiValue, tdiOffset, tdoValue, tdoOffset, bitCount, nextState, null);
        }

        /// <summary>
        /// Shifts bitCount bits out of tdiValue while capturing the same number into tdoValue. Each
        /// buffer has its own offset, and each is checked against bitCount separately.
        /// </summary>
        public void WriteReadDR(
            byte[] tdiValue,
            int tdiOffset,
            byte[] tdoValue,
            int tdoOffset,
            int bitCount,
            TapStates nextState,
            MpsseTransaction transaction)
        {
            // All tdiValue checks run before any tdoValue check, so a null tdoValue is reported
            // only after tdiValue passes.
            if (tdiValue == null)
            {
                throw new ArgumentNullException("tdiValue");
            }

            if (tdiOffset < 0)
            {
                throw new ArgumentOutOfRangeException("tdiOffset", tdiOffset, "tdiOffset is negative.");
            }

            if (bitCount < 0)
            {
                throw new ArgumentOutOfRangeException("bitCount", bitCount, "bitCount is negative.");
            }

            // For example, a 2-byte tdiValue with tdiOffset 0 allows up to 16 bits.
            if (((tdiValue.Length - tdiOffset) * 8) < bitCount)
            {
                throw new ArgumentException("The sum of tdiOffset and bitCount is greater than the tdiValue length.");
            }

            if (tdoValue == null)
            {
                throw new ArgumentNullException("tdoValue");
            }

            if (tdoOffset < 0)
            {
                throw new ArgumentOutOfRangeException("tdoOffset", tdoOffset, "tdoOffset is negative.");
            }

            // tdoValue must hold the same bitCount from its own offset; a smaller tdoValue is
            // rejected even when tdiValue fits.
            if (((tdoValue.Length - tdoOffset) * 8) < bitCount)
            {
                throw new ArgumentException("The sum of tdoOffset and bitCount is greater than the tdoValue length.");
            }

            if (Enum.IsDefined(typeof(TapStates), nextState) == false)
            {
                throw new InvalidEnumArgumentException("nextState", (int)nextState, typeof(TapStates));
            }

            if (transaction == null)
            {
                // WriteReadCommand gets both buffers and the DR bypass counts, with fill value 0.
                this.ExecuteCommand(
                    new WriteReadCommand(
                        this.currentState,
                        TapStates.ShiftDR,
                        tdiValue,
                        tdiOffset,
                        tdoValue,
                        tdoOffset,
                        bitCount,
                        this.preDrBypassBitCount,
                        this.postDrBypassBitCount,
                        0,
                        nextState));

                this.currentState = nextState;
            }
            else
            {
                JtagTransaction jt = transaction as JtagTransaction;

                if (jt == null)
                {
                    throw new ArgumentException("transaction object not valid.", "transaction");
                }

                this.QueueCommand(
                    new WriteReadCommand(
                        jt.CurrentState,
                        TapStates.ShiftDR,
                        tdiValue,
                        tdiOffset,
                        tdoValue,
                        tdoOffset,
                        bitCount,
                        this.preDrBypassBitCount,
                        this.postDrBypassBitCount,
                        0,
                        nextState),
                    jt);

                jt.CurrentState = nextState;
            }
        }

        public void WriteReadIR(
            byte[] tdiValue,
            int tdiOffset,
            byte[] tdoValue,
            int tdoOffset,
            int bitCount)
        {
            this.WriteReadIR(tdiValue, tdiOffset, tdoValue, tdoOffset, bitCount, TapStates.RunTestIdle, null);
        }

        public void WriteReadIR(
            byte[] tdiValue,
            int tdiOffset,
            byte[] tdoValue,
            int tdoOffset,
            int bitCount,
            TapStates nextState)
        {
            this.WriteReadIR(tdiValue, tdiOffset, tdoValue, tdoOffset, bitCount, nextState, null);
        }

        /// <summary>
        /// IR counterpart of WriteReadDR, using the IR bypass counts and fill value 255.
        /// </summary>
        public void WriteReadIR(
            byte[] tdiValue,
            int tdiOffset,
            byte[] tdoValue,
            int tdoOffset,
            int bitCount,
            TapStates nextState,
            MpsseTransaction transaction)
        {
            if (tdiValue == null)
            {
                throw new ArgumentNullException("tdiValue");
            }

            if (tdiOffset < 0)
            {
                throw new ArgumentOutOfRangeException("tdiOffset", tdiOffset, "tdiOffset is negative.");
            }

            if (bitCount < 0)
            {
                throw new ArgumentOutOfRangeException("bitCount", bitCount, "bitCount is negative.");
            }

            if (((tdiValue.Length - tdiOffset) * 8) < bitCount)
            {
                throw new ArgumentException("The sum of tdiOffset and bitCount is greater than the tdiValue length.");
            }

            if (tdoValue == null)
            {
                throw new ArgumentNullException("tdoValue");
            }

            if (tdoOffset < 0)
            {
                throw new ArgumentOutOfRangeException("tdoOffset", tdoOffset, "tdoOffset is negative.");
            }

            if (((tdoValue.Length - tdoOffset) * 8) < bitCount)
            {
                throw new ArgumentException("The sum of tdoOffset and bitCount is greater than the tdoValue length.");
            }

            if (Enum.IsDefined(typeof(TapStates), nextState) == false)
            {
                throw new InvalidEnumArgumentException("nextState", (int)nextState, typeof(TapStates));
            }

            if (transaction == null)
            {
                this.ExecuteCommand(
                    new WriteReadCommand(
                        this.currentState,
                        TapStates.ShiftIR,
                        tdiValue,
                        tdiOffset,
                        tdoValue,
                        tdoOffset,
                        bitCount,
                        this.preIrBypassBitCount,
                        this.postIrBypassBitCount,
                        255,
                        nextState));

                this.currentState = nextState;
            }
            else
            {
                JtagTransaction jt = transaction as JtagTransaction;

                if (jt == null)
                {
                    throw new ArgumentException("transaction object not valid.", "transaction");
                }

                this.QueueCommand(
                    new WriteReadCommand(
                        jt.CurrentState,
                        TapStates.ShiftIR,
                        tdiValue,
                        tdiOffset,
                        tdoValue,
                        tdoOffset,
                        bitCount,
                        this.preIrBypassBitCount,
                        this.postIrBypassBitCount,
                        255,
                        nextState),
                    jt);

                // Any command queued after this one starts from nextState.
                jt.CurrentState = nextState;
            }
        }
    }
}
