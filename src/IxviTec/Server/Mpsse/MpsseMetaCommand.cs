using System.Collections.Generic;
using System.IO;

namespace IxviTec.Server.Mpsse
{
	/// <summary>
	/// Abstract class for meta (or compound) mpsse commands.
	/// </summary>
	public abstract class MpsseMetaCommand : MpsseCommand
    {
		private IList<MpsseCommand> subCommands;
        
        /// <summary>
        /// Constructor for derived compound commands.
        /// </summary>
        public MpsseMetaCommand() : base()
        {
			this.subCommands = new List<MpsseCommand>();
        }

		/// <summary>
		/// Constructor for derived compound commands with capacity parameter.
		/// </summary>
		public MpsseMetaCommand(int capacity) : base()
		{
			this.subCommands = new List<MpsseCommand>(capacity);
		}

		/// <summary>
		/// Gets subcommands list.
		/// </summary>
        protected IList<MpsseCommand> SubCommands
        {
            get { return this.subCommands; }
        }

		/// <summary>
		/// Returns the number of bytes to be read from ftd chip.
		/// </summary>
        protected internal sealed override int RxByteCount
        {
			get
			{
				int count = 0;
				for (int i=0; i<this.subCommands.Count; i++)
				{
					count += this.subCommands[i].RxByteCount;
				}

                return count;
            }
		}

		/// <summary>
		/// Returns the number of bytes to write to ftd chip.
		/// </summary>
        protected internal sealed override int TxByteCount
        {
			get
			{
				int count = 0;
				for (int i=0; i<this.subCommands.Count; i++)
				{
					count += this.subCommands[i].TxByteCount;
				}

				return count;
			}
        }

		/// <summary>
		/// Helper method to serialize subcommand list to output stream.
		/// </summary>
		/// <param name="s">Output stream</param>
		protected internal sealed override void SerializeRequest(Stream s)
        {
			for (int i=0; i<this.subCommands.Count; i++)
			{
				this.subCommands[i].SerializeRequest(s);
			}
        }

		/// <summary>
        /// Helper method to deserialize input stream to subcommand list.
		/// </summary>
		/// <param name="s">Input stream</param>
		protected internal sealed override void DeserializeResponse(Stream s)
        {
			for (int i=0; i<this.subCommands.Count; i++)
			{
				this.subCommands[i].DeserializeResponse(s);
			}

			// HandleResponse runs only after every subcommand has read its bytes, so it can
			// combine their return values.
			HandleResponse();
        }

        /// <summary>
        /// Calls after deserialization.
        /// Handle a command responses (i.e. convert them internaly if necessary).
        /// </summary>
        protected abstract void HandleResponse();
    }
}
