/*
 * Tests the signal registry and the subscription rules. Names are unique regardless of case,
 * lookups work by name and by subscriber, renames and removals reach the expressions that use a
 * signal, and each layer, writer and occupied-signal case gives its expected CanSubscribe result.
 * Subscribers are built with the local helper from an empty expression, so that only the layer and
 * the writer flag vary.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SafeIOConfigurator.DataModels;
using SafeIOConfigurator.DataModels.Logic;
using Xunit;

namespace SafeIOConfigurator.Tests
{
    public class SignalTests
    {
        [Fact]
        public void SignalsAreUniqueIgnoringCaseAndFoundByNameAndSubscriber()
        {
            var signals = new Signals();
            // A default of 5 is requested, but the test expects it to be stored as 1.
            var alpha = signals.GetOrCreate("Alpha", 5);
            var beta = signals.GetOrCreate("Beta");
            var expression = TestController.Expression(signals, SignalLayer.PreLogic, "Beta", new SignalOp("Alpha", signals));

            Assert.Equal(1, alpha.DefaultValue);
            // Asking for an existing name in other case returns the same signal and leaves its
            // default at 1, even though 0 is passed.
            Assert.Same(alpha, signals.GetOrCreate("ALPHA", 0));
            Assert.Equal(1, alpha.DefaultValue);
            // Renaming to a name that differs from an existing one only in case is expected to
            // throw.
            Assert.Throws<ArgumentException>(() => beta.Name = "alpha");
            // Signals can also be found from a subscriber: the expression's writer leads to Beta
            // and its reader leads to Alpha.
            Assert.True(signals.TryGetSignal(beta.Writer, out var written));
            Assert.Same(beta, written);
            Assert.True(signals.TryGetSignal(alpha.Readers.Single(), out var read));
            Assert.Same(alpha, read);

            // A rename is followed by the expression that uses the signal.
            beta.Name = "Gamma";
            // Lookup by the new name ignores case as well.
            Assert.True(signals.TryGetSignal("gamma", out var gamma));
            Assert.Same(beta, gamma);
            Assert.Equal("Gamma := Alpha", expression.ToString());

            var removed = false;
            alpha.Removed += (o, a) => removed = true;
            // Removing by a name in other case raises the Removed event. The expression is then
            // expected to have lost its operand signal and to report it as unknown.
            signals.Remove("ALPHA");
            Assert.True(removed);
            Assert.False(signals.Contains("Alpha"));
            Assert.Null(((SignalOp)expression.Operation).Signal);
            Assert.Contains("Unknown signal 'Alpha'", expression.Errors);
        }

        [Fact]
        public async Task SubscriptionsFollowTheRulesOfWritersLayersAndOccupiedSignals()
        {
            var config = await TestController.CreateNew();
            var signals = config.Signals;
            var signal = signals.GetOrCreate("X");

            // The cases traced below start from one PreLogic writer. A second writer in any layer
            // is refused, and a reader in the same layer or in the earlier Import layer is
            // refused. A PostLogic reader is allowed.
            Assert.Equal(CanSubscribeToSignalResult.Allowed, signal.CanSubscribe(Subscriber(SignalLayer.PreLogic, true)));
            signal.RegisterSubscriber(Subscriber(SignalLayer.PreLogic, true));
            Assert.Equal(CanSubscribeToSignalResult.WriterAlreadyPresent, signal.CanSubscribe(Subscriber(SignalLayer.PostLogic, true)));
            Assert.Equal(CanSubscribeToSignalResult.SignalIsWrittenToInTheSameLayer, signal.CanSubscribe(Subscriber(SignalLayer.PreLogic, false)));
            Assert.Equal(CanSubscribeToSignalResult.SignalIsWrittenToInALaterLayer, signal.CanSubscribe(Subscriber(SignalLayer.Import, false)));
            Assert.Equal(CanSubscribeToSignalResult.Allowed, signal.CanSubscribe(Subscriber(SignalLayer.PostLogic, false)));
            // Registering a subscriber that CanSubscribe would refuse throws instead of returning
            // a result.
            Assert.Throws<UnableToSubscribeException>(() => signal.RegisterSubscriber(Subscriber(SignalLayer.PreLogic, false)));

            // The signal mapped to SafetyEnable is written only in the pre-logic.
            Assert.True(signals.TryGetSignal("SafetyEnable", out var safetyEnable));
            Assert.Equal(CanSubscribeToSignalResult.SafetyEnableCanOnlyBeWrittenToInPreLogic, safetyEnable.CanSubscribe(Subscriber(SignalLayer.PostLogic, true)));
            Assert.Equal(CanSubscribeToSignalResult.Allowed, safetyEnable.CanSubscribe(Subscriber(SignalLayer.PreLogic, true)));

            // The power feedback occupies its whole signal: not one that is used, and no one else
            // may use it after.
            var feedback = config.FunctionIOMappings.Mappings.Single(m => m.Name == "ExternalPowerControlFeedback");
            Assert.True(signals.TryGetSignal("AutoMode", out var autoMode));
            // The refused assignment still records the signal name and puts both the mapping and
            // the configuration into error.
            feedback.Signal = autoMode;
            Assert.Equal("AutoMode", feedback.SignalName);
            Assert.Contains("occupied", feedback.Errors);
            Assert.True(config.HasErrors);
            feedback.Signal = signals.GetOrCreate("Power");
            Assert.False(feedback.HasErrors);
            // Moving the mapping to Power is expected to unsubscribe it from AutoMode.
            Assert.False(autoMode.IsSubscriber(feedback.Subscriber));
            // Once the feedback holds Power, even a PreLogic reader is refused.
            Assert.Equal(CanSubscribeToSignalResult.SignalOccupied, signals.GetOrCreate("Power").CanSubscribe(Subscriber(SignalLayer.PreLogic, false)));
        }

        /// <summary>
        /// The expression has no outputs and no operation. It only carries the layer and writer
        /// flag that the CLSignalSubscriber is built with.
        /// </summary>
        private static ISignalSubscriber Subscriber(SignalLayer layer, bool isWriter)
        {
            return new CLSignalSubscriber(new LogicExpression(new SignalOp[0], null, layer, false), layer, isWriter);
        }
    }
}
