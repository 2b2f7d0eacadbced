using System;
using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;
using ActiproSoftware.Text.Parsing.LLParser;

using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using System.Windows.Controls;
using ActiproSoftware.Text.Implementation;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using SafeIOConfigurator.DataModels;
using SafeIOConfigurator.DataModels.Logic;
using VisualSafeMoveCommon.GUI.Translation;
using VisualSafeMoveCommon.GUI;
using System.Windows;
using ABB.Robotics.RobotStudio.Diagnostics;
using System.ComponentModel;
using ABB.Robotics.RobotStudio;

namespace SafeIOConfigurator.GUI.Controls.LogicExpressionEditor
{
    /// <summary>
    /// Token reader that hands the parser only tokens other than Whitespace and LineTerminator,
    /// which are treated as whitespace, so the grammar never has to allow for them.
    /// </summary>
    public class CLParserTokenReader : MergableTokenReader
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="CLParserTokenReader"/> class.
        /// </summary>
        /// <param name="reader">The <see cref="ITextBufferReader"/> to use.</param>
        /// <param name="lexer">The <see cref="IMergableLexer"/> to use.</param>
        public CLParserTokenReader(ITextBufferReader reader, IMergableLexer lexer) : base(reader, lexer)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the next token to be checked for whitespace.
        /// </summary>
        /// <returns></returns>
        protected override IToken GetNextToken()
        {
            IToken token = base.GetNextToken();

            // At the end of the input the last token read is returned as is, even if it is
            // whitespace.
            while (!this.IsAtEnd)
            {
                switch (token.Id)
                {
                    // Whitespace
                    case CLTokenId.Whitespace:
                    case CLTokenId.LineTerminator:
                        // Keep skipping and looking ahead while the token is whitespace
                        token = base.GetNextToken();
                        continue;
                }
                return token;
            }
            return token;
        }

