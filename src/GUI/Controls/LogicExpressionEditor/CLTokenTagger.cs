/*
 * Colours tokens of the logic language by mapping each token id to one of four shared
 * classification types. The id ranges come from CLTokenId: id 1 is a number, 20 to 24 are reserved
 * words, 25 to 28 are variables, and every other id, such as 130 for identifiers, falls back to
 * Default.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;

namespace SafeIOConfigurator.GUI.Controls.LogicExpressionEditor
{
    public static class SafeMoveActivationClassificationTypeProvider
    {
        /// <summary>
        /// The four classification types are created once here and the same instances are returned
        /// for every token.
        /// </summary>
        static SafeMoveActivationClassificationTypeProvider()
        {
            Default = new ClassificationType("Default");
            Variables = new ClassificationType("Variables");
            Number = new ClassificationType("Number");
            ReservedWord = new ClassificationType("ReservedWord");
        }

        /// <summary>The default classification type.</summary>
        public static IClassificationType Default { get; private set; }
        /// <summary>The variables classification type.</summary>
        public static IClassificationType Variables { get; private set; }
        /// <summary>The number classification type.</summary>
        public static IClassificationType Number { get; private set; }
        /// <summary>The reserved word classification type.</summary>
        public static IClassificationType ReservedWord { get; private set; }
    }

    public class SafeMoveActivationTokenTagger : TokenTagger
    {
        public SafeMoveActivationTokenTagger(ICodeDocument document) : base(document)
        {
        }

        public override IClassificationType ClassifyToken(IToken token)
        {
            // Example: OR has id 22, which fails the number test (only 1) and the variable range
            // (25 to 28) and falls inside 20 to 24, so it is classified as ReservedWord; the
            // ranges do not overlap, so the order of the checks does not change any result.
            int id = token.Id;

            // Any token that matches one of these ids will be classified as such
            if (CLTokenId.IsNumberClassificationType(id))
                return SafeMoveActivationClassificationTypeProvider.Number;
            else if (CLTokenId.IsVariableClassificationType(id))
                return SafeMoveActivationClassificationTypeProvider.Variables;
            else if (CLTokenId.IsReservedWordClassificationType(id))
                return SafeMoveActivationClassificationTypeProvider.ReservedWord;

            // Any unhandled tokens will be classified as default
            return SafeMoveActivationClassificationTypeProvider.Default;
        }
    }
}
