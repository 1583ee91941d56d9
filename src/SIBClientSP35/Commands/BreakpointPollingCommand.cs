/*
 * Sends one framed request carrying a flag byte and two 16-bit breakpoint values, and accepts only
 * an acknowledged reply. PrepareCommand builds the single request frame from the fields, and
 * InterpretCommand checks the single response frame, throwing when it is missing or not an Ack.
 */
using System;
using IxviTec.Server.Communication;
using IxviTec.Server.CommGate;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
	internal class BreakpointPollingCommand : Command
	{
		public const int BreakpointPollingCommandCode = 0xb0;
		private int breakpoint1;
		private int breakpoint2;
		private bool usePmaFix;

		/// <summary>
		/// One-breakpoint form, which fills the second slot with 0xffff.
		/// </summary>
		public BreakpointPollingCommand(
		    int breakpoint1,
		    bool usePmaFix) : this(breakpoint1, 0xffff, usePmaFix)
		{
		}

		public BreakpointPollingCommand(
		    int breakpoint1,
		    int breakpoint2,
		    bool usePmaFix) : base(1)
		{
			this.Breakpoint1 = breakpoint1;
			this.Breakpoint2 = breakpoint2;
			this.usePmaFix = usePmaFix;
		}

		public int Breakpoint1
		{
			get { return breakpoint1; }
			set { breakpoint1 = value; }
		}

		public int Breakpoint2
		{
			get { return breakpoint2; }
			set { breakpoint2 = value; }
		}

		public bool UsePmaFix
		{
			get { return usePmaFix; }
			set { usePmaFix = value; }
		}

		protected override void InterpretCommand()
		{
			ResponseFrame response = (ResponseFrame) ResponseFrames[0];
			// An empty response slot is reported as a timeout, and any other non-Ack status as a
			// NAK.
			if (response == null) {
				throw new ApplicationException("Timeout occurred while sending 'Breakpoint Polling' command.");
			} else if (response.Status != ResponseFrameStatus.Ack) {
				throw new ApplicationException("NAK received while sending a 'Breakpoint Polling' command.");
			}
		}

		protected override void PrepareCommand()
		{
			int temp1, temp2;
			// The smaller value is always sent first, whatever order the caller used. For example,
			// breakpoint1 0x1200 and breakpoint2 0x0800 give the bytes 0x08 0x00 0x12 0x00 after
			// the flag byte.
			if (breakpoint1 > breakpoint2) {
				temp1 = breakpoint2;
				temp2 = breakpoint1;
			} else {
				temp1 = breakpoint1;
				temp2 = breakpoint2;
			}
			byte[] requestData = new byte[5];
			requestData[0] = (byte)(usePmaFix ? 0x01 : 0x00);
			// Only the low 16 bits of each value are sent, high byte first.
			requestData[1] = (byte)((temp1>>8) & 0xff);
			requestData[2] = (byte)((temp1>>0) & 0xff);
			requestData[3] = (byte)((temp2>>8) & 0xff);
			requestData[4] = (byte)((temp2>>0) & 0xff);

			RequestFrame request = new RequestFrame();
			request.CommandCode = BreakpointPollingCommandCode;
			request.SetData(requestData);

			RequestFrames[0] = request;
		}
	}
}
