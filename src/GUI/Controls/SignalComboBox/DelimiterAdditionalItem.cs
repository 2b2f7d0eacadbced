namespace SafeIOConfigurator.GUI.Controls.SignalComboBox
{
    /// <summary>
    /// The line between the additional items and the signals of a signal combo box.
    /// </summary>
    class DelimiterAdditionalItem
    {
        public override string ToString()
        {
            return "----------";
        }
    }
}
