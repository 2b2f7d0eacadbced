/*
 * Maps each reason a signal subscription can be refused to a message that names the signal.
 * SignalConnectionBase.UpdateSignal stores that message as its registration error, and shows it
 * through Errors.
 */
using VisualSafeMoveCommon.GUI.Translation;

namespace SafeIOConfigurator.DataModels
{
    /// <summary>
    /// Texts for the reasons a signal subscription is refused.
    /// </summary>
    public static class ErrorMessageHelper
    {
        /// <summary>
        /// Tells why a subscriber cannot subscribe to the named signal; empty when it can.
        /// </summary>
        public static string CanSubscribeToErrorMessage(CanSubscribeToSignalResult result, string signalName)
        {
            switch (result)
            {
                case CanSubscribeToSignalResult.Allowed:
                    // The empty text leaves HasErrors false in SignalConnectionBase, which tests
                    // errors with IsNullOrEmpty.
                    return string.Empty;
                case CanSubscribeToSignalResult.WriterAlreadyPresent:
                    // This is the only case whose text comes from the translated strings; the
                    // signal name is passed as the format argument.
                    return string.Format(TranslatableStrings.Instance.ERROR_PARSE_SignalAlreadyHasAWriter_Format, signalName);
                case CanSubscribeToSignalResult.SignalIsWrittenToInALaterLayer:
                    return $"Signal '{signalName}' is written to in a later layer, so it cannot be read here.";
                case CanSubscribeToSignalResult.SignalIsWrittenToInTheSameLayer:
                    return $"Signal '{signalName}' is written to in the same layer, so it cannot be read here.";
                case CanSubscribeToSignalResult.SafetyEnableCanOnlyBeWrittenToInPreLogic:
                    return $"Signal '{signalName}' is mapped to SafetyEnable and can only be written to in the pre-logic.";
                case CanSubscribeToSignalResult.SignalOccupied:
                    return $"Signal '{signalName}' is occupied by another function and cannot be shared.";
                case CanSubscribeToSignalResult.SubscriberAlreadySubscribed:
                    // SignalConnectionBase.UpdateSignal treats this reason as no error and never
                    // asks for its text.
                    return $"Signal '{signalName}' is already subscribed to.";
                default:
                    // Any other value of the enum, including an undefined one cast to it, gets
                    // this general text.
                    return $"Signal '{signalName}' cannot be subscribed to.";
            }
        }
    }
}
