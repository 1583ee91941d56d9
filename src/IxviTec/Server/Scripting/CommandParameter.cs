/*
 * Holds one parsed script parameter as either a single string or an ArrayList of values.
 * CommandEngine.ConvertParameter checks IsArrayParameter to decide whether to build an array
 * argument or a scalar one.
 */
using System;
using System.Collections;

namespace IxviTec.Server.Scripting
{
    [Serializable]
    internal class CommandParameter
    {
        private string value;
        private ArrayList arrayValue;

        public CommandParameter(string value)
        {
            this.value = value;
            this.arrayValue = null;
        }

        public CommandParameter(ArrayList values)
        {
            this.value = null;
            this.arrayValue = values;
        }

        /// <summary>
        /// True whenever Value is null, including after Value is set to null; ArrayValue itself is
        /// not checked.
        /// </summary>
        public bool IsArrayParameter
        {
            get { return (this.Value == null); }
        }

        public string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public ArrayList ArrayValue
        {
            get { return this.arrayValue; }
        }
    }
}
