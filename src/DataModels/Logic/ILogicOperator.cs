/*
 * Contract shared by the nodes of a logic tree, which are signal leaves and operators with child
 * actuators. Every node can be flattened, cloned, compared, protected and asked for errors, and it
 * registers signal subscriptions through a subscriber that its owner supplies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using VisualSafeMove2Common.GUI;
using VisualSafeMove2Configurations.Versions.Latest;

namespace SafeIOConfigurator.DataModels.Logic
{
    public interface ILogicOperator : IDisposable, INotifyPropertyChanged, IEquatable<ILogicOperator>, IErrorInfo, ICloneable, ICanBeProtected
    {
        IEnumerable<ILogicOperator> Actuators { get; }
        string Name { get; }

        void Flatten();

        void RegisterSignalSubscriptions(ISignalSubscriber subscriber);
        void UnregisterSignalSubscriptions();
    }
}
