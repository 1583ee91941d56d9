/*
 * Sends one request frame that carries only command code 0x07 and no payload, then turns the data
 * of an Ack reply into firmware information through TlvUtility.DecodeFirmwareInfo and keeps it as
 * the command's return value.
 */
using IxviTec.Server.Commands;
using IxviTec.Client;
using IxviTec.Server.Communication;
using IxviTec.Server.Util;

namespace IxviTec.Server.Commands
{
    public class GetFirmwareInfoCommand : Command
    {
        public const int GetFirmwareInfoCommandCode = 0x07;

        public GetFirmwareInfoCommand() : base(1)
        {
        }

        protected override void InterpretCommand()
        {
            // A first entry that is null or not a ResponseFrame is reported as a timeout.
            ResponseFrame response = ResponseFrames[0] as ResponseFrame;
            if (response == null)
            {
                throw new IxviTecException("A timeout occurred while sending a 'GetFWInfo' command.");
            }

            if (response.Status == ResponseFrameStatus.Ack)
            {
                //get data 
                byte[] data = response.GetData();

                //decode
                var info = TlvUtility.DecodeFirmwareInfo(data);

                this.internalReturnValue = info;
            }
            else
            {
                // Any status other than Ack ends the command here, without decoding data.
                throw new IxviTecException("Nak received while sending a 'GetFWInfo' command.");
            }
        }

        /// <summary>
        /// Prepares the request frame to be written.
        /// </summary>
        protected override void PrepareCommand()
        {
            RequestFrame frame = new RequestFrame();
            frame.CommandCode = GetFirmwareInfoCommandCode;
            // Slot 0 exists because the base constructor was given a count of 1, which makes the
            // list a one-element RequestFrame array.
            this.RequestFrames[0] = frame;
        }
    }
}
