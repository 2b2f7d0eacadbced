using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using SafeIOConfigurator.DataModels;

namespace SafeIOConfigurator.GUI.Controls.LogicExpressionEditor
{
    /// <summary>
    /// Provides highlighting support for the Control Logic Language.
    /// </summary>
    public class CLSyntaxLanguage : SyntaxLanguage
    {
        /// <summary>Initializes a new instance of the <see cref="CLSyntaxLanguage" /> class.</summary>
        /// <param name="signals">The signals known to the language.</param>
        /// <param name="SignalLayer">The signal layer used when parsing.</param>
        public CLSyntaxLanguage(Signals signals, SignalLayer SignalLayer) : base("RAPID_SafeMoveActivation")
        {
            // Loaded before any services are registered.
            CLHighlighting.Load();

            // Register services in the constructor so they are immediately added when the language is loaded, making sure they don't change
            // later. If the services registered cause requests for other services, then providing them here makes sure everyone is using
            // the same service. If we wait until they request them later, different document instances might register their own first, causing
            // them to have ******different****** services
            RegisterService<ILexer>(new CLLexer());
            RegisterService(new CLTokenTaggerProvider());
            // Unknown-signal errors depend on these signals and this layer, so changing either
            // needs a new language instance.
            RegisterService<IParser>(new CLParser(signals, SignalLayer));

            // Register the completion provider
            RegisterService(new CLCompletionProvider(signals));

            // Register the parameter info provider
            RegisterService<IParameterInfoProvider>(new CLParameterInfoProvider());

            // Turns parse errors into squiggle marks in the document.
            RegisterService(new CodeDocumentTaggerProvider<ParseErrorTagger>(typeof(ParseErrorTagger)));
            // Shows the message of a squiggle when the mouse hovers over it.
            RegisterService(new SquiggleTagQuickInfoProvider());
        }
    }
}
