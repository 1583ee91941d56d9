/*
 * Packs an SPI configuration into a seven-byte payload for one 0xC3 request frame and throws if
 * the response is missing or not an Ack. The configuration sits in a settable property, so it can
 * be changed after construction as long as that happens before PrepareCommand builds the frame.
 */
using System;
using IxviTec.Server.Commands;
using IxviTec.Server.Communication;

namespace SIBClientSP35.Commands
{
    internal class SpiConfigureCommand : Command
    {
        private SIBInterfaceSP35.SpiConfiguration configuration;

        public const int SpiConfigureCommandCode = 0xC3;

        public SpiConfigureCommand(SIBInterfaceSP35.SpiConfiguration configuration)
            : base(1)
        {
            Configuration = configuration;
        }

        public SIBInterfaceSP35.SpiConfiguration Configuration
        {
            get { return configuration; }
            set { configuration = value; }
        }

        protected override void InterpretCommand()
        {
            ResponseFrame responseFrame = (ResponseFrame)(ResponseFrames[0]);
            if (responseFrame == null)
            {
                throw new ApplicationException("Timeout occurred while sending 'SPI Configure' command.");
            }

            if (responseFrame.Status != ResponseFrameStatus.Ack)
            {
                throw new ApplicationException("NAK received while sending a 'SPI Configure' command.");
            }
        }

        protected override void PrepareCommand()
        {
            const int SpiConfigDatalength = 7;
            byte[] spiConfigCmdPayload = new byte[SpiConfigDatalength];

            // DataRate is written big-endian across bytes 0 to 3, so 1000000 (0x000F4240) becomes
            // 00 0F 42 40.
            spiConfigCmdPayload[0] = (byte)((configuration.DataRate >> 24) & 0xFF);
            spiConfigCmdPayload[1] = (byte)((configuration.DataRate >> 16) & 0xFF);
            spiConfigCmdPayload[2] = (byte)((configuration.DataRate >> 8) & 0xFF);
            spiConfigCmdPayload[3] = (byte)(configuration.DataRate & 0xFF);
            // Polarity and phase share one byte through a bitwise OR, which keeps them apart only
            // if their enum values use different bits.
            spiConfigCmdPayload[4] = (byte)(((byte)configuration.ClockPolarity) |
                ((byte)configuration.ClockPhase));
            spiConfigCmdPayload[5] = (byte)configuration.ChipSelectLevel;
            // Bytes 5 and 6 each take the whole enum value cast to a byte.
            spiConfigCmdPayload[6] = (byte)configuration.DataLength;

            RequestFrame requestFrame = new RequestFrame();
            requestFrame.CommandCode = SpiConfigureCommandCode;
            requestFrame.SetData(spiConfigCmdPayload);
            RequestFrames[0] = requestFrame;
        }
    }
}
