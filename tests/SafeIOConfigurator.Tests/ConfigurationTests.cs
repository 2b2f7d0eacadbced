/*
 * Checks how a safety configuration is built from the meta files of the installed options, how a
 * saved configuration is loaded over that base, and how a generated configuration round-trips
 * through XML. TestController supplies the configurations, the saved documents and the operations
 * used here, and each test awaits its own new or loaded configuration. The last two tests write
 * into a fresh temporary folder: one checks that building fails when there are no meta files, the
 * other that several files are merged in ordinal name order.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using RobotStudio.Services.RobApi;
using SafeIOConfigurator.DataModels;
using SafeIOConfigurator.XML;
using VisualSafeMove2Common;
using VisualSafeMove2Configurations.Versions.Latest;
using Xunit;

namespace SafeIOConfigurator.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public async Task NewConfigurationIsBuiltFromTheMetaFilesOfTheInstalledOptions()
        {
            var config = await TestController.CreateNew();

            // The devices come in this order, SafeLocalIO first, and the PROFIsafe device carries
            // two inputs and one output from the meta files.
            Assert.Equal(new[] { NetTypeName.SafeLocalIO, NetTypeName.PROFIsafe }, config.Devices.Select(d => d.NetName));
            var profisafe = config.Devices.OfType<PNFDevice>().Single();
            Assert.Equal(new[] { "PSIn1", "PSIn2" }, profisafe.InputSignals.Select(s => s.Name));
            Assert.Equal(new[] { "PSOut1" }, profisafe.OutputSignals.Select(s => s.Name));
            Assert.Equal(new[] { "AlwaysOn", "SafetyEnable", "AutoMode" }, config.Signals.GlobalSignals.Select(s => s.Name));
            // AlwaysOn, the first global signal, is read-only; the next test shows such a signal
            // keeping its value on load.
            Assert.True(config.Signals.GlobalSignals.First().IsReadOnly);

            var mappings = config.FunctionIOMappings.Mappings.ToDictionary(m => m.Name);
            // SafetyEnable is tied in two places: its function mapping is mandatory, and the
            // signal is marked as the safety-enable signal.
            Assert.True(mappings["SafetyEnable"].IsMandatory);
            Assert.True(config.Signals.GlobalSignals.Single(s => s.Name == "SafetyEnable").IsSafetyEnableSignal);
            Assert.Equal("Func_AutomaticMode", config.Signals.GlobalSignals.Single(s => s.Name == "AutoMode").Writer.Name);

            // The configured NOT has the signature of the default INV1, which is therefore left out.
            var operators = config.CL.Operators.Select(o => o.name).ToList();
            Assert.Contains("NOT", operators);
            Assert.DoesNotContain("INV1", operators);
            // The AND operators are listed in order from two to eight inputs, with none larger.
            Assert.Equal(new[] { "AND2", "AND3", "AND4", "AND5", "AND6", "AND7", "AND8" }, operators.Where(o => o.StartsWith("AND")));
            Assert.Contains("COPY8", operators);
            Assert.Contains("EDGE1", operators);
            Assert.False(config.HasErrors);
        }

        [Fact]
        public async Task SavedConfigurationIsLoadedOverTheBase()
        {
            var config = await TestController.CreateNew();
            var safetyEnable = config.Signals.GlobalSignals.Single(s => s.Name == "SafetyEnable");
            var autoMode = config.Signals.GlobalSignals.Single(s => s.Name == "AutoMode");

            // The saved document gives the signals, then the pre-logic and then the post-logic
            // operations; each Op names the operator, the result signal and its comma-separated
            // inputs.
            config.LoadConfiguration(TestController.Saved(
                "<Net name=\"PROFIsafe\"><Device name=\"PROFIsafeDevice\" inSizeBits=\"8\" outSizeBits=\"8\"><Signal name=\"DoorClosed\" direction=\"In\" offset=\"0\" /></Device></Net>" +
                "<Signal name=\"AlwaysOn\" default=\"0\" /><Signal name=\"SafetyEnable\" default=\"0\" /><Signal name=\"AutoMode\" default=\"1\" protected=\"true\" />" +
                "<Signal name=\"Z1\" /><Signal name=\"Z2\" /><Signal name=\"Z3\" /><Signal name=\"AnyZone\" /><Signal name=\"AnyZone_INT_0\" visible=\"false\" />",
                TestController.Op("AND2", "SafetyEnable", "AutoMode,DoorClosed"),
                TestController.Op("AND2", "AnyZone_INT_0", "Z2,Z3") + TestController.Op("OR2", "AnyZone", "Z1,AnyZone_INT_0")));

            // A read-only signal keeps its values, an unprotected one is updated in place and a
            // protected one replaces the signal, whose writer follows it.
            Assert.True(config.Signals.TryGetSignal("AlwaysOn", out var alwaysOn));
            // The saved default of 0 is ignored for the read-only AlwaysOn, which keeps 1.
            Assert.Equal(1, alwaysOn.DefaultValue);
            Assert.True(config.Signals.TryGetSignal("SafetyEnable", out var newSafetyEnable));
            Assert.Same(safetyEnable, newSafetyEnable);
            Assert.Equal(0, newSafetyEnable.DefaultValue);
            Assert.False(newSafetyEnable.IsProtected);
            Assert.True(config.Signals.TryGetSignal("AutoMode", out var newAutoMode));
            Assert.NotSame(autoMode, newAutoMode);
            Assert.True(newAutoMode.IsProtected);
            Assert.Equal("Func_AutomaticMode", newAutoMode.Writer.Name);

            var profisafe = config.Devices.OfType<PNFDevice>().Single();
            // DoorClosed, saved at offset 0, takes the first input place and PSIn1 leaves the
            // signals, while PSIn2 stays from the base.
            Assert.Equal(new[] { "DoorClosed", "PSIn2" }, profisafe.InputSignals.Select(s => s.Name));
            Assert.False(config.Signals.Contains("PSIn1"));

            Assert.Equal("SafetyEnable := (AutoMode AND DoorClosed)", config.CL.PreLogic.Single().ToString());
            // The internal AnyZone_INT_0, which only carried Z2 AND Z3 into the OR, is folded into
            // the expression, and the signal itself is dropped.
            Assert.Equal("AnyZone := (Z1 OR (Z2 AND Z3))", config.CL.PostLogic.Single().ToString());
            Assert.False(config.Signals.Contains("AnyZone_INT_0"));
            // Errors is passed as the message, so a failure shows what went wrong.
            Assert.False(config.HasErrors, config.Errors);
        }

        [Fact]
        public async Task GeneratedConfigurationLoadsBackToTheSameConfiguration()
        {
            var zones = Enumerable.Range(1, 9).Select(i => "Z" + i).ToArray();
            var config = await TestController.Load(TestController.Saved(
                string.Concat(zones.Concat(new[] { "AnyZone", "Trigger", "Abort", "Latch" }).Select(n => $"<Signal name=\"{n}\" />")),
                TestController.Op("EDGE1", "Latch", "Trigger,Abort")));
            // An OR over all nine zones, more inputs than an OR operator takes.
            config.CL.PostLogic.Add(TestController.Expression(config.Signals, SignalLayer.PostLogic, "AnyZone",
                new DataModels.Logic.Or(TestController.Ops(config.Signals, zones))));

            var generated = config.GenerateSafetyConfiguration();

            var post = generated.ClCfg.PostLogic.Operation;
            // The nine inputs are split: OR8 takes eight and writes a chained signal, and OR2
            // combines that signal with the remaining input.
            Assert.Equal(new[] { "OR8", "OR2" }, post.Select(o => o.optype));
            var chained = post[0].Resultant.Single().sigName;
            Assert.Contains(chained, post[1].Actuator.Select(a => a.sigName));
            // The chained signal is written as a hidden signal of the generated SiosCfg.
            Assert.False(generated.SiosCfg.Items.OfType<VisualSafeMove2Configurations.Versions.Latest.Signal>().Single(s => s.name == chained).IsVisible);
            var edge = generated.ClCfg.PreLogic.Operation.Single();
            Assert.Equal(new[] { "Trigger", "Abort" }, edge.Actuator.Select(a => a.sigName));
            // EDGE1's inputs are bound by operand name in the order given, Trigger to trigg and
            // Abort to reset.
            Assert.Equal(new[] { "trigg", "reset" }, edge.Actuator.Select(a => a.opName));
            // The SafeLocalIO net is the last item of the generated SiosCfg.
            Assert.Equal(NetTypeName.SafeLocalIO, ((NetType)generated.SiosCfg.Items.Last()).name);

            var xml = TestController.Serialize(generated);
            var reloaded = await TestController.Load(TestController.Parse(xml));
            // On reload the chain is flattened back into a single OR, but in a different order
            // from the one built: Z9 comes first, then Z1 to Z8.
            Assert.Equal("AnyZone := (" + string.Join(" OR ", zones.Skip(8).Concat(zones.Take(8))) + ")", reloaded.CL.PostLogic.Single().ToString());
            Assert.False(reloaded.Signals.Contains(chained));
            var regenerated = reloaded.GenerateSafetyConfiguration();
            // creationDate is copied so that the comparison does not depend on when each
            // configuration was generated; everything else must serialize to the same XML.
            regenerated.creationDate = generated.creationDate;
            Assert.Equal(xml, TestController.Serialize(regenerated));
        }

        [Fact]
        public async Task MissingMetaFolderStopsLoading()
        {
            // A new temporary folder is empty, so it holds no meta files.
            var folder = Directory.CreateTempSubdirectory().FullName;

            await Assert.ThrowsAsync<FatalException>(() => TestController.CreateNew(folder));
        }

        [Fact]
        public async Task MetaFilesAreMergedInOrdinalNameOrder()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            // Ordinal order compares character codes: B (66) sorts before a (97), so B.xml is
            // merged first, which a culture-aware order would reverse.
            File.WriteAllText(Path.Combine(folder, "B.xml"), "<SafetyConfiguration><ConfigurationSeal><SiosCfg><Signal name=\"FromB\" /></SiosCfg><ClCfg /></ConfigurationSeal></SafetyConfiguration>");
            File.WriteAllText(Path.Combine(folder, "a.xml"), "<SafetyConfiguration><ConfigurationSeal><SiosCfg><Signal name=\"FromA\" /></SiosCfg><ClCfg><PostLogic><Operation name=\"Op\" /></PostLogic></ClCfg></ConfigurationSeal></SafetyConfiguration>");
            // The connection reads from the test controller's folder, but the meta files come from
            // the temporary folder passed to BuildXML.
            var connection = new RobControllerConnection(TestController.Folder);

            var merged = XDocument.Load(await XMLBuilder.BuildXML(new RobControllerConnectionOptionChecker(connection), connection.FileTransfer, folder));

            var seal = merged.Root.Element("ConfigurationSeal");
            Assert.Equal(new[] { "FromB", "FromA" }, seal.Element("SiosCfg").Elements("Signal").Select(s => s.Attribute("name").Value));
            // The post-logic operation of a.xml survives the merge, although B.xml gave an empty
            // ClCfg first.
            Assert.Equal("Op", seal.Element("ClCfg").Element("PostLogic").Element("Operation").Attribute("name").Value);
        }
    }
}
