namespace SafeIOConfigurator.DataModels
{
    using System.ComponentModel;

    /// <summary>
    /// Subscriber for built-in mapping functions.
    /// </summary>
    internal class FunctionIOMappingSignalSubscriber : ISignalSubscriber, INotifyPropertyChanged, System.IEquatable<ISignalSubscriber>
    {
        /// <summary>
        /// Internal reference to function io mapping.
        /// </summary>
        private FunctionIOMapping functionIOMapping;

        /// <summary>
        /// Get a value indicating whether or not this subscriber is a writer..
        /// </summary>
        public bool IsWriter { get { return functionIOMapping.IsWriter; } }

        /// <summary>
        /// Get layer of this signal.
        /// </summary>
        public SignalLayer Layer { get; private set; }

        /// <summary>
        /// Get name of this subscriber.
        /// </summary>
        public string Name { get { return "Func_" + functionIOMapping.Name; } }

        /// <summary>
        /// Get a value indicating whether or not this signal occupies the entire signal.
        /// </summary>
        public virtual bool OccupiesEntireSignal { get { return false; } }
        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Create a new function io mapping subscriber.
        /// </summary>
        public FunctionIOMappingSignalSubscriber(FunctionIOMapping functionIOMapping, SignalLayer layer)
        {
            // IsWriter and Name are read from the mapping on each access rather than copied. Name
            // is the mapping name prefixed, e.g. "Func_SafetyEnable".
            this.functionIOMapping = functionIOMapping;
            Layer = layer;
        }

        /// <summary>
        /// Check if subscriber equals.
        /// </summary>
        /// <returns>Returns true if it equals other.</returns>
        public bool Equals(ISignalSubscriber other)
        {
            // Equality rests only on the mapping instance. Layer and concrete subclass are
            // ignored, so a SafetyEnable subscriber equals a base one for the same mapping.
            var mappingSubscriberOther = other as FunctionIOMappingSignalSubscriber;
            // Uses the overloaded operator, which handles null without recursing.
            if(mappingSubscriberOther == default(FunctionIOMappingSignalSubscriber)) { return false; }
            return functionIOMapping == mappingSubscriberOther.functionIOMapping;
        }

        /// <summary>
        /// Check if object equals.
        /// </summary>
        /// <param name="obj">Specify object.</param>
        /// <returns>Returns true if object equals this.</returns>
        public override bool Equals(object obj)
        {
            return obj is ISignalSubscriber && Equals((ISignalSubscriber)obj);
        }

        /// <summary>
        /// Create a hashcode.
        /// </summary>
        /// <returns>Returns the hashcode of this.</returns>
        public override int GetHashCode()
        {
            // Built from the mapping's hash only, matching Equals.
            return functionIOMapping.GetHashCode() ^ "SignalSubscriber".GetHashCode();
        }

        /// <summary>
        /// Check if not equals.
        /// </summary>
        /// <returns>Returns true if not equal.</returns>
        public static bool operator !=(FunctionIOMappingSignalSubscriber s1, FunctionIOMappingSignalSubscriber s2)
        {
            return !(s1 == s2);
        }

        /// <summary>
        /// Compare.
        /// </summary>
        /// <param name="s1">Specify signal 1.</param>
        /// <param name="s2">Specify signa; 2.</param>
        /// <returns>REturns true if they are equal.</returns>
        public static bool operator ==(FunctionIOMappingSignalSubscriber s1, FunctionIOMappingSignalSubscriber s2)
        {
            // Casting to object compares references and avoids recursing into this operator. Two
            // nulls are equal; one null is not.
            if ((object)s1 == null && (object)s2 == null) { return true; }
            if ((object)s1 == null || (object)s2 == null) { return false; }
            return s1.Equals(s2);
        }

        /// <summary>
        /// Check if compatible.
        /// </summary>
        /// <returns>Returns true if compatible.</returns>
        public bool IsCompatible(ISignalSubscriber subscriber) => true;
    }
}
