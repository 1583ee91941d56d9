using System;

namespace PeldeLor.Core
{
    /// <summary>
    /// Names one input of the main form and its new value. Success is written back by the handler
    /// (only for "SubboardInfos") and read by the form after raising the event.
    /// </summary>
    public class InputChangedEventArgs : EventArgs
    {
        public string InputName { get; }
        public object InputValue { get; }
        public bool Success { get; set; }

        public InputChangedEventArgs(string name, object value)
        {
            InputName = name;
            InputValue = value;
        }
    }
}
