namespace SafeIOConfigurator.DataModels
{
    /// <summary>
    /// A part of the configuration that can be protected against changes and removal.
    /// </summary>
    public interface ICanBeProtected
    {
        bool IsProtected { get; set; }
    }
}
