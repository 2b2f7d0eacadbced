/*
 * Outcomes of checking whether a subscriber may attach to a signal: either allowed, or the reason
 * it is refused.
 */
namespace SafeIOConfigurator.DataModels
{
    public enum CanSubscribeToSignalResult
    {
        Allowed,
        WriterAlreadyPresent,
        SignalIsWrittenToInALaterLayer,
        SignalIsWrittenToInTheSameLayer,
        SafetyEnableCanOnlyBeWrittenToInPreLogic,
        SignalOccupied,
        Other,
        SubscriberAlreadySubscribed,
    }
}
