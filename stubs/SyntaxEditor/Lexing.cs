// Stand-in for the lexing part of the commercial syntax-editor control library: tokens, lexer
// states and results, the base of a mergable lexer and the token reader. No text is lexed here.
using System.Collections.Generic;
using System.Linq;

namespace ActiproSoftware.Text.Lexing
{
    public interface IToken
    {
        int Id { get; }
        int EndOffset { get; }
        TextRange TextRange { get; }
    }

    public interface ILexer
    {
    }

    public interface IMergableLexer : ILexer
    {
    }

    public interface ILexicalState
    {
    }

    public interface ILexicalStateTransition
    {
    }

    public interface ITokenReader
    {
    }

    public enum MatchType
    {
        ExactMatch,
    }

    /// <summary>
    /// Reads the tokens a lexer makes of a text; here there is never a token to read.
    /// </summary>
    public class MergableTokenReader : ITokenReader
    {
        public MergableTokenReader(ITextBufferReader reader, IMergableLexer lexer)
        {
        }

        public bool IsAtEnd => true;

        protected virtual IToken GetNextToken()
        {
            return null;
        }
    }
}

namespace ActiproSoftware.Text.Lexing.Implementation
{
    public class ProgrammaticLexicalState : ILexicalState
    {
        public ProgrammaticLexicalState(int id, string key)
        {
        }
    }

    public class LexicalStateCollection
    {
        private readonly List<ILexicalState> states = new List<ILexicalState>();

        public LexicalStateCollection(IMergableLexer lexer)
        {
        }

        public ILexicalState this[int index] => states[index];

        public void Add(ILexicalState state)
        {
            states.Add(state);
        }

        public IEnumerable<ILexicalStateTransition> GetAllLexicalStateTransitions()
        {
            return Enumerable.Empty<ILexicalStateTransition>();
        }
    }

    public class LexicalStateTokenData
    {
        public int TokenId { get; }

        public LexicalStateTokenData(ILexicalState lexicalState, int tokenId)
        {
            TokenId = tokenId;
        }
    }

    public class MergableLexerResult
    {
        /// <summary>
        /// No token matched: the result carries no token data.
        /// </summary>
        public static MergableLexerResult NoMatch { get; } = new MergableLexerResult();

        public LexicalStateTokenData LexerData { get; }

        private MergableLexerResult()
        {
        }

        public MergableLexerResult(MatchType matchType, LexicalStateTokenData lexerData)
        {
            LexerData = lexerData;
        }
    }

    public abstract class MergableLexerBase : IMergableLexer
    {
        protected ILexicalState DefaultLexicalStateCore { get; set; }

        public abstract IEnumerable<ILexicalStateTransition> GetAllLexicalStateTransitions();

        public abstract MergableLexerResult GetNextToken(ITextBufferReader reader, ILexicalState lexicalState);
    }
}
