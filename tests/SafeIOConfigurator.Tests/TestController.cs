/*
 * Provides the test helpers. It finds the stubs/controller folder by walking up from the test
 * binaries, and opens new or loaded configurations against it. It copies that folder into fresh
 * temporary folders with a chosen options.txt, builds saved SafetyConfiguration XML from string
 * fragments and parses or writes it with XmlSerializer. It also builds logic expressions and
 * operands. Saved and Op produce strings that the tests combine before calling Load or
 * LoadConfiguration.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using RobotStudio.Services.RobApi;
using SafeIOConfigurator.DataModels;
using SafeIOConfigurator.DataModels.Logic;
using VisualSafeMove2Configurations.Versions.Latest;

namespace SafeIOConfigurator.Tests
{
    /// <summary>
    /// The stand-in controller of stubs/controller, and saved configurations and expressions made
    /// for the tests.
    /// </summary>
    internal static class TestController
    {
        /// <summary>
        /// Resolved once, when the class is first used, and shared by every test that does not pass
        /// its own folder.
        /// </summary>
        public static string Folder { get; } = FindFolder();

        public static Task<IOConfiguration> CreateNew(string folder = null)
        {
            // A null folder means the shared controller folder; tests pass a copy from
            // CopyWithOptions when they need other options.
            return IOConfiguration.CreateNewConfiguration(new RobControllerConnection(folder ?? Folder));
        }

        public static Task<IOConfiguration> Load(SafetyConfiguration saved)
        {
            return IOConfiguration.LoadConfiguration(new RobControllerConnection(Folder), saved);
        }

        /// <summary>
        /// A copy of the stand-in controller, in a new folder, with the given options installed.
        /// </summary>
        public static string CopyWithOptions(params string[] options)
        {
            // A GUID in the name gives each call its own folder, so tests that run in parallel do
            // not copy over each other.
            var folder = Path.Combine(Path.GetTempPath(), "controller-" + Guid.NewGuid());
            foreach (var file in Directory.GetFiles(Folder, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(folder, Path.GetRelativePath(Folder, file));
                // Parent folders are created first because File.Copy does not create them.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // One option per line. This replaces any options.txt that came over with the copied
            // files.
            File.WriteAllLines(Path.Combine(folder, "options.txt"), options);
            return folder;
        }

        /// <summary>
        /// A saved configuration of the given SiosCfg items and pre- and post-logic operations.
        /// </summary>
        public static SafetyConfiguration Saved(string siosItems, string preLogic = "", string postLogic = "")
        {
            // The PreLogic and PostLogic elements are always written, and are empty when no
            // operations are given; SystemCfg is always empty.
            return Parse("<SafetyConfiguration><ConfigurationSeal><SiosCfg version=\"2.0\">" + siosItems + "</SiosCfg>" +
                "<ClCfg><PreLogic>" + preLogic + "</PreLogic><PostLogic>" + postLogic + "</PostLogic></ClCfg>" +
                "<SystemCfg /></ConfigurationSeal></SafetyConfiguration>");
        }

        /// <summary>
        /// An operation of the operator optype from the comma-separated actuators to the resultant.
        /// </summary>
        public static string Op(string optype, string resultant, string actuators, bool isProtected = false)
        {
            // For example, Op("AND2", "R", "A,B") gives an Operation named R_AND2 with actuators
            // act1 = A and act2 = B and resultant res1 = R. Names are not escaped or trimmed, so
            // they must be plain XML-safe text without spaces around the commas.
            return $"<Operation name=\"{resultant}_{optype}\" optype=\"{optype}\"" + (isProtected ? " protected=\"true\">" : ">") +
                string.Concat(actuators.Split(',').Select((a, i) => $"<Actuator sigName=\"{a}\" opName=\"act{i + 1}\" />")) +
                $"<Resultant sigName=\"{resultant}\" opName=\"res1\" /></Operation>";
        }

        public static SafetyConfiguration Parse(string xml)
        {
            // XmlSerializer throws InvalidOperationException if the XML does not fit
            // SafetyConfiguration.
            return (SafetyConfiguration)new XmlSerializer(typeof(SafetyConfiguration)).Deserialize(new StringReader(xml));
        }

        public static string Serialize(ConfigurationSealType seal)
        {
            var writer = new StringWriter();
            // The seal is wrapped in a new SafetyConfiguration so the output has the same root
            // element that Parse reads.
            new XmlSerializer(typeof(SafetyConfiguration)).Serialize(writer, new SafetyConfiguration { ConfigurationSeal = seal });
            return writer.ToString();
        }

        /// <summary>
        /// A new expression writing resultant, registered with its signals, as the editors make it.
        /// </summary>
        public static LogicExpression Expression(Signals signals, SignalLayer layer, string resultant, ILogicOperator operation)
        {
            var expression = new LogicExpression(new[] { new SignalOp(resultant, signals) }, operation, layer, false);
            // Without this registration the expression would not show up as the resultant's writer
            // or its operands' reader.
            expression.RegisterSignalSubscriptions();
            return expression;
        }

        public static SignalOp[] Ops(Signals signals, params string[] names)
        {
            // One SignalOp per name, in the given order, all sharing the given registry.
            return names.Select(n => new SignalOp(n, signals)).ToArray();
        }

        private static string FindFolder()
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            // Checks the binary folder and then each parent in turn, stopping at the first one
            // that contains stubs/controller.
            while (!Directory.Exists(Path.Combine(directory.FullName, "stubs", "controller")))
            {
                directory = directory.Parent;
            }
            return Path.Combine(directory.FullName, "stubs", "controller");
        }
    }
}
