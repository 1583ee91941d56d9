/*
 * Sends a single framed request with command code 0xb1 and no data bytes, then throws unless the
 * one response frame is present and acknowledged. PrepareCommand fills the request slot, and
 * InterpretCommand checks the matching response slot.
 */
using System;
using IxviTec.Server.Communication;
using IxviTec.Server.CommGate;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
	internal class BreakpointPollingStopCommand : Command
	{
		public const int BreakpointPollingStopCommandCode = 0xb1;

		public BreakpointPollingStopCommand() : base(1)
		{
		}

		protected override void InterpretCommand()
		{
			ResponseFrame response = (ResponseFrame) ResponseFrames[0];
			if (response == null) {
				throw new ApplicationException("Timeout occurred while sending 'Breakpoint Polling Stop' command.");
			} else if (response.Status != ResponseFrameStatus.Ack) {
				throw new ApplicationException("NAK received while sending a 'Breakpoint Polling Stop' command.");
			}
		}

		protected override void PrepareCommand()
		{
			// There is no SetData call, so the frame carries only its command code.
			RequestFrame request = new RequestFrame();
			request.CommandCode = BreakpointPollingStopCommandCode;

			RequestFrames[0] = request;
		}
	}
}
