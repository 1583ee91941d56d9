/*
 * Holds one command produced by CommandParser: an optional board id, the path nodes and their
 * colon-joined form used as the CommandEngine lookup key, a query flag, the raw parameters and an
 * optional format string for the query result.
 */
using System;
using System.Collections;

namespace IxviTec.Server.Scripting
{
    [Serializable]
    internal class ScriptingCommand
    {
        private string boardId;
        private bool isQuery;
        private ArrayList commandPath;
        /// <summary>
        /// Path nodes joined with ':' by the parser, so nodes "a" and "b" give "a:b". It is matched
        /// case-insensitively in CommandEngine's lookup table.
        /// </summary>
        private string compoundCommandPath;
        /// <summary>
        /// Holds CommandParameter items, which CommandEngine casts back one by one.
        /// </summary>
        private ArrayList parameters;
        private string formatSpecifier;

        public ScriptingCommand()
        {
            this.boardId = "";
            this.isQuery = false;
            this.commandPath = new ArrayList();
            this.parameters = new ArrayList();
            // While this stays null, CommandEngine.FormatReturnValue falls back to "{0}".
            this.formatSpecifier = null;
        }

        public string BoardId
        {
            get { return this.boardId; }
            set { this.boardId = value; }
        }

        public bool IsQuery
        {
            get { return this.isQuery; }
            set { this.isQuery = value; }
        }

        public ArrayList CommandPath
        {
            get { return this.commandPath; }
        }

        public string CompoundCommandPath
        {
            get { return this.compoundCommandPath; }
            set { this.compoundCommandPath = value; }
        }

        public ArrayList Parameters
        {
            get { return this.parameters; }
            set { this.parameters = value; }
        }

        public string FormatSpecifier
        {
            get { return this.formatSpecifier; }
            set { this.formatSpecifier = value; }
        }
    }
}
