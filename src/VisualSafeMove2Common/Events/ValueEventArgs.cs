using System;

namespace VisualSafeMove2Common.Events
{
    /// <summary>
    /// Carries one value with an event.
    /// </summary>
    public class ValueEventArgs<T> : EventArgs
    {
        public T Value { get; private set; }

        public ValueEventArgs(T value)
        {
            Value = value;
        }
    }
}
