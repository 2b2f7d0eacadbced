/*
 * Tests function I/O mappings: the error raised when a mandatory mapping has no signal, how
 * protecting a mapping reaches its signal and the generated XML, and how loading a base
 * configuration sets each mapping's writer flag and layer. The second test works from a temporary
 * folder that holds only a hand-written base.xml. It loads that file through LoadBaseConfiguration
 * instead of the controller folder.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RobotStudio.Services.RobApi;
using SafeIOConfigurator.DataModels;
using SafeIOConfigurator.XML;
using Xunit;

namespace SafeIOConfigurator.Tests
{
    public class FunctionIOMappingTests
    {
        [Fact]
        public async Task MandatoryMappingWithoutSignalIsAnErrorAndProtectingAMappingProtectsItsSignal()
        {
            var config = await TestController.CreateNew();
            var mappings = config.FunctionIOMappings.Mappings.ToDictionary(m => m.Name);

            // Clearing the signal of the mandatory SafetyEnable mapping is expected to put the
            // whole configuration into error.
            mappings["SafetyEnable"].Signal = null;
            Assert.True(config.HasErrors);
            Assert.Equal("This function must be mapped to a signal.", config.FunctionIOMappings.Errors);
            // The error stays on SafetyEnable; the unchanged ManualMode mapping remains free of
            // errors.
            Assert.False(mappings["ManualMode"].HasErrors);

            mappings["AutomaticMode"].IsProtected = true;
            // Protection is expected to pass from the mapping to the signal it is mapped to.
            Assert.True(mappings["AutomaticMode"].Signal.IsProtected);
            var generated = config.GenerateSafetyConfiguration().SiosCfg.Items.OfType<VisualSafeMove2Configurations.Versions.Latest.FuncIOMappings>().Single();
            Assert.True(generated.AutomaticMode.@protected);
            // With no signal, SafetyEnable is written with no element in the generated mappings.
            Assert.Null(generated.SafetyEnable);
        }

        [Fact]
        public async Task WriterAndLayerFollowTheSafeLocalIOAndSystemEntries()
        {
            // A fresh temporary folder, so base.xml is the only file the loader finds.
            var folder = Directory.CreateTempSubdirectory().FullName;
            // SafeLocalIO gives RunChain as In and SafetyEnable as Out. SystemCfg gives
            // SafetyEnable and AutomaticMode as In and ManualMode as Out. The assertions below
            // pair these entries with the expected writer flags and layers.
            File.WriteAllText(Path.Combine(folder, "base.xml"),
                "<SafetyConfiguration><ConfigurationSeal><SiosCfg>" +
                "<Net name=\"SafeLocalIO\"><Device name=\"Local\"><FuncIO name=\"RunChain\" direction=\"In\" /><FuncIO name=\"SafetyEnable\" direction=\"Out\" /></Device></Net>" +
                "<FuncIOMappings><SafetyEnable /><RunChain /><AutomaticMode /><ManualMode /></FuncIOMappings></SiosCfg>" +
                "<ClCfg><Operators><Operator name=\"NOT\" oper=\"INVERT\"><Actuator name=\"in\" /><Resultant name=\"out\" /></Operator></Operators><PreLogic /><PostLogic /></ClCfg>" +
                "<SystemCfg><FuncIO name=\"SafetyEnable\" direction=\"In\" /><FuncIO name=\"AutomaticMode\" direction=\"In\" /><FuncIO name=\"ManualMode\" direction=\"Out\" /></SystemCfg>" +
                "</ConfigurationSeal></SafetyConfiguration>");
            var connection = new RobControllerConnection(folder);

            var config = await IOConfiguration.LoadBaseConfiguration(folder, new RobControllerConnectionOptionChecker(connection), connection.FileTransfer);

            // Keyed by mapping name so each pair of writer flag and layer can be checked on its
            // own. For example, ManualMode is only Out in SystemCfg and is expected as (false,
            // Import).
            var subscribers = config.FunctionIOMappings.Mappings.ToDictionary(m => m.Name, m => (m.IsWriter, m.Subscriber.Layer));
            Assert.Equal((true, SignalLayer.Import), subscribers["RunChain"]);
            // SafetyEnable is Out on the local device but In in SystemCfg. It is expected as a
            // writer in the SafetyFunctions layer rather than Import.
            Assert.Equal((true, SignalLayer.SafetyFunctions), subscribers["SafetyEnable"]);
            Assert.Equal((true, SignalLayer.Import), subscribers["AutomaticMode"]);
            Assert.Equal((false, SignalLayer.Import), subscribers["ManualMode"]);
        }
    }
}
