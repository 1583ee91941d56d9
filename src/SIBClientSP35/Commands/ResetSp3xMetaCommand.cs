/*
 * Builds a fixed power-down, discharge and power-up sequence for the target as sub-commands on
 * GPIO ports 0 and 1. The sequence disables I2C, drives the control pins low and discharges. It
 * then sets the two mode pins for the chosen operation mode, on port 0 for the onboard bus or on
 * the port 1 pair otherwise. Finally it enables EN_VBAT and optionally EN_XCLK, raises both reset
 * pins and re-enables the selected I2C bus. The GPIO constants are bit numbers; PP2 and XRESET
 * share bit 9 but are used on different ports. InterpretCommand sets nothing.
 */
using IxviTec.Client;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    /// <summary>
    /// Meta command to put the device in a known state (latch-up recovery).
    /// </summary>
    internal class ResetSp3xMetaCommand : MetaCommand
    {
        #region GPIO mapping

        /// <summary>
        /// PP0
        /// </summary>
        private const int PP0 = 0;

        /// <summary>
        /// PP1
        /// </summary>
        private const int PP1 = 1;

        /// <summary>
        /// PP2
        /// </summary>
        private const int PP2 = 9;

        /// <summary>
        /// XRESET
        /// </summary>
        private const int XRESET = 9;

        /// <summary>
        /// P_PP0
        /// </summary>
        private const int P_PP0 = 12;

        /// <summary>
        /// P_PP1
        /// </summary>
        private const int P_PP1 = 10;

        /// <summary>
        /// P_XRESET
        /// </summary>
        private const int P_XRESET = 14;

        /// <summary>
        /// Discharge
        /// </summary>
        private const int DISCHARGE = 6;

        /// <summary>
        /// EN_VBAT
        /// </summary>
        private const int EN_VBAT = 13;

        /// <summary>
        /// EN_XCLK
        /// </summary>
        private const int EN_XCLK = 11;

        /// <summary>
        /// I2C_PULLUP
        /// </summary>
        private const int I2C_PULLUP = 7;

        #endregion

        /// <summary>
        /// Operational mode to program.
        /// </summary>
        private SIBInterfaceSP35.OperationMode mode;

        /// <summary>
        /// I2C Bus selected
        /// </summary>
        private SIBInterfaceSP35.I2CBusStatus bus;

        /// <summary>
        /// True to start up with Testmode if in Normal mode, False to start cropped to normal mode
        /// </summary>
        private bool startWithHRFinTestMode;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ResetSp3xMetaCommand(SIBInterfaceSP35.OperationMode mode, SIBInterfaceSP35.I2CBusStatus bus, bool startWithHRFinTestMode)
        {
            // No sub-command count is passed to the base constructor. PrepareCommand appends every
            // step with SubCommands.Add, so steps are listed in the order they are added.
            this.mode = mode;
            this.bus = bus;
            this.startWithHRFinTestMode = startWithHRFinTestMode;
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
            int mask;
            int value;

            // Reset I2C IOs
            this.SubCommands.Add(new I2CEnableCommand(SIBInterfaceSP35.I2CBusStatus.Disabled));

            // Misc setup
            mask = (1 << PP0) | (1 << PP1) | (1 << XRESET);
            // The port 0 pins PP0, PP1 and XRESET (mask 0x203) get direction value 0 and are then
            // written low.
            value = 0;
            this.SubCommands.Add(new GpioDirectionWriteCommand(GpioPort.GPIO_PORT_0, mask, value));

            mask = (1 << PP0) | (1 << PP1) | (1 << XRESET);
            value = 0;
            this.SubCommands.Add(new GpioWriteCommand(GpioPort.GPIO_PORT_0, mask, value));

            // The port 1 mask covers bits 6, 7 and 9 to 14 (0x7EC0); only I2C_PULLUP (0x80) gets
            // direction value 1.
            mask = (1 << PP2) | (1 << P_PP1) | (1 << P_PP0) | (1 << P_XRESET) | (1 << DISCHARGE) | (1 << I2C_PULLUP) | (1 << EN_VBAT) | (1 << EN_XCLK);
            value = (1 << I2C_PULLUP);
            this.SubCommands.Add(new GpioDirectionWriteCommand(GpioPort.GPIO_PORT_1, mask, value));

            // The same pins minus I2C_PULLUP (mask 0x7E40) are written to 0, so EN_VBAT, EN_XCLK,
            // DISCHARGE, P_XRESET, PP2 and P_PP0/P_PP1 all start at 0.
            mask = (1 << PP2) | (1 << P_PP1) | (1 << P_PP0) | (1 << P_XRESET) | (1 << DISCHARGE) | (1 << EN_VBAT) | (1 << EN_XCLK);
            value = 0;
            this.SubCommands.Add(new GpioWriteCommand(GpioPort.GPIO_PORT_1, mask, value));

            // Wait 5ms for users to remove device
            this.SubCommands.Add(new SleepCommand(5000));

            // Latch up recovery:
            mask = (1 << DISCHARGE);
            // DISCHARGE is set alone. It stays high through the mode-pin setup and is cleared only
            // at the EN_VBAT step.
            value = (1 << DISCHARGE);
            this.SubCommands.Add(new GpioWriteCommand(GpioPort.GPIO_PORT_1, mask, value));

            // Wait 100ms for external circuits to discharge
            this.SubCommands.Add(new SleepCommand(100000));

            // Split PP0
            if (bus == SIBInterfaceSP35.I2CBusStatus.OnboardI2CBusEnabled)
            {
                // On the onboard bus the mode is encoded on port 0 as PP0 and PP1: Test 00, Debug
                // PP0 only, Program PP1 only, and Normal or any other value both. Example: Debug
                // writes value 0x001 under mask 0x003. P_PP0 and P_PP1 stay at the 0 written
                // earlier.
                mask = (1 << PP0) | (1 << PP1);

                switch (mode)
                {
                    case SIBInterfaceSP35.OperationMode.Test:
                        value = (0 << PP0) | (0 << PP1);
                        break;

                    case SIBInterfaceSP35.OperationMode.Debug:
                        value = (1 << PP0) | (0 << PP1);
                        break;

                    case SIBInterfaceSP35.OperationMode.Program:
                        value = (0 << PP0) | (1 << PP1);
                        break;

                    case SIBInterfaceSP35.OperationMode.Normal:
                        value = (1 << PP0) | (1 << PP1);
                        break;

                    default:
                        value = (1 << PP0) | (1 << PP1);
                        break;
                }

                this.SubCommands.Add(new GpioWriteCommand(GpioPort.GPIO_PORT_0, mask, value));

                mask = (1 << PP2);
                // PP2 goes high only in Normal mode without startWithHRFinTestMode; in any other
                // case 0 is written to bit 9 of port 1.
                value = ((this.mode == SIBInterfaceSP35.OperationMode.Normal && !startWithHRFinTestMode) ? 1 : 0) << PP2;
                this.SubCommands.Add(new GpioWriteCommand(GpioPort.GPIO_PORT_1, mask, value));

                // Wait 12ms to allow VBAT to settle
                this.SubCommands.Add(new SleepCommand(12000));
            }
            else
            {
                // For any other bus setting the same mode encoding goes to port 1 bits 12 and 10
                // (Debug gives 0x1000 under mask 0x1400). Port 0 PP0 and PP1 and port 1 PP2 stay
                // at 0.
                mask = (1 << P_PP0) | (1 << P_PP1);

                switch (mode)
                {
                    case SIBInterfaceSP35.OperationMode.Test:
                        value = (0 << P_PP0) | (0 << P_PP1);
                        break;

                    case SIBInterfaceSP35.OperationMode.Debug:
                        value = (1 << P_PP0) | (0 << P_PP1);
                        break;

                    case SIBInterfaceSP35.OperationMode.Program:
                        value = (0 << P_PP0) | (1 << P_PP1);
                        break;

                    case SIBInterfaceSP35.OperationMode.Normal:
                        value = (1 << P_PP0) | (1 << P_PP1);
                        break;

                    default:
                        value = (1 << P_PP0) | (1 << P_PP1);
                        break;
                }

                this.SubCommands.Add(new GpioWriteCommand(GpioPort.GPIO_PORT_1, mask, value));
            }

            // Drive EN_VBAT and release DISCHARGE
            mask = ((1 << EN_VBAT) | (1 << DISCHARGE));
            // One write sets EN_VBAT and clears DISCHARGE together (mask 0x2040, value 0x2000).
            value = (1 << EN_VBAT);
            this.SubCommands.Add(new GpioWriteCommand(GpioPort.GPIO_PORT_1, mask, value));

            // Drive EN_XCLK
            if (this.mode == SIBInterfaceSP35.OperationMode.Normal && !startWithHRFinTestMode)
            {
                // EN_XCLK uses the same condition as PP2; in every other case it stays at 0 from
                // the initial write.
                mask = (1 << EN_XCLK);
                value = (1 << EN_XCLK);
                this.SubCommands.Add(new GpioWriteCommand(GpioPort.GPIO_PORT_1, mask, value));
            }

            // Wait 12ms to allow VBAT to settle
            this.SubCommands.Add(new SleepCommand(12000));

            // Drive XRESET
            mask = (1 << P_XRESET);
            // Reset is released on both reset pins, port 1 bit 14 first and then port 0 bit 9,
            // before the 6 ms wait.
            value = (1 << P_XRESET);
            this.SubCommands.Add(new GpioWriteCommand(GpioPort.GPIO_PORT_1, mask, value));

            mask = (1 << XRESET);
            value = (1 << XRESET);
            this.SubCommands.Add(new GpioWriteCommand(GpioPort.GPIO_PORT_0, mask, value));

            // Wait 6ms to allow XCLK to settle
            this.SubCommands.Add(new SleepCommand(6000));

            // Setup I2C IOs
            mask = ((1 << PP0) | (1<<PP1));
            // Direction value 1 is restored on both mode pin pairs and PP2, whichever bus is
            // selected, before I2C is re-enabled.
            value = ((1 << PP0) | (1<<PP1));
            this.SubCommands.Add(new GpioDirectionWriteCommand(GpioPort.GPIO_PORT_0, mask, value));

            mask = ((1 << PP2) | (1 << P_PP0) | (1 << P_PP1));
            value = ((1 << PP2) | (1 << P_PP0) | (1 << P_PP1));
            this.SubCommands.Add(new GpioDirectionWriteCommand(GpioPort.GPIO_PORT_1, mask, value));
            // This is the last step; I2C stays disabled for the whole sequence before it.
            this.SubCommands.Add(new I2CEnableCommand(this.bus));
        }
    }
}
