/*
 * Writes the single base-class SEND_IMMEDIATE byte and expects no reply; ToString returns a fixed
 * label.
 */
using System.IO;

namespace IxviTec.Server.Mpsse.Commands
{
	public class SendImmediateCommand : MpsseCommand
	{
		public SendImmediateCommand()
		{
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
			s.WriteByte(SEND_IMMEDIATE);
		}

		protected internal override void DeserializeResponse(Stream s)
		{
			// No-op.
		}

		public override string ToString()
		{
			return "[Send Immediate]";
		}
	}
}
