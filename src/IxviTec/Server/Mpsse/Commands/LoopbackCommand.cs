/*
 * Writes one byte that turns loopback on or off and expects no reply.
 */
using System.IO;

namespace IxviTec.Server.Mpsse.Commands
{
	public class LoopbackCommand : MpsseCommand
	{
		private bool connectTdiToTdo;

		public LoopbackCommand(bool connectTdiToTdo)
		{
			this.connectTdiToTdo = connectTdiToTdo;
		}

		public bool ConnectTdiToTdo
		{
			get { return connectTdiToTdo; }
		}

		protected internal override int RxByteCount
		{
			get { return 0; }
		}

		protected internal override int TxByteCount
		{
			get { return 1; }
		}

		public override object ReturnValue
		{
			get { return null; }
		}

		protected internal override void SerializeRequest(Stream s)
		{
			// Uses the base-class constants LOOPBACK_START when connecting and LOOPBACK_END
			// otherwise.
			s.WriteByte(connectTdiToTdo ? LOOPBACK_START : LOOPBACK_END);
		}

		protected internal override void DeserializeResponse(Stream s)
		{
			// No-op.
		}

		public override string ToString()
		{
			return connectTdiToTdo ? "[LOOPBACK ENABLED]" : "[LOOPBACK DISABLED]";
		}
	}
}
