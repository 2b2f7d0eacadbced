// Stand-in for the parsing part of the commercial syntax-editor control library: parse errors and
// data, the abstract syntax tree, and the LL(*) grammar and parser framework. A grammar can be
// written against it, but no text is parsed here and no parse data is made.
using System;
using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Text.Lexing;

namespace ActiproSoftware.Text.Parsing
{
    public enum ParseErrorLevel
    {
        Error,
    }

    public interface IParseError
    {
        IClassificationType ClassificationType { get; }
        string Description { get; }
        ParseErrorLevel Level { get; }
        TextPositionRange PositionRange { get; }
    }

    public interface IParseErrorProvider
    {
        IEnumerable<IParseError> Errors { get; }
    }

    public interface IParseData
    {
    }

    public interface IParseRequest
    {
    }

    public interface IParserState
    {
    }

    public interface IParser
    {
    }

    public interface IAstNode
    {
        string Value { get; }
        IList<IAstNode> Children { get; }
        int? StartOffset { get; }
        int? EndOffset { get; }
    }

    public class ParseDataPropertyChangedEventArgs : EventArgs
    {
        public IParseData NewValue { get; }

        public ParseDataPropertyChangedEventArgs(IParseData newValue)
        {
            NewValue = newValue;
        }
    }
}

namespace ActiproSoftware.Text.Parsing.LLParser
{
    /// <summary>
    /// Tells how the tree node of a matched production is built.
    /// </summary>
    public interface IAstNodeBuilder
    {
    }

    /// <summary>
    /// A term of a grammar's productions, combined with + (sequence), | (alternatives) and
    /// > (the tree builder of a production).
    /// </summary>
    public class EbnfTerm
    {
        public EbnfTerm this[string label] => SetLabel(label);

        public EbnfTerm SetLabel(string label) => this;

        public EbnfTerm Optional() => new EbnfTerm();
        public EbnfTerm ZeroOrMore() => new EbnfTerm();
        public EbnfTerm OneOrMore() => new EbnfTerm();
        public EbnfTerm Range(int minimum, int maximum) => new EbnfTerm();

        public static EbnfTerm operator +(EbnfTerm first, EbnfTerm second) => new EbnfTerm();
        public static EbnfTerm operator |(EbnfTerm first, EbnfTerm second) => new EbnfTerm();
        public static EbnfTerm operator >(EbnfTerm term, IAstNodeBuilder builder) => term;
        public static EbnfTerm operator <(EbnfTerm term, IAstNodeBuilder builder) => term;
    }

    public class Terminal : EbnfTerm
    {
        public string ErrorAlias { get; set; }

        public Terminal(int tokenId)
        {
        }
    }

    public class NonTerminal : EbnfTerm
    {
        public string ErrorAlias { get; set; }
        public EbnfTerm Production { get; set; }

        public NonTerminal(string key)
        {
        }
    }

    public class Grammar
    {
        public NonTerminal Root { get; set; }

        public Grammar(string key)
        {
        }

        protected IAstNodeBuilder Ast(string value, params IAstNodeBuilder[] children) => null;
        protected IAstNodeBuilder AstFrom(string label) => null;
        protected IAstNodeBuilder AstChildFrom(string label) => null;
        protected IAstNodeBuilder AstChildrenFrom(string label) => null;
        protected IAstNodeBuilder AstValueOf(params IAstNodeBuilder[] builders) => null;
        protected IAstNodeBuilder AstConditional(string value, params IAstNodeBuilder[] children) => null;
    }
}

namespace ActiproSoftware.Text.Parsing.LLParser.Implementation
{
    /// <summary>
    /// The result of a parse: the tree, the errors and the snapshot parsed.
    /// </summary>
    public class LLParseData : IParseData
    {
        public IAstNode Ast { get; internal set; }
        public IEnumerable<IParseError> Errors { get; internal set; } = Enumerable.Empty<IParseError>();
        public ITextSnapshot Snapshot { get; internal set; }
    }

    public abstract class LLParserBase : IParser
    {
        protected LLParserBase(Grammar grammar)
        {
        }

        public abstract ITokenReader CreateTokenReader(ITextBufferReader reader);

        protected abstract IParseData CreateParseData(IParseRequest request, IParserState state);

        protected void InitializeParseData(LLParseData parseData, IParserState state)
        {
        }
    }
}

namespace ActiproSoftware.Products.Text.LLParser
{
    public enum SRName
    {
        ERROR_PARSE_ParseErrorCompletedParsingBeforeEof,
        ERROR_PARSE_ParseErrorItemExpected,
    }

    /// <summary>
    /// The parser's message texts, which an application may replace.
    /// </summary>
    public static class SR
    {
        private static readonly Dictionary<string, string> customStrings = new Dictionary<string, string>();

        public static void SetCustomString(string name, string value)
        {
            customStrings[name] = value;
        }
    }
}
