/*
 * Holds the English texts shown to the user as read-only properties, each getter returning a fixed
 * literal, so the texts never change at run time. The prefixes CAPTION, ERROR, MESSAGE, HELPTEXT,
 * Text and UNDO group the texts by kind. Texts ending in _Format must be filled before they are
 * shown.
 */
namespace VisualSafeMoveCommon.GUI.Translation
{
    /// <summary>
    /// The texts shown to the user, in English. A name ending in _Format takes the signal name as
    /// {0}.
    /// </summary>
    public class TranslatableStrings
    {
        /// <summary>
        /// Created once, when the class is first used. The texts are instance properties, so
        /// callers read them through this one shared object.
        /// </summary>
        public static TranslatableStrings Instance { get; } = new TranslatableStrings();

        public string CAPTION_ERROR => "Error";
        public string CAPTION_Question_OverrideSignals => "Override signals";
        public string ERROR_CouldNotPasteAllSignal => "Some of the signals could not be pasted. See the log for details.";
        public string ERROR_FunctionIOMappingIsMandatory => "This function must be mapped to a signal.";
        public string ERROR_InvalidRAPIDName => "The name is not a valid RAPID name.";
        public string ERROR_InvalidSignalDefaultValue => "The default value must be 0 or 1.";
        public string ERROR_PARSE_IncompleteStatement => "The statement is incomplete.";
        public string ERROR_PARSE_ParseErrorCompletedParsingBeforeEof => "Unexpected text after the end of the statement.";
        public string ERROR_PARSE_ParseErrorItemExpected => "An item is expected here.";
        /// <summary>
        /// This is a format text: {0} must be filled, for example through string.Format. Any
        /// literal brace added to it would have to be doubled.
        /// </summary>
        public string ERROR_PARSE_SignalAlreadyHasAWriter_Format => "Signal '{0}' already has a writer.";
        public string ERROR_PARSE_UnknownSignal_Format => "Unknown signal '{0}'.";
        /// <summary>
        /// Counterpart of ERROR_PARSE_SignalAlreadyHasAWriter_Format without a placeholder, so it
        /// is shown as is and needs no argument.
        /// </summary>
        public string ERROR_SignalAlreadyHasAWriter => "The signal already has a writer.";
        public string ERROR_UnableToPasteSignal_Format => "Unable to paste signal: {0}";
        public string HELPTEXT_CopyOperator => "COPY(input, output1, output2, ...) copies the input to every output.";
        public string HELPTEXT_EdgeOperator => "EDGE(trigger, reset) is set on a rising edge of trigger and cleared by reset.";
        public string MESSAGE_Question_DuplicateInputSignalsOverride => "The pasted signals hold the same name more than once. The last one will be used. Continue?";
        public string MESSAGE_Question_OverrideSignals => "Some of the pasted signals already exist and will be overridden. Continue?";
        public string MESSAGE_Question_SignalNameAlreadyExists => "A signal with this name already exists. Merge the two signals?";
        public string MESSAGE_SignalNameAlreadyExists => "A signal with this name already exists.";
        public string Text_NewExpression => "New expression";
        public string UNDO_DeleteSignals => "Delete signals";
        public string UNDO_LogicExpression_Changed => "Change logic expression";
        public string UNDO_LogicalExpression_Added => "Add logic expression";
        public string UNDO_LogicalExpression_Removed => "Remove logic expression";
        public string UNDO_PasteSignals => "Paste signals";
        public string UNDO_SignalRename => "Rename signal";
        public string UNDO_SignalsMerged => "Merge signals";
    }
}
