using System;
using IxviTec.Server.Commands;
using IxviTec.Client;

namespace SIBClientSP35.Commands
{
    /// <summary>
    /// Meta command to enable or disable the I2C bus.
    /// </summary>
    internal class SetI2CBusEnabledMetaCommand : MetaCommand
    {
        /// <summary>
        /// If true, SIB 6.0 I2C bus is enabled.  If false, the bus is disabled.
        /// </summary>
        private bool enabled;

        /// <summary>
        /// Master board Port
        /// </summary>
        private MasterBoardPort masterBoardPort;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SetI2CBusEnabledMetaCommand()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="masterBoardPort">Port to communicate with the master board</param>
        /// <param name="enabled">Enable or disable the bus.</param>
        public SetI2CBusEnabledMetaCommand(MasterBoardPort masterBoardPort, bool enabled)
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
            // Mask 0x003 covers bits 0 and 1 of port 128. Enabling sets them as outputs driven
            // low; disabling only turns them back into inputs.
            if (this.enabled)
            {
                this.SubCommands.Add(new GpioDirectionWriteCommand(this.masterBoardPort, (GpioPort)Convert.ToByte(128), 0x003, 0x003));
                this.SubCommands.Add(new GpioWriteCommand(this.masterBoardPort, (GpioPort)Convert.ToByte(128), 0x003, 0x000));
            }
            else
            {
                this.SubCommands.Add(new GpioDirectionWriteCommand(this.masterBoardPort, (GpioPort)Convert.ToByte(128), 0x003, 0x000)); ;
            }
        }
    }
}
