using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using RobotStudio.Services.RobApi;
using SafeIOConfigurator.DataModels;
using SafetyConfiguration = VisualSafeMove2Configurations.Versions.Latest.SafetyConfiguration;

namespace ConfigurationExample
{
    /// <summary>
    /// Connects to a controller and builds its safe I/O configuration, new from the controller's
    /// meta files or loaded from a saved file over them. The configuration is described on standard
    /// error, and the configuration to write back to the controller goes to standard output as XML,
    /// which can be given back to this program as the saved configuration.
    /// </summary>
    internal static class Program
    {
        private static async Task<int> Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: ConfigurationExample <controller folder> [saved-configuration.xml]");
                return 2;
            }

            var connection = new RobControllerConnection(args[0]);
            var serializer = new XmlSerializer(typeof(SafetyConfiguration));
            IOConfiguration configuration;
            if (args.Length > 1)
            {
                using (var file = File.OpenRead(args[1]))
                {
                    configuration = await IOConfiguration.LoadConfiguration(connection, (SafetyConfiguration)serializer.Deserialize(file));
                }
            }
            else
            {
                configuration = await IOConfiguration.CreateNewConfiguration(connection);
            }

            var report = Console.Error;
            // Only visible devices are listed, as in the editors; the hidden FSoE feedback device
            // loads nothing.
            foreach (var device in configuration.Devices.Where(d => d.IsVisible))
            {
                report.WriteLine($"Device {device.Name} on {device.NetName}");
                report.WriteLine("  modules: " + string.Join(", ", device.Modules.Select(m => m.Type + " (" + m.Description + ")")));
                report.WriteLine("  inputs: " + string.Join(", ", device.InputSignals));
                report.WriteLine("  outputs: " + string.Join(", ", device.OutputSignals));
            }
            foreach (var signal in configuration.Signals.Items)
            {
                report.WriteLine($"Signal {signal.Name}: writer {signal.Writer?.Name ?? "-"}, readers {string.Join(", ", signal.Readers.Select(r => r.Name))}");
            }
            foreach (var expression in configuration.CL.PreLogic)
            {
                report.WriteLine("Pre-logic: " + expression);
            }
            foreach (var expression in configuration.CL.PostLogic)
            {
                report.WriteLine("Post-logic: " + expression);
            }
            foreach (var mapping in configuration.FunctionIOMappings.Mappings)
            {
                report.WriteLine("Function I/O mapping " + mapping);
            }
            report.WriteLine("Operators: " + string.Join(", ", configuration.CL.Operators.Select(o => o.name)));
            report.WriteLine("Has errors: " + configuration.HasErrors);
            report.WriteLine(configuration.Errors);

            serializer.Serialize(Console.Out, new SafetyConfiguration { ConfigurationSeal = configuration.GenerateSafetyConfiguration() });
            Console.Out.WriteLine();
            return 0;
        }
    }
}
