using System;

namespace IxviTec.Server.Scripting
{
    /// <summary>
    /// Attribute for decoration of class functions to make them available for scripting.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=false, Inherited=true)]
    public class CommandScriptingAttribute : Attribute
    {
        private string commandName;

        public CommandScriptingAttribute(string commandName)
        {
            this.commandName = commandName;
        }

        /// <summary>
        /// Returns the name of the SCPI command.
        /// </summary>
        public string CommandName
        {
            get { return this.commandName; }
        }
    }
}
