using ActiproSoftware.Text;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Lexing.Implementation;
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Text.Utility;
using System.Linq;

namespace SafeIOConfigurator.GUI.Controls.LogicExpressionEditor
{
    /// <summary>
    /// Represents a factory that provides a tagger instance.
    /// </summary>
    public class CLTokenTaggerProvider :
        TaggerProviderBase<SafeMoveActivationTokenTagger>,
        ICodeDocumentTaggerProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CLTokenTaggerProvider"/> class.
        /// </summary>
        public CLTokenTaggerProvider()
        { }

        /// <summary>
        /// Gets an <see cref="ITagger{T}"/> for a specific <see cref="ICodeDocument"/>.
        /// </summary>
        /// <typeparam name="T">The type of <see cref="ITag"/> returned by the <see cref="ITagger{T}"/>.
        /// This type parameter is usually inferred from the use of the method. </typeparam>
        /// <param name="document">A <see cref="ICodeDocument"/>.</param>
        /// <returns>
        /// An <see cref="ITagger{T}"/>.
        /// </returns>
        public ITagger<T> GetTagger<T>(ICodeDocument document) where T : ITag
        {
            // Only tag types that SafeMoveActivationTokenTagger can serve get a tagger; every
            // other tag type gets null.
            if (typeof(ITagger<T>).IsAssignableFrom(typeof(SafeMoveActivationTokenTagger)))
            {
                var factory = new SafeMoveActivationTaggerFactory(document);
                // One tagger per document, stored under ITagger<ITokenTag> whatever T is, so
                // repeated requests share one instance and the factory runs only on the first
                // call.
                return document.Properties.GetOrCreateSingleton(typeof(ITagger<ITokenTag>), new PropertyDictionary.Creator<SafeMoveActivationTokenTagger>(factory.CreateTagger)) as ITagger<T>;
            }

            return null;
        }

        /// <summary>
        /// Represents a factory that provides a tagger instance.
        /// </summary>
        public class SafeMoveActivationTaggerFactory
        {
            private ICodeDocument _document;

            /// <summary>
            /// Initializes a new instance of the <see cref="SafeMoveActivationTaggerFactory"/> class.
            /// </summary>
            /// <param name="document">The <see cref="ICodeDocument"/> the tagger is created for.</param>
            internal SafeMoveActivationTaggerFactory(ICodeDocument document)
            {
                // Holds the document so the tagger can be created later, only when the singleton
                // does not exist yet.
                _document = document;
            }

            /// <summary>
            /// Creates and returns a new tagger.
            /// </summary>
            public SafeMoveActivationTokenTagger CreateTagger()
            {
                return new SafeMoveActivationTokenTagger(_document);
            }
        }
    }
}