        #endregion
    }

    /// <summary>
    /// Shows parameter hints for the Copy and Edge calls. It opens a hint when certain characters
    /// are typed and keeps the hint in step as the caret moves.
    /// </summary>
    internal class CLParameterInfoProvider : ParameterInfoProviderBase, IEditorDocumentTextChangeEventSink, IEditorViewSelectionChangeEventSink
    {
        public CLParameterInfoProvider() : base()
        {
        }

        /// <summary>
        /// Returns false and opens nothing when no Copy or Edge call encloses the caret. The
        /// session range starts where the function token ends.
        /// </summary>
        public override bool RequestSession(IEditorView view)
        {
            var context = ArgumentInfoContext.Create(view);
            if (context == null)
                return false;

            var session = new ParameterInfoSession();
            session.Items.Add(new SignatureItem(new IOParameterContentProvider(context.Method)));

            session.Open(view, new TextRange(context.Offset));
            return true;
        }


        public void NotifyDocumentTextChanged(SyntaxEditor editor, EditorSnapshotChangedEventArgs e)
        {
            // Only a space, comma, backslash or '(' starts a lookup. Other typing leaves any open
            // session to NotifySelectionChanged.
            if (e.TypedText == " " || e.TypedText == "," || e.TypedText == "\\" || e.TypedText == "(")
                { RequestSession(editor.ActiveView); }
        }

        public void NotifyDocumentTextChanging(SyntaxEditor editor, EditorSnapshotChangingEventArgs e)
        {
        }

        public void NotifySelectionChanged(IEditorView view, EditorViewSelectionEventArgs e)
        {

            // Only a parameter-info session that is open on this same view is updated. Sessions on
            // other views are left alone.
            var session = view.SyntaxEditor.IntelliPrompt.Sessions[IntelliPromptSessionTypes.ParameterInfo] as IParameterInfoSession;
            if (session != null && session.IsOpen && view == session.View)
            {
                var shouldRequestNewSession = false;
                var argInfoContext = ArgumentInfoContext.Create(view);
                if (argInfoContext != null)
                {
                    // The same call context has the same start offset, so only the highlighted
                    // parameter changes and the session is refreshed instead of being reopened.
                    if (argInfoContext.Offset == session.SnapshotRange.StartOffset)
                    {
                        // Update
                        ((IParameterizedContentProvider)session.Items[0].ContentProvider).ParameterIndex = argInfoContext.ParameterNumber;

                        // Tell the session to refresh the displayed content
                        session.Refresh();

                        // Don't request a new session
                        return;
                    }
                    else
                        // Don't close the current session since we have a new one to open
                        shouldRequestNewSession = true;
                }

                // Close the session
                session.Close(true);
                

                // Request a session if the caret is within a context
                if (shouldRequestNewSession)
                    RequestSession(view);
            }
        }

    }

    /// <summary>
    /// Supplies hint content for one method. ParameterIndex picks the argument to highlight.
    /// </summary>
    public class IOParameterContentProvider : IParameterizedContentProvider
    {
        private HelpTextFormatter.MethodType method;

        public IOParameterContentProvider(HelpTextFormatter.MethodType method)
        {
            this.method = method;
        }

        #region IParameterizedContentProvider Implementation

        /// <summary>
        /// Gets or sets the index of the parameter.
        /// </summary>
        /// <value>The index of the parameter.</value>
        public int? ParameterIndex { get; set; }

        #endregion
        #region IContentProvider Implementation

        /// <summary>
        /// Gets the content which can be in the form of a string, a <see cref="DrawingImage"/>, a <b>FrameworkElement</b>, or another object
        /// that can be used as an <see cref="ItemsControl"/>.<see cref="ItemsControl.ItemsSource"/>.
        /// </summary>
        /// <returns>
        /// The content.
        /// </returns>
        public object GetContent()
        {
            // When no index has been set yet, the first argument (0) is highlighted.
            var helpText = HelpTextFormatter.GetHTMLHelpText(method, ParameterIndex ?? 0);

            // Use an HTML content provider to return content
            return new HtmlContentProvider(helpText).GetContent();
        }

        #endregion
    }
    /// <summary>
    /// Describes the call that encloses the caret: which method, where its name token ends, and how
    /// many separators lie between the caret and that name.
    /// </summary>
    internal class ArgumentInfoContext
    {
        private int ReqArgumentIndex = 0;

        public HelpTextFormatter.MethodType Method;
        public int Offset;

        /// <summary>
        /// Walks backwards from the caret token by token, looking for a VariableCopy or a
        /// VariableEdge token. Returns null when it meets an Assignment token, when the start of
        /// the document is reached, or when it passes the search limit.
        /// </summary>
        public static ArgumentInfoContext Create(IEditorView view)
        {
            var snapshot = view.GetReader();

            // We need to position at the start of the current token to ensure
            // that we get the correct one in case the offset is in the middle
            if (!snapshot.IsAtTokenStart)
                snapshot.GoToCurrentTokenStart();

            // Set maximum number of characters to check in case of a large document
            var minOffset = Math.Max(0, snapshot.Offset - 300);

            // Skip backwards over tokens until a '(' token
            var argumentIndex = 0;
            var currentToken = snapshot.ReadTokenReverse();
            while (currentToken != null)
            {
                // A token that starts at the limit is still examined, so a call whose name starts
                // the document is found.
                if (snapshot.Offset < minOffset)
                    return null;

                switch(currentToken.Id)
                {
                    // A CloseParenthesis token means a nested group lies before the caret. The
                    // whole group is skipped to its OpenParenthesis token, so separators inside
                    // it are not counted for the outer call.
                    case CLTokenId.CloseParenthesis:
                        if (FindMatchingBrace(snapshot, CLTokenId.OpenParenthesis, CLTokenId.CloseParenthesis, minOffset))
                        {
                            //try get parentheses of function
                            snapshot.SkipWhitespaceBackwards();

                            // When the skipped group is itself a Copy or Edge call, its name token
                            // is consumed too. Otherwise it would be taken as the enclosing call.
                            var funcToken = snapshot.PeekTokenReverse();
                            if (funcToken != null)
                                if (funcToken.Id == CLTokenId.VariableEdge || funcToken.Id == CLTokenId.VariableCopy )
                                    snapshot.ReadTokenReverse();

                            break;
                        }
                        else
                            return null;
                    // Each Comma token passed on the way back counts one argument. Two of them
                    // give parameter number 2.
                    case CLTokenId.Comma:
                        argumentIndex++;
                        break;
                    case CLTokenId.Assignment:
                        return null;
                    case CLTokenId.VariableCopy:
                        // The offset is the end of the function token, so every caret position
                        // inside the same call gives the same offset. That equality is what
                        // NotifySelectionChanged compares.
                        return new ArgumentInfoContext { ReqArgumentIndex = argumentIndex, Method = HelpTextFormatter.MethodType.Copy, Offset = snapshot.Token.EndOffset };
                    case CLTokenId.VariableEdge:
                        return new ArgumentInfoContext { ReqArgumentIndex = argumentIndex, Method = HelpTextFormatter.MethodType.Edge, Offset = snapshot.Token.EndOffset };
                    case CLTokenId.Identifier:
                        //skip this
                        break;

                }
                currentToken = snapshot.ReadTokenReverse();
            }

            // No parameter info
            return null;
        }

        /// <summary>
        /// Reads through tokens to find a token that matches the given matchToken. This should ideally be used after a close parenthesis to find the
        /// matching open parenthesis.
        /// </summary>
        /// <param name="reader">The <see cref="ITextReader" />.</param>
        /// <param name="openId">The opening token to look for.</param>
        /// <param name="closeId">The closing token to look for.</param>
        /// <param name="minOffs">A minimum offset to search, used to restrict how far to look in a large document.</param>
        /// <returns>
        /// True if the token was found; otherwise, false.
        /// </returns>
        static bool FindMatchingBrace(ITextSnapshotReader reader, int openId, int closeId, int minOffs)
        {
            var count = 1;
            while (count > 0)
            {
                reader.ReadTokenReverse();
                if (reader.Token == null)
                    return false;

                // Hitting the limit counts as not found even if the match lies just beyond it.
                if (reader.Offset <= minOffs)
                    return false;

                if (reader.Token.Id == openId)
                    count--;
                else if (reader.Token.Id == closeId)
                    count++;
            }
            return true;
        }


        #region Properties

        /// <summary>
        /// Gets the index of the parameter.
        /// </summary>
        /// <value>The index of the parameter.</value>
        public int ParameterNumber
        {
            get { return this.ReqArgumentIndex; }
        }
        #endregion
    }

        /// <summary>
        /// Parse data that keeps the library's syntax errors, adds its own semantic errors, and
        /// holds the LogicExpression built when no error is present.
        /// </summary>
        internal class CLParseData : LLParseData, IParseErrorProvider
    {
        private List<IParseError> errors;
        public LogicExpression LogicExpression { get; private set; }

        public CLParseData() : base()
        {
            errors = new List<IParseError>();
        }
        
        /// <summary>
        /// Gets a list of errors.
        /// </summary>
        /// <value>The errors.</value>
        public new IEnumerable<IParseError> Errors
        {
            // Hides the base Errors, so callers that use this type see both lists. Code that reads
            // the base type sees only the library errors.
            get { return base.Errors.Concat(this.errors); }
        }

        /// <summary>
        /// Errors at most one character wide are copied with their range stretched to the end
        /// position's character on the snapshot end, so a squiggle stays visible. For example, a
        /// range from character 5 to 6 on that line becomes 5 up to that end character. The
        /// original errors stay in the base list.
        /// </summary>
        internal void WrapToShortParseErrors()
        {
            foreach (var error in base.Errors)
            {
                if (error.PositionRange.EndPosition.Character - error.PositionRange.StartPosition.Character <= 1)
                {
                    //use whole line, else we wont show squiggly lines
                    ActiProParseErrorWrapper parseErrorWrapper = new ActiProParseErrorWrapper(error, new TextPositionRange(error.PositionRange.StartPosition.Line,
                        error.PositionRange.StartPosition.Character, error.PositionRange.EndPosition.Line, this.Snapshot.SnapshotRange.EndPosition.Character));

                    errors.Add(parseErrorWrapper);
                }
            }
        }

        /// <summary>
        /// Clears any earlier result first, so a failed build always leaves LogicExpression null.
        /// Exceptions of the three caught kinds are logged and never reach the parser.
        /// </summary>
        internal void BuildLogicExpression(Signals signals, SignalLayer signalLayer)
        {
            this.LogicExpression = null;
            try
            {
                LogicExpression logicExpression = null;

                //Check if we have already errors
                if (this.Ast == null)
                {
                    errors.Add(new IncompleteStatementError(this.Snapshot.SnapshotRange.PositionRange));
                    return;
                }

                // The form "target := expression". A plain signal on the right is wrapped in Copy,
                // because a LogicExpression needs an operation rather than a bare signal.
                if (this.Ast.Value == ":=")
                {
                    //Try get parse first signal
                    SignalOp writeSignalOp;
                    this.TryParseSignal(this.Ast.Children[0], signals, out writeSignalOp);

                    //Write and read signal is the same, copy
                    ILogicOperator innerLogicOp = this.BuildLogicOperation(this.Ast.Children[1], signals);
                    // Unknown signals added by TryParseSignal count here, so an unknown name on
                    // either side blocks the build.
                    if (!this.Errors.Any())
                    {
                        //Check for direct signal
                        if (innerLogicOp is SignalOp)
                        {
                            logicExpression = new LogicExpression(new[] { writeSignalOp },
								new Copy(new[] { innerLogicOp }, new[] { writeSignalOp }), signalLayer, false);
                        }
                        else
                        {
                            logicExpression = new LogicExpression(new[] { writeSignalOp }, innerLogicOp, signalLayer, false);
                        }
                    }

                }
                else if (this.Ast.Value.Equals("Copy", StringComparison.InvariantCultureIgnoreCase))
                {
                    //Get the first child: of the copy logic operation
                    ILogicOperator rightOperation = this.BuildLogicOperation(this.Ast.Children.First(), signals);

                    //Get the second child: the outputs
                    List<SignalOp> outputSignalOps = new List<SignalOp>();
                    SignalOp outputOp;
                    // A list of outputs arrives as child nodes. A single output arrives as the
                    // node itself with no children.
                    if (this.Ast.Children[1].Children.Any())
                    {
                        //Will happen: {child.value 'SignalA', child.value 'SignalB', ...}
                        foreach (var child in this.Ast.Children[1].Children)
                        {
                            this.TryParseSignal(child, signals, out outputOp);
                            outputSignalOps.Add(outputOp);
                        }

                    }
                    else
                    {
                        //Will happen: {child.value:childValue 'SignalA'}
                        this.TryParseSignal(this.Ast.Children[1], signals, out outputOp);
                        outputSignalOps.Add(outputOp);
                    }

                    if (!this.Errors.Any())
                    {
                        logicExpression = new LogicExpression(outputSignalOps,
							new Copy(new[] { rightOperation }, outputSignalOps), signalLayer, false);
                    }
                }

                // This is checked again, so errors recorded during either branch still leave
                // LogicExpression null.
                if (!this.Errors.Any())
                    this.LogicExpression = logicExpression;
            }
            catch (ArgumentException ex)
            {
                ApplicationLogger.LogException(ex);
            }
            catch (NullReferenceException ex)
            {
                ApplicationLogger.LogException(ex);
            }
            catch (InvalidOperationException ex)
            {
                ApplicationLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Turns an AST node into an operator tree. A leaf is a signal. Returns null for node
        /// values that are not handled.
        /// </summary>
        private ILogicOperator BuildLogicOperation(IAstNode node, Signals signals)
        {
            //Will be a singal: {value:childValue replication/member/CLTest_SignalB}
            if (!node.Children.Any())
            {
                SignalOp frOp;
                if (TryParseSignal(node, signals, out frOp))
                    return frOp;

            }
            else 
            {
                // The flat child list of an Expr is folded from left to right until one node
                // remains. Children with an empty value are unpacked into the list first.
                if (node.Value.Equals("Expr", StringComparison.InvariantCultureIgnoreCase))
                {
                    //This only happens when parductions have 1 high

                    List<IAstNode> tempNodes = new List<IAstNode>();

                    foreach (var child in node.Children)
                    {
                        if (string.IsNullOrEmpty(child.Value))
                            tempNodes.AddRange(child.Children);
                        else
                            tempNodes.Add(child);
                    }

                    while (tempNodes.Count > 1)
                    {
                        var firstNode = tempNodes.First();
                        // A Not that still lacks its operand takes the next node as its child. For
                        // [Not, A, LogicalAnd] this gives [Not(A), LogicalAnd].
                        if (firstNode.Value.Equals("Not", StringComparison.InvariantCultureIgnoreCase) && firstNode.Children.Count <= 1)
                        {
                            if (tempNodes.Count == 1)
                                throw new ArgumentException("'Not' operator not complete");

                            var otherNode = tempNodes[1];
                            firstNode.Children.Add(otherNode);

                            tempNodes.Remove(otherNode);
                        }
                        else
                        {
                            // Any other leading node becomes the first child of the node after it.
                            // For example, [A, LogicalAnd(B)] becomes [LogicalAnd(A, B)]. Because
                            // of this the operator node must follow its left operand in the list.
                            tempNodes.Remove(firstNode);
                            tempNodes.First().Children.Insert(0, firstNode);
                            
                        }
                    }
                    var nodeFinal = tempNodes.First();
                    return BuildLogicOperation(nodeFinal, signals);
                }
                else if (node.Value.Equals("Not", StringComparison.InvariantCultureIgnoreCase))
                {
                    //Will be to children, {child.value:childValue 'SignalC'}, {child.value 'not'}
                    if (node.Children.Count != 2)
                        throw new ArgumentException("Invalid syntax 'Not'");

                    var inner = BuildLogicOperation(node.Children[1], signals);
                    return new Invert(new[] { inner });
                }
                else if (node.Value.Equals("LogicalAnd", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new And(node.Children.Select(n => BuildLogicOperation(n, signals)).ToArray());
                }
                else if (node.Value.Equals("LogicalOr", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new Or(node.Children.Select(n => BuildLogicOperation(n, signals)).ToArray());
                }
                else if (node.Value.Equals("LogicalXor", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new Xor(node.Children.Select(n => BuildLogicOperation(n, signals)).ToArray());
                }
                else if (node.Value.Equals("Edge", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new Edge(node.Children.Select(n => BuildLogicOperation(n, signals)).ToArray());
                }
            }

            return null;
        }


        /// <summary>
        /// Records an UnknownSignalError when the name does not resolve. The squiggle uses the node
        /// offsets on line 0 when they are known, and the whole snapshot otherwise. The SignalOp is
        /// still handed back in both cases.
        /// </summary>
        private bool TryParseSignal(IAstNode node, Signals signals, out SignalOp signalOp)
        {
            signalOp = null;
            signalOp = new SignalOp(node.Value, signals);
            if (signalOp.Signal == null)
            {
                //Unknown signal
                if (node.StartOffset.HasValue && node.EndOffset.HasValue)
                    this.errors.Add(new UnknownSignalError(node.Value, new TextPositionRange(0, node.StartOffset.Value, 0, node.EndOffset.Value)));
                else
                    this.errors.Add(new UnknownSignalError(node.Value, this.Snapshot.SnapshotRange.PositionRange));

                return true;
            }
            return true;
        }

        #region Nested Classes

        /// <summary>
        /// An class that implements the <see cref="IParseError"/> interface that represents an incomplete statement parse error.
        /// </summary>
        private class IncompleteStatementError : IParseError
        {
            #region IParseError Implementation

            /// <summary>
            /// Gets the classification type to use with the position range of the error.
            /// </summary>
            /// <value>The classification type to use with the position range of the error.</value>
            public IClassificationType ClassificationType
            {
                get { return ClassificationTypes.CompilerError; }
            }

            /// <summary>
            /// Gets a description fo the error.
            /// </summary>
            /// <value>A description fo the error.</value>
            public string Description
            {
                get { return TranslatableStrings.Instance.ERROR_PARSE_IncompleteStatement; }
            }

            /// <summary>
            /// Gets the parse error level.
            /// </summary>
            /// <value>The parse error level.</value>
            public ParseErrorLevel Level
            {
                get { return ParseErrorLevel.Error; }
            }

            /// <summary>
            /// Gets the <see cref="TextPositionRange"/> associated with this object.
            /// </summary>
            /// <value>The <see cref="TextPositionRange"/> associated with this object.</value>
            public TextPositionRange PositionRange { get; private set; }

            #endregion
            #region Construction

            /// <summary>
            /// Initializes a new instance of the <see cref="IncompleteStatementError"/> class.
            /// </summary>
            /// <param name="range">The range where the error is.</param>
            public IncompleteStatementError(TextPositionRange range)
            {
                this.PositionRange = range;
            }

            #endregion
        }

        /// <summary>
        /// Error for a signal name that is not in the signal set. Its Identifier classification
        /// affects how the range is styled.
        /// </summary>
        public class UnknownSignalError : IParseError
        {
            private string signalName;

            #region IParseError Implementation

            /// <summary>
            /// Gets the classification type to use with the position range of the error.
            /// </summary>
            /// <value>The classification type to use with the position range of the error.</value>
            public IClassificationType ClassificationType
            {
                get { return ClassificationTypes.Identifier; }
            }

            /// <summary>
            /// Gets a description fo the error.
            /// </summary>
            /// <value>A description fo the error.</value>
            public string Description
            {
                get { return string.Format(TranslatableStrings.Instance.ERROR_PARSE_UnknownSignal_Format, this.signalName); }
            }

            /// <summary>
            /// Gets the parse error level.
            /// </summary>
            /// <value>The parse error level.</value>
            public ParseErrorLevel Level
            {
                get { return ParseErrorLevel.Error; }
            }

            /// <summary>
            /// Gets the <see cref="TextPositionRange"/> associated with this object.
            /// </summary>
            /// <value>The <see cref="TextPositionRange"/> associated with this object.</value>
            public TextPositionRange PositionRange { get; private set; }

            public string SignalName
            {
                get { return signalName; }
            }

            #endregion
            #region Construction

            public UnknownSignalError(string signalName, TextPositionRange range)
            {
                this.PositionRange = range;
                this.signalName = signalName;
            }

            #endregion
        }

        /// <summary>
        /// Error that names a signal which already has a writer.
        /// </summary>
        public class SignalAlreadyHasWriterError : IParseError
        {
            private string signalName;

            #region IParseError Implementation

            /// <summary>
            /// Gets the classification type to use with the position range of the error.
            /// </summary>
            /// <value>The classification type to use with the position range of the error.</value>
            public IClassificationType ClassificationType
            {
                get { return ClassificationTypes.Identifier; }
            }

            /// <summary>
            /// Gets a description fo the error.
            /// </summary>
            /// <value>A description fo the error.</value>
            public string Description
            {
                get { return string.Format(TranslatableStrings.Instance.ERROR_PARSE_SignalAlreadyHasAWriter_Format, this.signalName); }
            }

            /// <summary>
            /// Gets the parse error level.
            /// </summary>
            /// <value>The parse error level.</value>
            public ParseErrorLevel Level
            {
                get { return ParseErrorLevel.Error; }
            }

            /// <summary>
            /// Gets the <see cref="TextPositionRange"/> associated with this object.
            /// </summary>
            /// <value>The <see cref="TextPositionRange"/> associated with this object.</value>
            public TextPositionRange PositionRange { get; private set; }

            #endregion
            #region Construction

            public SignalAlreadyHasWriterError(string signalName, TextPositionRange range)
            {
                this.PositionRange = range;
                this.signalName = signalName;
            }

            #endregion
        }

        /// <summary>
        /// Wraps a library parse error so it can be reported over a different range, while keeping
        /// the original description, level and classification.
        /// </summary>
        public class ActiProParseErrorWrapper : IParseError
        {
            private IParseError parseError;

            #region IParseError Implementation

            /// <summary>
            /// Gets the classification type to use with the position range of the error.
            /// </summary>
            /// <value>The classification type to use with the position range of the error.</value>
            public IClassificationType ClassificationType
            {
                get { return this.parseError.ClassificationType; }
            }

            /// <summary>
            /// Gets a description fo the error.
            /// </summary>
            /// <value>A description fo the error.</value>
            public string Description
            {
                get { return this.parseError.Description; }
            }

            /// <summary>
            /// Gets the parse error level.
            /// </summary>
            /// <value>The parse error level.</value>
            public ParseErrorLevel Level
            {
                get { return this.parseError.Level; }
            }

            /// <summary>
            /// Gets the <see cref="TextPositionRange"/> associated with this object.
            /// </summary>
            /// <value>The <see cref="TextPositionRange"/> associated with this object.</value>
            public TextPositionRange PositionRange { get; private set; }

            #endregion
            #region Construction

            public ActiProParseErrorWrapper(IParseError parseError, TextPositionRange range)
            {
                this.parseError = parseError;
                this.PositionRange = range;
            }
            #endregion
        }      
    } 
        #endregion
        

    public static class ExtensionMethods
    {
        /// <summary>
        /// Moves back over Whitespace and LineTerminator tokens so the next reverse peek sees the
        /// token before them. It stops at the start of the snapshot.
        /// </summary>
        public static void SkipWhitespaceBackwards(this ITextSnapshotReader reader)
        {
            while (!reader.IsAtSnapshotStart && 
                (    reader.PeekTokenReverse().Id == CLTokenId.Whitespace 
                    || reader.PeekTokenReverse().Id == CLTokenId.LineTerminator)
                )
                reader.GoToPreviousToken();
        }
    }

    /// <summary>
    /// Parser for logic expressions. It builds a LogicExpression from the grammar's AST against the
    /// signal set and layer given at construction.
    /// </summary>
    public class CLParser : LLParserBase
    {
        private Signals signals;
        private SignalLayer SignalLayer;

        /// <summary>
        /// Initializes a new instance of the <see cref="CLParser"/> class.
        /// </summary>
        /// <param name="signals">The signals that expressions may refer to.</param>
        /// <param name="SignalLayer">The signal layer of the built expressions.</param>
        public CLParser(Signals signals, SignalLayer SignalLayer) : base(new CLGrammar())
        {
            this.signals = signals;
            this.SignalLayer = SignalLayer;
        }

        #region Methods

        /// <summary>
        /// Creates a new instance of the <see cref="ITokenReader"/> interface.
        /// </summary>
        /// <param name="reader">The <see cref="ITextBufferReader"/> to use.</param>
        /// <returns>
        /// A new instance of the <see cref="ITokenReader"/> interface.
        /// </returns>
        public override ITokenReader CreateTokenReader(ITextBufferReader reader)
        {
            return new CLParserTokenReader(reader, new CLLexer());
        }

        /// <summary>
        /// Creates a new <see cref="IParseData"/> instance.
        /// </summary>
        /// <param name="request">The <see cref="IParseRequest"/>.</param>
        /// <param name="state">The <see cref="IParserState"/> to use to create <see cref="IParseData"/>.</param>
        /// <returns>
        /// A new <see cref="IParseData"/> instance.
        /// </returns>
        protected override IParseData CreateParseData(IParseRequest request, IParserState state)
        {
            // Without a signal set no parse data is produced, so the editor shows no errors and no
            // LogicExpression.
            if (this.signals == null)
                return null;

            var cLData = new CLParseData();
            this.InitializeParseData(cLData, state);

            //Seperate long parse errors to more than 1 short parse errors
            cLData.WrapToShortParseErrors();

            // This runs after the error wrapping. Its "no errors" checks then also see the wrapped
            // copies, and any syntax error at all keeps LogicExpression null.
            cLData.BuildLogicExpression(this.signals, this.SignalLayer);


            return cLData;
        }

        #endregion
    }
}
