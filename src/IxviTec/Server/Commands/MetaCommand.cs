using System.Collections;
using System.Collections.Generic;

namespace IxviTec.Server.Commands
{
    /// <summary>
    /// A command built of sub-commands. Their request frames are sent as this command's frames,
    /// and the replies are split back by position, each sub-command taking as many as it sent.
    /// </summary>
    public abstract class MetaCommand : Command
    {
        private readonly int subCommandCount;
        private List<Command> subCommands;

        protected MetaCommand()
        {
        }

        protected MetaCommand(int subCommandCount)
        {
            // The frames still go to the growable list of Command(); only the sub-command slots
            // are fixed, to be assigned by index in PrepareCommand.
            this.subCommandCount = subCommandCount;
            this.subCommands = new List<Command>(new Command[subCommandCount]);
        }

        protected IList<Command> SubCommands
        {
            get
            {
                if (subCommands == null)
                {
                    subCommands = new List<Command>();
                }
                return subCommands;
            }
        }

        public override IList GenerateRequestFrames()
        {
            // Each run starts from empty slots, so a second run does not repeat sub-commands.
            subCommands = new List<Command>(new Command[subCommandCount]);
            PrepareCommand();
            RequestFrames.Clear();
            foreach (Command subCommand in subCommands)
            {
                foreach (object frame in subCommand.GenerateRequestFrames())
                {
                    RequestFrames.Add(frame);
                }
            }
            return RequestFrames;
        }

        public override object HandleResponseFrames(IList responseFrames)
        {
            ArrayList frames = ArrayList.Adapter(responseFrames);
            int index = 0;
            foreach (Command subCommand in subCommands)
            {
                int count = subCommand.RequestFrames.Count;
                subCommand.HandleResponseFrames(frames.GetRange(index, count));
                index += count;
            }
            return base.HandleResponseFrames(responseFrames);
        }
    }
}
