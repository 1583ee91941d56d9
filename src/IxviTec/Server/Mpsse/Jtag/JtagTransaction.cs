/*
 * Holds a queued MPSSE transaction's TAP states: the state it must start from and the state
 * reached after its queued commands. JtagInterface advances CurrentState as it queues each command
 * and compares StartState before executing the transaction.
 */
namespace IxviTec.Server.Mpsse.Jtag
{
    using IxviTec.Server.Mpsse;
    using IxviTec.Server.Mpsse.Commands;
    using IxviTec.Server.Mpsse.Jtag.Commands;

    internal class JtagTransaction : MpsseTransaction
    {
        private TapStates startState;
        private TapStates currentState;

        public JtagTransaction(JtagInterface owner, TapStates startState)
            : base(owner)
        {
            this.startState = startState;
            this.currentState = startState;
        }

        public TapStates StartState
        {
            get { return this.startState; }
        }

        public TapStates CurrentState
        {
            get { return this.currentState; }
            set { this.currentState = value; }
        }
    }
}
