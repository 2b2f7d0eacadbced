/*
 * Tests pre- and post-logic expressions: how errors show up and clear as signals appear, how
 * duplicate and protected operations collapse when a configuration is loaded, how chained
 * operations are flattened into single expressions, and how a COPY expression is named and
 * compared. Expressions are built with TestController helpers that register their subscriptions,
 * or are loaded from saved XML built with TestController.Op.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SafeIOConfigurator.DataModels;
using SafeIOConfigurator.DataModels.Logic;
using Xunit;

namespace SafeIOConfigurator.Tests
{
    public class LogicTests
    {
        [Fact]
        public async Task ExpressionErrorsReachTheSummaryUntilTheMissingSignalIsCreated()
        {
            var config = await TestController.CreateNew();
            var signals = config.Signals;
            signals.GetOrCreate("Lamp");
            var changed = new List<string>();
            // Collects the names of changed properties, so the test can check that a HasErrors
            // notification is raised and not just read the final state.
            config.CL.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // PSIn1 is written by the PROFIsafe device, and Missing does not exist.
            config.CL.PreLogic.Add(TestController.Expression(signals, SignalLayer.PreLogic, "PSIn1", new SignalOp("AlwaysOn", signals)));
            Assert.Contains("HasErrors", changed);
            // Lamp reads Missing, which no signal has yet, so this expression starts out in error.
            var lamp = TestController.Expression(signals, SignalLayer.PostLogic, "Lamp", new And(TestController.Ops(signals, "Missing", "AlwaysOn")));
            config.CL.PostLogic.Add(lamp);
            // A pasted copy that reads Lamp in Lamp's own layer: its operator tells of the error.
            var paste = new LogicExpression(TestController.Ops(signals, "Horn"), new And(TestController.Ops(signals, "Lamp", "AlwaysOn")), SignalLayer.PostLogic, false).Clone(SignalLayer.PostLogic);
            var pasteChanged = new List<string>();
            // The handler is attached before subscriptions are registered, so the HasErrors
            // notification raised during registration is caught.
            paste.Operation.PropertyChanged += (s, e) => pasteChanged.Add(e.PropertyName);
            paste.RegisterSignalSubscriptions();
            Assert.Contains("HasErrors", pasteChanged);

            Assert.True(config.HasErrors);
            Assert.Contains("Signal 'PSIn1' already has a writer.", config.Errors);
            Assert.Contains("Unknown signal 'Missing'.", config.Errors);

            // Creating the signal is expected to clear Lamp's error and register Lamp as its
            // reader. The writer conflict on PSIn1 stays.
            signals.GetOrCreate("Missing");

            Assert.False(lamp.HasErrors);
            Assert.DoesNotContain("Missing", config.Errors);
            Assert.True(signals.TryGetSignal("Missing", out var missing));
            // The reader name is the layer prefix PostCL_ followed by the resultant, Lamp.
            Assert.Equal("PostCL_Lamp", missing.Readers.Single().Name);
            Assert.Contains("PSIn1", config.Errors);
        }

        [Fact]
        public async Task EqualExpressionsAreKeptOnceAndAProtectedOneReplacesTheOther()
        {
            // Three AND2 operations all write R. The second has its operands swapped and the third
            // is protected. Only one expression, the protected one, is expected to remain.
            var config = await TestController.Load(TestController.Saved(
                "<Signal name=\"A\" /><Signal name=\"B\" /><Signal name=\"R\" />",
                TestController.Op("AND2", "R", "A,B") + TestController.Op("AND2", "R", "B,A") + TestController.Op("AND2", "R", "A,B", isProtected: true)));

            var expression = config.CL.PreLogic.Single();
            Assert.True(expression.IsProtected);
            Assert.True(config.Signals.TryGetSignal("A", out var a));
            // A single reader on A shows that the dropped duplicates left no subscriptions behind.
            Assert.Single(a.Readers);
            Assert.False(config.CL.HasErrors, config.CL.Errors);
        }

        [Fact]
        public async Task LoadedOperationsAreFlattenedAndAnUnknownOperatorIsLeftOut()
        {
            // I1 := B OR C feeds R := A OR I1, and I2 := NOT A feeds S := NOT I2. The
            // intermediates are expected to be folded into R and S rather than kept as expressions
            // of their own, and the UNKNOWN operation writing T is dropped.
            var config = await TestController.Load(TestController.Saved(
                string.Concat("A,B,C,D,R,S,T,I1,I2".Split(',').Select(n => $"<Signal name=\"{n}\" />")),
                TestController.Op("OR2", "I1", "B,C") + TestController.Op("OR2", "R", "A,I1") +
                TestController.Op("NOT", "I2", "A") + TestController.Op("NOT", "S", "I2") +
                TestController.Op("UNKNOWN", "T", "D")));

            // OR operands merge into one list, while a double NOT is kept as written.
            Assert.Equal(new[] { "R := (A OR B OR C)", "S := (NOT (NOT A))" }, config.CL.PreLogic.Select(e => e.ToString()));
            Assert.Empty(config.CL.PostLogic);
        }

        [Fact]
        public void CopyIsWrittenAsACallAndNamedAfterItsSource()
        {
            var signals = new Signals();
            var outputs = TestController.Ops(signals, "Lamp", "Horn");
            // The Copy takes the OR as its source and the same outputs that the expression writes.
            var copy = new LogicExpression(outputs, new Copy(new ILogicOperator[] { new Or(TestController.Ops(signals, "A", "B")) }, outputs), SignalLayer.PostLogic, false);

            Assert.Equal("COPY((A OR B),Lamp,Horn)", copy.ToString());
            // The expected name is PostCL_ plus COPY and the source text, with the spaces and
            // parentheses of "(A OR B)" shown as underscores.
            Assert.Equal("PostCL_COPY__A_OR_B_", copy.Name);
            Assert.True(copy.LogicEquals((LogicExpression)copy.Clone()));
            // The same operation with only the first output is expected not to be logically equal.
            Assert.False(copy.LogicEquals(new LogicExpression(outputs.Take(1), copy.Operation, SignalLayer.PostLogic, false)));
        }
    }
}
