/*
 * Answers option queries by passing each option name to the controller connection unchanged.
 */
using System.Threading.Tasks;
using RobotStudio.Services.RobApi;

namespace SafeIOConfigurator.XML
{
    /// <summary>
    /// Asks the controller whether an option is installed.
    /// </summary>
    public class RobControllerConnectionOptionChecker : IOptionChecker
    {
        private readonly RobControllerConnection connection;

        public RobControllerConnectionOptionChecker(RobControllerConnection connection)
        {
            this.connection = connection;
        }

        public Task<bool> IsOptionPresent(string option)
        {
            // The connection's task is returned without being awaited, so its result and faults
            // reach the caller as they are.
            return connection.IsOptionInstalled(option);
        }
    }
}
