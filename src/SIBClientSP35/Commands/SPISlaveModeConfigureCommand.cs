/*
 * Builds one request frame with command code 0xC7 and a one-byte payload that switches SPI slave
 * mode on (1) or off (0), then checks that the device acknowledged it.
 */
namespace SIBClientSP35.Commands
{
    using System;
    using IxviTec.Server.Commands;
    using IxviTec.Server.Communication;

    internal class SPISlaveModeConfigureCommand : IxviTec.Server.Commands.Command
    {
        private bool enableSpiSlaveMode;

        public const int SPISlaveModeConfigureCommandCode = 0xC7;

        public SPISlaveModeConfigureCommand(bool enableSpiSlaveMode)
            : base(1)
        {
            this.enableSpiSlaveMode = enableSpiSlaveMode;
        }

        protected override void InterpretCommand()
        {
            ResponseFrame responseFrame = (ResponseFrame)(ResponseFrames[0]);
            // A null first response frame is treated as a timeout, and any status other than Ack
            // is reported as a NAK; both cases throw instead of returning.
            if (responseFrame == null)
            {
                throw new ApplicationException("Timeout occurred while sending 'SPI Slave Mode Configure' command.");
            }

            if (responseFrame.Status != ResponseFrameStatus.Ack)
            {
                throw new ApplicationException("NAK received while sending a 'SPI Slave Mode Configure' command.");
            }
        }

        protected override void PrepareCommand()
        {
            const int spiSlaveModeConfigDatalength = 1;
            byte[] spiSlaveModeConfigCmdPayload = new byte[spiSlaveModeConfigDatalength];
            // The flag is sent as exactly 1 or 0 in the single payload byte.
            spiSlaveModeConfigCmdPayload[0] = (byte) (enableSpiSlaveMode ? 1 : 0);

            RequestFrame requestFrame = new RequestFrame();
            requestFrame.CommandCode = SPISlaveModeConfigureCommandCode;
            requestFrame.SetData(spiSlaveModeConfigCmdPayload);
            RequestFrames[0] = requestFrame;
        }
    }
}
