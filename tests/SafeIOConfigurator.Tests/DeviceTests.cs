/*
 * Tests how devices behave in a configuration: a PROFIsafe device switching between separate and
 * combined modules, a read-only module in controller metadata overriding a saved module, and the
 * signals written by the FSoE feedback device. Each test builds its configuration from the
 * controller folder through TestController. It then checks both the in-memory model and the XML
 * that the device or the whole configuration generates.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RobotStudio.Services.RobApi;
using SafeIOConfigurator.DataModels;
using VisualSafeMove2Configurations.Versions.Latest;
using Xunit;

namespace SafeIOConfigurator.Tests
{
    public class DeviceTests
    {
        [Fact]
        public async Task ProfisafeDeviceSwitchesBetweenSeparateAndCombinedModules()
        {
            var config = await TestController.CreateNew();
            var device = config.Devices.OfType<PNFDevice>().Single();
            // Copied into an array so that the later comparison uses the original separate module
            // objects, not a live view taken after the toggle.
            var separate = device.Modules.ToArray();

            device.UseCombinedInputOutputModule = true;

            var combined = device.Modules.Single();
            Assert.Equal(ModuleType.InputOutput, combined.Type);
            var written = device.GetXML().Device.Single().Module.Single();
            // The combined module is expected to be written in slot 3, with an input size of 8 and
            // an output size of 8.
            Assert.Equal(("InputOutputModule", 3, 8, 8), (written.name, written.slot, written.inputSize, written.outputSize));
            Assert.Equal(new[] { ModuleType.Input, ModuleType.Output }, separate.Select(m => m.Type));

            device.UseCombinedInputOutputModule = false;

            // Switching back is expected to restore the same separate module objects. The next
            // assertions then check that the combined module object is reused when the device
            // switches again.
            Assert.Equal(separate, device.Modules);
            Assert.Equal(new[] { "InputModule", "OutputModule" }, device.GetXML().Device.Single().Module.Select(m => m.name));
            device.UseCombinedInputOutputModule = true;
            Assert.Same(combined, device.Modules.Single());
        }

        [Fact]
        public async Task AReadOnlyModuleKeepsASavedModuleOfTheSameDirectionOut()
        {
            // The copy keeps the shared controller folder unchanged while its metadata is edited
            // below.
            var folder = TestController.CopyWithOptions("PROFIsafe");
            var meta = Path.Combine(folder, "RELEASE", "options", "sc", "metaCfg", "profisafe.xml");
            // Marks OutputModule as read-only in the copied PROFIsafe metadata by plain text
            // replacement.
            File.WriteAllText(meta, File.ReadAllText(meta).Replace("name=\"OutputModule\"", "name=\"OutputModule\" readonly=\"true\""));
            // The saved device asks for the combined InputOutputModule. The test expects the
            // separate Input and Output modules to be written instead.
            var saved = TestController.Saved("<Net name=\"PROFIsafe\"><Device name=\"PROFIsafeDevice\" inSizeBits=\"8\" outSizeBits=\"8\">" +
                "<Module name=\"InputOutputModule\" slot=\"3\" inputSize=\"8\" outputSize=\"8\" /></Device></Net>");

            var config = await IOConfiguration.LoadConfiguration(new RobControllerConnection(folder), saved);

            var device = config.Devices.OfType<PNFDevice>().Single();
            Assert.Equal(new[] { "InputModule", "OutputModule" }, device.GetXML().Device.Single().Module.Select(m => m.name));
        }

        [Fact]
        public async Task FeedbackDeviceWritesTheVisibleGlobalSignalsAsOutputs()
        {
            var config = await TestController.CreateNew(TestController.CopyWithOptions("PROFIsafe", "FSoE"));
            // This hidden global signal is expected not to show up among the feedback outputs
            // checked below.
            config.Signals.GetOrCreate("Hidden", 0, isVisible: false);

            var feedback = config.Devices.OfType<FeedbackDevice>().Single();

            Assert.True(feedback.IsReadOnly);
            Assert.False(feedback.IsVisible);
            var net = config.GenerateSafetyConfiguration().SiosCfg.Items.OfType<NetType>().Single(n => n.name == NetTypeName.FSoE);
            var device = net.Device.Single();
            Assert.Equal("FSoEFeedback", device.name);
            // Only the visible signals are expected, at offsets 0, 1 and 2 in this order. The
            // hidden one is left out.
            Assert.Equal(new[] { ("AlwaysOn", 0), ("SafetyEnable", 1), ("AutoMode", 2) }, device.Signal.Select(s => (s.name, s.offset)));
            Assert.All(device.Signal, s => Assert.Equal(SignalDirection.Out, s.direction));
        }
    }
}
