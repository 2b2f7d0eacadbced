// Stand-in for the tagging part of the commercial syntax-editor control library: tags, taggers
// and their providers. No document is tagged here.
using System;

namespace ActiproSoftware.Text.Tagging
{
    public interface ITag
    {
    }

    public interface ITokenTag : ITag
    {
    }

    public interface ITagger<T> where T : ITag
    {
    }

    public interface ICodeDocumentTaggerProvider
    {
        ITagger<T> GetTagger<T>(ICodeDocument document) where T : ITag;
    }
}

namespace ActiproSoftware.Text.Tagging.Implementation
{
    using ActiproSoftware.Text.Lexing;

    /// <summary>
    /// Classifies the tokens of a document.
    /// </summary>
    public abstract class TokenTagger : ITagger<ITokenTag>
    {
        protected TokenTagger(ICodeDocument document)
        {
        }

        public abstract IClassificationType ClassifyToken(IToken token);
    }

    public abstract class TaggerProviderBase<T>
    {
    }

    public class ParseErrorTagger
    {
    }

    /// <summary>
    /// Provides taggers of the given type for documents; here it provides none.
    /// </summary>
    public class CodeDocumentTaggerProvider<TTagger> : ICodeDocumentTaggerProvider
    {
        public CodeDocumentTaggerProvider(Type taggerType)
        {
        }

        public ITagger<T> GetTagger<T>(ICodeDocument document) where T : ITag
        {
            return null;
        }
    }
}
