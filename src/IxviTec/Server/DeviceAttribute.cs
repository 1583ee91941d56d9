namespace IxviTec.Server
{
    using System;
    using System.Collections;

    /// <summary>
    /// Marks a class as a device and provides information on the supported serial number(s).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DeviceAttribute : Attribute
    {
        IList serialNumbers;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceAttribute"/> class.
        /// </summary>
        /// <param name="boardID">The numeric serial number of the board.</param>
        /// <exception cref="ArgumentNullException">boardID is null.</exception>
        public DeviceAttribute(string boardID)
        {
            // The primary ID is checked before the list is built, so a null throws before any
            // state is set.
            CheckNotNull(boardID);

            serialNumbers = new System.Collections.ArrayList();
            // The primary ID is always first in the list, ahead of any alternates.
            serialNumbers.Add(boardID);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceAttribute"/> class.
        /// </summary>
        /// <param name="boardID">The primary serial number of the board.</param>
        /// <param name="boardIDs">The alternate serial numbers of the board.</param>
        /// <exception cref="ArgumentNullException">boardID or boardIDs or any string inside boardIDs is null.</exception>
        public DeviceAttribute(string boardID, params string[] boardIDs)
        {
            CheckNotNull(boardID);

            serialNumbers = new System.Collections.ArrayList();
            serialNumbers.Add(boardID);

            // Each alternate ID is checked as it is added; a null in the list stops construction
            // with ArgumentNullException. A null boardIDs array itself throws
            // NullReferenceException in the loop.
            foreach (string id in boardIDs)
            {
                CheckNotNull(id);

                serialNumbers.Add(id);
            }
        }

        /// <summary>
        /// Gets a list of supported serial numbers.
        /// </summary>
        public IList SerialNumbers
        {
            // The live list is returned, so callers can change the IDs stored on the attribute.
            get { return serialNumbers; }
        }

        private static void CheckNotNull(string boardID)
        {
            if (boardID == null)
            {
                throw new ArgumentNullException("boardID"); ;
            }
        }
    }
}
