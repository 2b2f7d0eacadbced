/*
 * Describes a party that uses a signal: its name, whether it writes, its processing layer and
 * whether it occupies the entire signal. It also has a pairwise compatibility check against
 * another subscriber.
 */
using System.ComponentModel;

namespace SafeIOConfigurator
{
    public interface ISignalSubscriber : INotifyPropertyChanged, System.IEquatable<ISignalSubscriber>
    {
        string Name { get; }
        bool IsWriter { get; }
        SignalLayer Layer { get; }
        bool OccupiesEntireSignal { get; }

        bool IsCompatible(ISignalSubscriber subscriber);
    }

    public enum SignalLayer
    {
        Import = 1,
        PreLogic = 2,
        SafetyFunctions = 3,
        PostLogic = 4,
        Export = 5,
        None = 6,
        Internal = 7
    }
}
