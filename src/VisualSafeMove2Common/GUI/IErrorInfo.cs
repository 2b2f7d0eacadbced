namespace VisualSafeMove2Common.GUI
{
    /// <summary>
    /// An object that reports its errors as one text.
    /// </summary>
    public interface IErrorInfo
    {
        bool HasErrors { get; }

        /// <summary>
        /// The error messages, one a line.
        /// </summary>
        string Errors { get; }
    }
}
