/*
 * Defines an LL parser grammar for one logic statement: an assignment `identifier := expression`
 * or a COPY call, whose expressions combine identifiers, EDGE calls and parenthesised groups with
 * NOT, AND, OR and XOR. The static constructor replaces parser error texts with translated strings
 * once, before any instance parses. The instance constructor builds the terminals from the token
 * ids that CLLexer emits, then the non-terminals and their productions, and finally sets the root
 * rule. Each production also states the AST node it yields, so a parse produces a tree shaped by
 * these rules.
 */
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;
using VisualSafeMoveCommon.GUI.Translation;

namespace SafeIOConfigurator.GUI.Controls.LogicExpressionEditor
{
    /// <summary>
    /// Represents a LL(x) parser.
    /// </summary>
    internal class CLGrammar : Grammar
    {
        /// <summary>
        /// Runs once before the first use of the class, so the translated messages are registered
        /// before any parse can report an error.
        /// </summary>
        static CLGrammar()
        {
            ActiproSoftware.Products.Text.LLParser.SR.SetCustomString
            (ActiproSoftware.Products.Text.LLParser.SRName.ERROR_PARSE_ParseErrorCompletedParsingBeforeEof.ToString(),
                TranslatableStrings.Instance.ERROR_PARSE_ParseErrorCompletedParsingBeforeEof);
            ActiproSoftware.Products.Text.LLParser.SR.SetCustomString
            (ActiproSoftware.Products.Text.LLParser.SRName.ERROR_PARSE_ParseErrorItemExpected.ToString(),
                TranslatableStrings.Instance.ERROR_PARSE_ParseErrorItemExpected);
            // Enum arithmetic: the SRName value that follows ItemExpected receives the same
            // item-expected translation.
            ActiproSoftware.Products.Text.LLParser.SR.SetCustomString
            ((ActiproSoftware.Products.Text.LLParser.SRName.ERROR_PARSE_ParseErrorItemExpected + 1).ToString(),
                TranslatableStrings.Instance.ERROR_PARSE_ParseErrorItemExpected);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CLGrammar"/> class.
        /// </summary>
        public CLGrammar()
            : base("RAPID_SafeMoveActivation")
        {
            // The productions and Root must exist before the grammar is used, so they are built
            // here rather than lazily.
            this.BuildGrammar_RAPID();
        }

        /// <summary>
        /// Creates a <see cref="Terminal"/> instance.
        /// </summary>
        /// <param name="tokenId">The token id associated with the terminal.</param>
        /// <param name="errorAlias">The error alias to use if generating parse errors.</param>
        /// <returns>A <see cref="Terminal"/> instance.</returns>
        private Terminal CreateTerminal(int tokenId, string errorAlias = null)
        {
            // A null or empty alias leaves the terminal's alias unset, so parse errors fall back
            // to the parser's own naming for that token.
            var result = new Terminal(tokenId);
            if (!string.IsNullOrEmpty(errorAlias))
                result.ErrorAlias = errorAlias;
            return result;
        }

        /// <summary>
        /// Creates a <see cref="NonTerminal"/> instance.
        /// </summary>
        /// <param name="key">The production key for the non-terminal.</param>
        /// <param name="errorAlias">The error alias to use if generating parse errors.</param>
        /// <returns>A <see cref="NonTerminal"/> instance.</returns>
        private NonTerminal CreateNonTerminal(string key, string errorAlias = null)
        {
            var result = new NonTerminal(key);
            if (!string.IsNullOrEmpty(errorAlias))
                result.ErrorAlias = errorAlias;
            return result;
        }


        /// <summary>
        /// Builds the grammar for the language.
        /// </summary>
        private void BuildGrammar_RAPID()
        {
            var documentEnd = CreateTerminal((int)TokenType.DocumentEnd, "documentEnd");

            // The alias strings are the names that parse error messages show for a missing or
            // unexpected token.
            var comma = CreateTerminal((int)TokenType.Comma, ",");
            var colon = CreateTerminal((int)TokenType.Colon, ":");
            var assignOp = CreateTerminal((int)TokenType.AssignOperator, ":=");
            var openBracket = CreateTerminal((int)TokenType.OpenBracket, "OpenBracket");
            var closeBracket = CreateTerminal((int)TokenType.CloseBracket, "CloseBracket");

            var closeParen = CreateTerminal((int)TokenType.CloseParenthesis, "CloseParenthesis");
            var openParen = CreateTerminal((int)TokenType.OpenParenthesis, "OpenParenthesis");

            var numberLiteral = CreateTerminal((int)TokenType.NumberLiteral);

            var identifier = CreateTerminal((int)TokenType.Identifier);

            // CLLexer gives this token id to the keyword EDGE, matched in any letter case.
            var variable = CreateTerminal((int)TokenType.Variable, "Edge");
            var copy = CreateTerminal((int)TokenType.Copy, "Copy");

            // The lexer turns AND, OR, XOR and NOT into these ids in any letter case, so `and` and
            // `And` both match.
            var orOp = CreateTerminal((int)TokenType.OrOperator);
            var xorOp = CreateTerminal((int)TokenType.XorOperator);
            var andOp = CreateTerminal((int)TokenType.AndOperator);
            var notOp = CreateTerminal((int)TokenType.NotOperator);

            // All non-terminals exist before any production is assigned, so productions can refer
            // to each other recursively.
            var edgeExpr = CreateNonTerminal("edgeExpr");
            var CopyExpr = CreateNonTerminal("copyExpr");
            var AssignmentExpr = CreateNonTerminal("AssignmentExpr");
            var Expression = CreateNonTerminal("Expression");
            var ParaExpr = CreateNonTerminal("ParaExpr");
            var LogicalTerm = CreateNonTerminal("LogicalTerm");
            var Primary = CreateNonTerminal("Primary");
            var AssignOrCopy = CreateNonTerminal("AssignOrCopy");

            // COPY(source, d1[, d2 … d8]) needs one to eight comma-identifier pairs; e.g. `COPY(a
            // AND b, x, y)` yields destinations x and y.
            CopyExpr.Production =
                copy["var"] + openParen + Expression["source"] +
                    (comma + identifier["destination"] > AstFrom("destination")).Range(1, 8).SetLabel("destinations") +
                    closeParen > AstValueOf(AstFrom("var"), AstFrom("source"), AstFrom("destinations"));

            // EDGE takes exactly two expressions, trigger then reset, separated by one comma.
            edgeExpr.Production =
                variable["var"] + openParen + Expression["trigger"] +
                    comma + Expression["reset"] +
                    closeParen > AstValueOf(AstFrom("var"), AstFrom("trigger"), AstFrom("reset"));

            // The first token decides the branch: an identifier starts an assignment, a COPY token
            // starts a copy; the chosen node is passed up unwrapped.
            AssignOrCopy.Production =
                (AssignmentExpr | CopyExpr).SetLabel("a") > AstChildFrom("a");


            AssignmentExpr.Production =
                            identifier["destination"] +
                            assignOp["assign"] +
                            Expression["expr"] > AstValueOf(AstFrom("assign"), AstFrom("destination"), AstFrom("expr"));





            var LogicalTermOr = CreateNonTerminal("LogicalTermOr");
            var LogicalTermXor = CreateNonTerminal("LogicalTermXor");

            // Because AND is grouped inside LogicalTerm, it binds tighter than OR and XOR: `a OR b
            // AND c` parses as term a followed by an OR over the term `b AND c`.
            Expression.Production =
                (notOp["n"] > Ast("Not", AstFrom("n"))).Optional().SetLabel("not") +
                LogicalTerm["term"] +
                (LogicalTermOr | LogicalTermXor).ZeroOrMore().SetLabel("rest") > AstConditional("Expr", AstFrom("not"), AstFrom("term"), AstChildrenFrom("rest"));


            LogicalTermOr.Production =
                (orOp + LogicalTerm["r"]>AstFrom("r")).OneOrMore().SetLabel("rest") > AstConditional("LogicalOr", AstChildrenFrom("rest"));

            LogicalTermXor.Production =
                (xorOp + LogicalTerm["r"] > AstFrom("r")).OneOrMore().SetLabel("rest") > AstConditional("LogicalXor", AstChildrenFrom("rest"));

            // A chain such as `a AND b AND c` gives first = a and rest = b, c under one LogicalAnd
            // node.
            LogicalTerm.Production = (Primary["first"] + ((andOp + Primary["r"]>AstFrom("r")).ZeroOrMore().SetLabel("rest"))) > AstConditional("LogicalAnd", AstFrom("first"), AstChildrenFrom("rest"));

            // The parentheses add no node of their own; the inner expression's node is returned
            // directly.
            ParaExpr.Production =
                openParen + Expression["e"] + closeParen > AstFrom("e");


            Primary.Production =
                (identifier | edgeExpr | ParaExpr).SetLabel("p") > AstChildFrom("p");




            // The whole input must form a single assignment or copy statement.
            Root = AssignOrCopy;
        }
    }
}
