using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using VisualSafeMove2Common.Events;
using VisualSafeMove2Common.Collections;
using VisualSafeMove2Common.GUI;

using VisualSafeMove2Configurations.Versions.Latest;

using SafeIOConfigurator.DataModels.Logic;

namespace SafeIOConfigurator.DataModels
{
    /// <summary>
    /// This class represents all the application logic within the SPUC.
    /// 
    /// For persistency this class also implments INotifyPropertyChanged, IErrorInfo
    /// </summary>
    public class CL : INotifyPropertyChanged, IErrorInfo
    {
        /// <summary>
        /// Class for compare OpsigDef
        /// </summary>
        private class opsigDefComparer : IEqualityComparer<OpsigDef>
        {
            public bool Equals(OpsigDef x, OpsigDef y)
            {
                // Only the signal type is compared, so "act1" and "trigg" of the same type count
                // as equal.
                return x.type == y.type;
            }

            public int GetHashCode(OpsigDef obj)
            {
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// The SafeIOConfigurator ClCfgType.
        /// </summary>
        private ClCfgType cl;

        /// <summary>
        /// The set of signals within this SPU.
        /// </summary>
        private Signals signals;

        /// <summary>
        /// The set of operators within this SPU.
        /// </summary>
        private Dictionary<string, OperatorType> operators;

        /// <summary>
        /// The Prelogic within the SPU.
        /// </summary>
        public NotificationList<LogicExpression> PreLogic { get; private set; }

        /// <summary>
        /// The Postlogic within the SPU.
        /// </summary>
        public NotificationList<LogicExpression> PostLogic { get; private set; }

        /// <summary>
        /// The set of operator defined within the SPU.
        /// </summary>
        public IEnumerable<OperatorType> Operators
        {
            get
            {
                return operators.Values;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has errors within it's logic(pre and postlogic).
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has errors; otherwise, <c>false</c>.
        /// </value>
        public bool HasErrors
        {
            get
            {
                // This is false when both lists are empty.
                return PreLogic.Any(expr => expr.HasErrors) || PostLogic.Any(expr => expr.HasErrors);
            }
        }
        /// <summary>
        /// Gets a list of errors within this object.
        /// </summary>
        /// <value>An enumerable with the error messages.</value>
        public string Errors
        {
            get
            {
                // Messages from erroneous expressions are joined with newlines, PreLogic first.
                // The result is an empty string when there are none.
                return string.Join(Environment.NewLine, PreLogic.Concat(PostLogic).Where(e => e.HasErrors).Select(e => e.Errors));
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CL"/> class.
        /// </summary>
        /// <param name="CL_Cfg">The Configuration object.</param>
        /// <param name="signals">The signals object.</param>
        public CL(ClCfgType CL_Cfg, Signals signals)
        {
            this.cl = CL_Cfg;
            this.signals = signals;

            this.operators = new Dictionary<string, OperatorType>();
            // With a null configuration no operators are loaded, but the defaults are still
            // created. GetXML reads cl.version, so it needs a non-null configuration.
            if (cl != null)
                LoadOperators(this.cl.Operators);
            // Configured operators are loaded first. This way a default with the same signature is
            // skipped, and a default whose name is taken is renamed, so configured names stay
            // unchanged.
            CreateDefaultOperators();

            PreLogic = new NotificationList<LogicExpression>(100, true);
            PostLogic = new NotificationList<LogicExpression>(100, true);

            // Both lists are hooked, so HasErrors and Errors notifications follow additions,
            // removals and error changes of PreLogic and PostLogic expressions.
            PreLogic.Added += LogicExpression_Added;
            PreLogic.Removed += LogicExpression_Removed;
            PostLogic.Added += LogicExpression_Added;
            PostLogic.Removed += LogicExpression_Removed;
        }

        /// <summary>
        /// Gets the XML.
        /// </summary>
        /// <param name="context">The SerializationContext.</param>
        /// <returns>The XML as a ClCfgType.</returns>
        internal ClCfgType GetXML(SerializationContext context)
        {
            return new ClCfgType
            {
                version = cl.version,
                Operators = new OperatorsType { Operator = operators.Values.ToArray() },
                PreLogic = new PreLogicType { Operation = PreLogic.Select(e => e.GetXML(context)).SelectMany(s => s).ToArray() },
                PostLogic = new PostLogicType { Operation = PostLogic.Select(e => e.GetXML(context)).SelectMany(s => s).ToArray() }
            };
        }

        /// <summary>
        /// Constructs logic expressions from the given operation array.
        /// </summary>
        /// <param name="ops">The operations to build the expressions from</param>
        /// <param name="signalLayer">The PostLogic or PreLogic parts of the SPU.</param>
        /// <param name="internalSignals">A list of signal that are internal to the SPU.</param>
        /// <returns>An enumeration of logic expressions.</returns>
        private IEnumerable<LogicExpression> BuildLogicExpressions(OperationType[] ops, SignalLayer signalLayer, List<string> internalSignals)
        {
            // An operation is a leaf when none of its resultants feeds any operation's actuator.
            // For example, with A: x -> y and B: y -> z, only B is a leaf, and A is rebuilt as its
            // child. A null ops array gives null, which AddLogicExpressions treats as nothing to
            // add.
            var leafs = ops?.Where(o => o.Resultant.All(r => !ops.Any(o2 => o2.Actuator.Any(a => a.sigName.Equals(r.sigName, StringComparison.InvariantCulture)))));

            // This is evaluated lazily. Expressions are built, and internalSignals is filled, only
            // when the result is enumerated. Builds that fail return null and are dropped here.
            return leafs?.Select(leafOp => BuildLogicExpression(leafOp, ops, signalLayer, internalSignals)).Where(l => l != null);

        }

        /// <summary>
        /// Constructs a logic expression from a given leaf operation .
        /// </summary>
        /// <param name="leafOp">The leaf operation in the SPU. The non-leaf operation are iterated.</param>
        /// <param name="ops">All the operations within the SPU.</param>
        /// <param name="signalLayer">The Postlogic or Prelogic.</param>
        /// <param name="internalSignals">A list of signals that are internal to the SPU.</param>
        /// <returns>A logic expression.</returns>
        private LogicExpression BuildLogicExpression(OperationType leafOp, OperationType[] ops, SignalLayer signalLayer, List<string> internalSignals)
        {
            try
            {
                ILogicOperator op = BuildLogicOperation(leafOp, ops, false, internalSignals);

                var result = new List<SignalOp>();
                foreach (string s in leafOp.Resultant.Select(s => s.sigName))
                    result.Add(new SignalOp(s, signals));

                // The expression is protected only when the configuration explicitly specifies it;
                // otherwise it is false.
                LogicExpression expr = new LogicExpression(result, op, signalLayer, leafOp.protectedSpecified ? leafOp.@protected : false);
                expr.Flatten();
                return expr;
            }
            catch (ArgumentException e)
            {
                // The failure is logged as an error and null is returned, so one bad operation
                // does not stop the rest of the load.
                ABB.Robotics.RobotStudio.Logger.AddMessage(new ABB.Robotics.RobotStudio.LogMessage("Cannot build logic expression from operator " + leafOp.name + ". Reason: " + e.Message, ABB.Robotics.RobotStudio.LogMessageSeverity.Error));
            }

            return null;
        }

        /// <summary>
        /// Builds the logic operation.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="ops">The entire set of operations.</param>
        /// <param name="isInternalResultant"><c>true</c> if the resultant is an internal signal; otherwise <c>false</c>.</param>
        /// <param name="internalSignals">A List of internal signals.</param>
        /// <returns>An ILogicOperator.</returns>
        /// <exception cref="T:System.ArgumentException">
        /// If child operator cannot be created.
        /// </exception>
        private ILogicOperator BuildLogicOperation(OperationType operation, OperationType[] ops, bool isInternalResultant, List<string> internalSignals)
        {
            OperatorType op;
            // operation.optype is looked up by operator name. An unknown name throws, which
            // BuildLogicExpression catches and logs, so only this expression is skipped.
            if (!operators.TryGetValue(operation.optype, out op))
                throw new ArgumentException("Cannot find operator with name: " + operation.optype);
            var signalList = new List<ILogicOperator>();

            // Each actuator becomes the sub-expression of the first operation whose resultant has
            // the same signal name. When no operation produces it, the actuator is a plain signal.
            foreach (var actuator in operation.Actuator)
            {
                //Find a child op
                OperationType childOp = ops.FirstOrDefault(a => a.Resultant.Any(r => r.sigName.Equals(actuator.sigName, StringComparison.InvariantCulture)));

                ILogicOperator child;
                if (childOp != null)
                    child = BuildLogicOperation(childOp, ops, true, internalSignals);
                else
                    child = new SignalOp(actuator.sigName, signals);

                signalList.Add(child);
            }

            var resultants = new List<SignalOp>();
            foreach (var result in operation.Resultant)
            {
                // Resultants of nested operations are internal signals. They are recorded in
                // internalSignals and not added as SignalOps, so a nested COPY gets an empty
                // resultant list.
                if (isInternalResultant)
                {
                    internalSignals.Add(result.sigName);
                    continue;
                }
                resultants.Add(new SignalOp(result.sigName, signals));
            }

            switch (op.oper)
            {
                case OperatorTypeOper.AND:
                    return new And(signalList);
                case OperatorTypeOper.OR:
                    return new Or(signalList);
                case OperatorTypeOper.XOR:
                    return new Xor(signalList);
                case OperatorTypeOper.INVERT:
                    return new Invert(signalList);
                case OperatorTypeOper.COPY:
                    return new Copy(signalList, resultants);
                case OperatorTypeOper.EDGE:
                    return new Edge(signalList);
                default:
                    throw new ArgumentException("Unknown operation: " + op.oper);
            }
        }

        /// <summary>
        /// Loads the configuration.
        /// </summary>
        /// <param name="cL_Cfg">The CL_Cfg.</param>
        /// <param name="internalSignals">out internalSignals(List of internal signals).</param>
        internal void LoadConfiguration(ClCfgType cL_Cfg, out List<string> internalSignals)
        {
            internalSignals = new List<string>();
            // Both results are lazy, so internalSignals is filled inside AddLogicExpressions
            // below. By the time this method returns, the out list holds every internal resultant
            // from both layers.
            var preLogicExpressions = BuildLogicExpressions(cL_Cfg.PreLogic.Operation, SignalLayer.PreLogic, internalSignals);
            var postLogicExpressions = BuildLogicExpressions(cL_Cfg.PostLogic.Operation, SignalLayer.PostLogic, internalSignals);
            // PreLogic is added before PostLogic. Each call builds its expressions during this
            // enumeration.
            AddLogicExpressions(preLogicExpressions, PreLogic);
            AddLogicExpressions(postLogicExpressions, PostLogic);
        }

        /// <summary>
        /// Adds the logic expressions to the application model.
        /// </summary>
        /// <param name="expressions">Logic expression</param>
        /// <param name="targetCollection">Target task.<see cref="NotificationList{LogicExpression}"/></param>
        private void AddLogicExpressions(IEnumerable<LogicExpression> expressions, NotificationList<LogicExpression> targetCollection)
        {
            if (expressions == null)
                return;

            foreach (LogicExpression exp in expressions)
            {
                // we have to check for equality as we define multiple operators for the same expression: INV1, INV13
                // and unfortunately will VSM2 read the config and call the XML deserialization for each described operator
                LogicExpression e = targetCollection.FirstOrDefault(expr => exp.LogicEquals(expr));
                // When an equal expression already exists, a protected incoming one replaces it
                // and the old one is disposed. An unprotected incoming one is discarded and the
                // existing expression stays.
                if (e != null && exp.IsProtected)
                {
                    targetCollection.Remove(e);
                    e.Dispose();
                    e = null;
                }

                if (e == null)
                {
                    // Subscriptions are registered only for expressions that are kept. Discarded
                    // duplicates never subscribe to signals.
                    exp.RegisterSignalSubscriptions();
                    targetCollection.Add(exp);
                }
            }
        }

        /// <summary>
        /// Loads the defined operators.
        /// </summary>
        /// <param name="operators">The operators.</param>
        private void LoadOperators(OperatorsType operators)
        {
            foreach (var op in operators.Operator)
            {
                // A duplicate operator name in the configuration makes Dictionary.Add throw here,
                // and nothing in this class catches it.
                this.operators.Add(op.name, op);
            }
        }

        /// <summary>
        /// Creates the default operators in this SPU.
        /// </summary>
        private void CreateDefaultOperators()
        {
            // Each call creates one operator per input count, from 2 to 8 inclusive. That is 7
            // operators, named e.g. "AND3", with actuators act1..act3 and a single res1.
            CreateMultipleInputOperator(OperatorTypeOper.AND, 2, 8);
            CreateMultipleInputOperator(OperatorTypeOper.OR, 2, 8);
            CreateMultipleInputOperator(OperatorTypeOper.XOR, 2, 8);
            CreateCopyOperator();
            // INV1 has one digital input. EDGE1 below has two digital inputs, trigg and reset, and
            // one output.
            AddOperator(new OperatorType
            {
                Actuator = new OpsigDef[] { new OpsigDef { name = "act1", type = SignalType.digital } },
                Resultant = new OpsigDef[] { new OpsigDef { name = "res1", type = SignalType.digital } },
                name = "INV1",
                oper = OperatorTypeOper.INVERT

            });
            AddOperator(new OperatorType
            {
                Actuator = new[]
                {
                    new OpsigDef
                    {
                        name = "trigg",
                        type = SignalType.digital,
                    },
                    new OpsigDef
                    {
                        name = "reset",
                        type = SignalType.digital,
                    }
                },
                Resultant = new OpsigDef[] { new OpsigDef { name = "res1", type = SignalType.digital } },
                name = "EDGE1",
                oper = OperatorTypeOper.EDGE
            });
        }


        /// <summary>
        /// Creates a default operator.
        /// </summary>
        /// <param name="oper">The operator.</param>
        /// <param name="minInput">The minimum number of inputs.</param>
        /// <param name="maxInput">The maximum number of inputs.</param>
        private void CreateMultipleInputOperator(OperatorTypeOper oper, int minInput, int maxInput)
        {
            for (int i = minInput; i <= maxInput; i++)
            {

                List<OpsigDef> ops = new List<OpsigDef>();
                for (int j = 0; j < i; j++)
                    ops.Add(new OpsigDef
                    {
                        type = SignalType.digital,
                        name = "act" + (j + 1)
                    });
                var td = new OperatorType();
                // The name is the operator kind followed by the input count, for example OR5.
                td.name = oper.ToString() + i;
                td.oper = oper;
                td.Resultant = new[] { new OpsigDef { type = SignalType.digital, name = "res1" } };
                td.Actuator = ops.ToArray();

                AddOperator(td);
            }
        }

        /// <summary>
        /// Creates a Copy operator, since multiple outputs cannot be represented the same way as other operators.
        /// </summary>
        private void CreateCopyOperator()
        {

            // COPY1..COPY8 each have one actuator act1 and N resultants res1..resN.
            for (int i = 1; i <= 8; i++)
            {
                List<OpsigDef> ops = new List<OpsigDef>();
                for (int j = 0; j < i; j++)
                    ops.Add(new OpsigDef
                    {
                        type = SignalType.digital,
                        name = "res" + (j + 1)
                    });

                var td = new OperatorType();
                td.name = OperatorTypeOper.COPY.ToString() + i;
                td.oper = OperatorTypeOper.COPY;
                td.Actuator = new[] { new OpsigDef { type = SignalType.digital, name = "act1" } };
                td.Resultant = ops.ToArray();

                AddOperator(td);
            }
        }

        /// <summary>
        /// Adds the operator to this SPU.
        /// </summary>
        /// <param name="op">The operator.</param>
        private void AddOperator(OperatorType op)
        {
            // A default is added only when no operator with the same signature exists, whatever
            // its name.
            if (!OperatorExists(op))
            {
                string baseName = op.name;
                int i = 0;
                // On a name clash a counter is appended from 0. For example, if "AND2" is taken
                // the operator becomes "AND20", then "AND21" if that is taken too.
                while (operators.ContainsKey(op.name))
                    op.name = baseName + i++;

                operators.Add(op.name, op);
            }
        }

        /// <summary>
        /// Determines whether the operators exists in the SPU.
        /// </summary>
        /// <param name="op">The Operator.</param>
        /// <returns><c>true</c> if exists a matching operator that with the same signature(in/outputs only names do not matter); otherwise <c>false</c>.</returns>
        private bool OperatorExists(OperatorType op)
        {
            var comparer = new opsigDefComparer();
            // Signatures match when the operator kind is the same and the actuator and resultant
            // lists have the same length and the same signal types in the same order. Signal names
            // are ignored.
            return operators.Values.Any(a => a.oper == op.oper && a.Actuator.SequenceEqual(op.Actuator, comparer) && a.Resultant.SequenceEqual(op.Resultant, comparer));
        }
        /// <summary>
        /// Logic expression removed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void LogicExpression_Removed(object sender, ListEventArgs<LogicExpression> e)
        {
            // This undoes the subscription made in LogicExpression_Added, so removed expressions
            // no longer raise notifications on this object.
            foreach (var item in e.Items)
                item.PropertyChanged -= LogicExpression_PropertyChanged;


            // PropertyChanged starts with an empty handler, so it can be raised here without a
            // null check.
            PropertyChanged(this, new PropertyChangedEventArgs("HasErrors"));
            PropertyChanged(this, new PropertyChangedEventArgs("Errors"));
        }

        /// <summary>
        /// Logic expression added event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void LogicExpression_Added(object sender, ListEventArgs<LogicExpression> e)
        {
            foreach (var item in e.Items)
                item.PropertyChanged += LogicExpression_PropertyChanged;


            PropertyChanged(this, new PropertyChangedEventArgs("HasErrors"));
            PropertyChanged(this, new PropertyChangedEventArgs("Errors"));
        }

        /// <summary>
        /// Logic expression events.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void LogicExpression_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only error-related changes of an expression are forwarded, and both error properties
            // are raised together.
            if (e.PropertyName.Equals("HasErrors") || e.PropertyName.Equals("Errors"))
            {
                PropertyChanged(this, new PropertyChangedEventArgs("HasErrors"));
                PropertyChanged(this, new PropertyChangedEventArgs("Errors"));
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
    }

    #region Signal helper classes

    /// <summary>
    /// This class is used to keep track of where signals are used within the 
    /// application logic of the SPU.
    /// </summary>
    /// <seealso cref="ISignalSubscriber" />
    class CLSignalSubscriber : ISignalSubscriber
    {
        /// <summary>
        /// The logic expression.
        /// </summary>
        private LogicExpression expression;
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get
            {
                return expression.Name;
            }
        }

        /// <summary>
        /// Gets the layer.
        /// </summary>
        /// <value>
        /// The Prelogic or Postlogic within the SPU.
        /// </value>
        public SignalLayer Layer { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is a writer.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is a writer; otherwise, <c>false</c>.
        /// </value>
        public bool IsWriter { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance occupies the entire signal(always false for CL).
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance occupies entire signal; otherwise, <c>false</c>.
        /// </value>
        public bool OccupiesEntireSignal
        {
            get
            {
                //The CL element does not have an occupies entire signal since a signal can be associated with many CL elements
                return false;
            }
        }

        /// <summary>
        /// Sets if the subscriber is a writer or not.
        /// </summary>
        /// <param name="layer">The Postlogic or Prelogic within the SPU.</param>
        /// <param name="isWriter"><c>true</c> if this instance is a writer; otherwise, <c>false</c>.</param>
        public CLSignalSubscriber(LogicExpression expression, SignalLayer layer, bool isWriter)
        {
            this.expression = expression;
            this.Layer = layer;
            this.IsWriter = isWriter;
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
        /// </returns>
        public bool Equals(ISignalSubscriber other)
        {
            if (!(other is CLSignalSubscriber))
                return false;
            CLSignalSubscriber s = (CLSignalSubscriber)other;
            // Two subscribers are equal when they share the layer and the expression. The writer
            // flag is not compared.
            return Layer == s.Layer && expression == s.expression;
        }

        /// <summary>
        /// Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="obj">The Object to compare with the current Object.</param>
        /// <returns>
        /// true if the specified Object is equal to the current Object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            return (obj is ISignalSubscriber && Equals((ISignalSubscriber)obj));
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// An int containing the value of the hash function.
        /// </returns>
        public override int GetHashCode()
        {
            // Equal subscribers share the same expression, and so the same Name, which keeps this
            // hash consistent with Equals.
            return Name.GetHashCode();
        }

        /// <summary>
        /// Determines whether this subscriber is compatible with the specified subscriber.
        /// </summary>
        /// <param name="subscriber">The subscriber.</param>
        /// <returns><c>true</c> if this instance is compatible; otherwise, <c>false</c>.</returns>
        public bool IsCompatible(ISignalSubscriber subscriber)
        {
            // Reader/writer rules are fulfilled
            // Different SPUs are OK for CL
            // all CLs are considered OK as they have to be included after the SC in the IncludeSpuTask List
            return true;
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
    }
    #endregion
}
