using System;
using System.Collections;

using IxviTec.Client;
using IxviTec.Server.Communication;

namespace IxviTec.Server.Commands
{
    /// <summary>
    /// Represents a type that is a wrapper around (possibly) several request/response
    /// frames that encapsulate a command.
    /// </summary> 
    public abstract class Command : MarshalByRefObject
    {
        /// <summary>
        /// Private field storing the <see cref="IList"/> instance containing
        /// <see cref="RequestFrame"/> instances.
        /// </summary>
        private IList requestFrames;

        /// <summary>
        /// Private field storing the <see cref="IList"/> instance containing
        /// <see cref="ResponseFrame"/> instances.
        /// </summary>
        private IList responseFrames;

        /// <summary>
        /// Protected field storing the command's response value. If no response
        /// value is expected, the field should be set to <see langword="null"/>.
        /// </summary>
        protected object internalReturnValue;

        /// <summary>
        /// When overriden in a derived class, extracts response value from the 
        /// response frames. The implementation of this method should set the
        /// value of the <see cref="internalReturnValue"/> field (result of interpretation,
        /// where any necessary information has been obtained from response frames).
        /// </summary>
        protected abstract void InterpretCommand();

        /// <summary>
        /// When overriden in a derived class, prepares the request frames that represent
        /// a command. The implementation of this method should add request frames to
        /// the frames stored in the <see cref="RequestFrames"/> collection.
        /// </summary>
        protected abstract void PrepareCommand();

        #region Constructor

        /// <summary>
        /// Initializes the instance.
        /// </summary>
        public Command()
        {
            // The list built by the parameterless constructor is growable. Derived commands add
            // their frames to it in PrepareCommand.
            this.requestFrames = new ArrayList();
        }

        /// <summary>
        /// Initializes the command with a specific amount of request frames.
        /// </summary>
        /// <param name="requestFrameCount">Number of request frames in the command.</param>
        public Command(int requestFrameCount)
        {
            // This constructor makes a fixed-size RequestFrame array. Slots must be assigned by
            // index, and Add would throw. Slots not filled stay null.
            this.requestFrames = new RequestFrame[requestFrameCount];
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the response value of the command.
        /// </summary>
        /// <value>Response value if any, or null otherwise.</value>
        public object ReturnValue
        {
            get
            {
                return internalReturnValue;
            }
        }

        /// <summary>
        /// Gets the <see cref="IList"/> instance of request frames stored 
        /// inside the command.
        /// </summary>
        /// <value>
        /// Reference to the <see cref="IList"/> instance containing 
        /// <see cref="RequestFrame"/> instances.
        /// </value>
        public IList RequestFrames
        {
            get
            {
                return requestFrames;
            }
        }

        /// <summary>
        /// Gets the <see cref="IList"/> instance of response frames stored 
        /// inside the command.
        /// </summary>
        /// <value>
        /// Reference to the <see cref="IList"/> instance containing 
        /// <see cref="ResponseFrame"/> instances.
        /// </value>
        public IList ResponseFrames
        {
            get
            {
                return this.responseFrames;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Generates request frames that represent the command.
        /// </summary>
        /// <returns>
        /// <see cref="IList"/> of <see cref="RequestFrame"/> instances.
        /// </returns>
        public virtual IList GenerateRequestFrames()
        {
            // GenerateRequestFrames writes into the same list every time, so calling it again
            // replaces the frames rather than adding new ones.
            PrepareCommand();

            return requestFrames;
        }

        /// <summary>
        /// Appends response frames to the command and generates a return value.
        /// </summary>
        /// <param name="responseFrames">
        /// <see cref="IList"/> of <see cref="ResponseFrame"/> instances.
        /// </param>
        /// <returns>
        /// Generated response value.
        /// </returns>
        public virtual object HandleResponseFrames(IList responseFrames)
        {
            // The list is stored before InterpretCommand runs, because the override reads it
            // through ResponseFrames.
            this.responseFrames = responseFrames;

            InterpretCommand();

            return internalReturnValue;
        }

        #endregion
    }
}
