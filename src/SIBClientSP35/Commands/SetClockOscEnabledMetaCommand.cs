using System;
using IxviTec.Server.Commands;
using IxviTec.Client;

namespace SIBClientSP35.Commands
{
    /// <summary>
    /// Enable or disable the full speed clock.
    /// </summary>
    internal class SetClockOscEnabledMetaCommand : MetaCommand
    {
        /// <summary>
        /// Enable or disable the clock.
        /// </summary>
        private bool enabled;

        /// <summary>
        /// Master board Port
        /// </summary>
        private MasterBoardPort masterBoardPort;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SetClockOscEnabledMetaCommand()
            : base(2)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="masterBoardPort">Port to communicate with the master board</param>
        /// <param name="enabled">Enable or disable the clock.</param>
        public SetClockOscEnabledMetaCommand(MasterBoardPort masterBoardPort, bool enabled)
            : base(2)
        {
            this.enabled = enabled;
            this.masterBoardPort = masterBoardPort;
        }

        /// <summary>
        /// Interpret the command.
        /// </summary>
        protected override void InterpretCommand()
        {
        }

        /// <summary>
        /// Prepare the command.
        /// </summary>
        protected override void PrepareCommand()
        {
            // 2048 is bit 11 of port 129. It is first made an output, then driven high for enabled
            // or low for disabled.
            this.SubCommands[0] = new GpioDirectionWriteCommand(this.masterBoardPort, (GpioPort)Convert.ToByte(129), 2048, 2048);
            this.SubCommands[1] = new GpioWriteCommand(this.masterBoardPort, (GpioPort)Convert.ToByte(129), 2048, this.enabled ? 2048 : 0);
        }
    }
}
