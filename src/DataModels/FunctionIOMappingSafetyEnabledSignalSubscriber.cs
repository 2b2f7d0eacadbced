/*
 * Subscriber used for the SafetyEnable mapping; it adds nothing to its base subscriber.
 */
namespace SafeIOConfigurator.DataModels
{
    internal class FunctionIOMappingSafetyEnabledSignalSubscriber : FunctionIOMappingSignalSubscriber
    {
        public FunctionIOMappingSafetyEnabledSignalSubscriber(FunctionIOMapping mapping, SignalLayer layer) : base(mapping, layer)
        {
        }
    }
}
