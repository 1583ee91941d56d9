/*
 * Records one reflected method registered for a scripting command path: its MethodInfo, its
 * parameters, its return type and whether its last parameter is an ITransaction.
 * CommandEngine.AddMethod links items sharing a path through Next, and FindMethod walks that chain
 * comparing parameter counts.
 */
using System;
using System.Reflection;

namespace IxviTec.Server.Scripting
{
    internal class MethodItem
    {
        private MethodInfo method;
        private ParameterInfo[] parameters;
        private Type returnType;
        /// <summary>
        /// Next item on the same command path; null ends the chain.
        /// </summary>
        private MethodItem next;
        private bool hasTransactionParameter;

        public MethodInfo Method
        {
            get { return this.method; }
            set { this.method = value; }
        }

        public ParameterInfo[] Parameters
        {
            get { return this.parameters; }
            set { this.parameters = value; }
        }

        public Type ReturnType
        {
            get { return this.returnType; }
            set { this.returnType = value; }
        }

        public MethodItem Next
        {
            get { return this.next; }
            set { this.next = value; }
        }

        public bool HasTransactionParameter
        {
            get { return this.hasTransactionParameter; }
            set { this.hasTransactionParameter = value; }
        }
    }
}
