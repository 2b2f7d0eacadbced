namespace SafeIOConfigurator.GUI.Controls.SignalEditor
{
    /// <summary>
    /// The parameter of a paste into a signal list: the pasted text and the row selected, or -1.
    /// </summary>
    public class SignalEditorPasteData
    {
        public string PasteText { get; set; }

        public int SelectedIndex { get; set; }
    }
}
