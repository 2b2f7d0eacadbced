using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Lexing.Implementation;
using ActiproSoftware.Text.Lexing;

using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation;

namespace SafeIOConfigurator.GUI.Controls.LogicExpressionEditor
{
    /// <summary>
    /// Represents the highlighting classifications.
    /// </summary>
    public static class CLHighlighting
    {
        /// <summary>
        /// Registers the highlighting styles for the classifications.
        /// </summary>
        public static void Load()
        {
            // Get default style
            var registry = AmbientHighlightingStyleRegistry.Instance;
            // Styles[0] is the "Default" entry; the registrations below rely on the key order
            // fixed in the static constructor.
            var style = SaveMoveActicationEditorStyle.Styles[0].ToHighlightingStyle();

            registry.Register(SafeMoveActivationClassificationTypeProvider.Default, style, true);
            // A style equal to the default reuses the default style object, so that token kind
            // shows in the plain editor look.
            registry.Register(SafeMoveActivationClassificationTypeProvider.Variables, SaveMoveActicationEditorStyle.Styles[1].IsDefault ? style : SaveMoveActicationEditorStyle.Styles[1].ToHighlightingStyle(), true);
            registry.Register(SafeMoveActivationClassificationTypeProvider.ReservedWord, SaveMoveActicationEditorStyle.Styles[2].IsDefault ? style : SaveMoveActicationEditorStyle.Styles[2].ToHighlightingStyle(), true);
            registry.Register(SafeMoveActivationClassificationTypeProvider.Number, SaveMoveActicationEditorStyle.Styles[3].IsDefault ? style : SaveMoveActicationEditorStyle.Styles[3].ToHighlightingStyle(), true);
        }
    }

    class SaveMoveActicationEditorStyle
    {
        public string Key;
        public static SaveMoveActicationEditorStyle[] Styles { get; private set; }
        public int ForeColor;
        public int BackColor;
        public bool Bold;
        public bool Italic;

        static SaveMoveActicationEditorStyle()
        {
            // The keys are appended to "RapidEditor.Style." to read the RAPID editor's colour
            // settings; index order is relied on by Load and IsDefault.
            Styles = (new[] { "Default", "InstalledIdentifier", "ReservedWord", "Number" }).Select(s => new SaveMoveActicationEditorStyle(s)).ToArray();
            // Runs after Styles is assigned, because Load builds each key from the instance's Key
            // and fills it from the saved options.
            LoadAll();

        }
        public SaveMoveActicationEditorStyle(string key)
        {
            Key = key;
            ForeColor = System.Drawing.Color.Black.ToArgb();
            BackColor = System.Drawing.SystemColors.Window.ToArgb();
            Bold = false;
            Italic = false;
        }

        public override string ToString()
        {
            return "SaveMoveActicationEditorStyle";

        }



        public static void LoadAll()
        {
            foreach (var style in Styles)
                style.Load();
        }
        public static void LoadAllDefaults()
        {
            foreach (var style in Styles)
                style.LoadDefault();
        }

        private void Load()
        {
            var baseKey = "RapidEditor.Style." + Key;
            // A missing option comes back as null and falls back to the same values the
            // constructor sets.
            var foreColor = (int?)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", baseKey + ".ForeColor");
            var backColor = (int?)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", baseKey + ".BackColor");
            var bold = (bool?)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", baseKey + ".Bold");
            var italic = (bool?)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", baseKey + ".Italic");
            ForeColor = foreColor != null ? (int)foreColor : System.Drawing.Color.Black.ToArgb();
            BackColor = backColor != null ? (int)backColor : System.Drawing.SystemColors.Window.ToArgb();
            Bold = bold != null ? (bool)bold : false;
            Italic = italic != null ? (bool)italic : false;
        }

        private void LoadDefault()
        {
            var baseKey = "RapidEditor.Style." + Key;
            // Same as Load but reads factory defaults instead of the user's saved settings.
            var foreColor = (int?)ABB.Robotics.RobotStudio.Options.GetDefaultValue("RobotStudio", baseKey + ".ForeColor");
            var backColor = (int?)ABB.Robotics.RobotStudio.Options.GetDefaultValue("RobotStudio", baseKey + ".BackColor");
            var bold = (bool?)ABB.Robotics.RobotStudio.Options.GetDefaultValue("RobotStudio", baseKey + ".Bold");
            var italic = (bool?)ABB.Robotics.RobotStudio.Options.GetDefaultValue("RobotStudio", baseKey + ".Italic");
            ForeColor = foreColor != null ? (int)foreColor : System.Drawing.Color.Black.ToArgb();
            BackColor = backColor != null ? (int)backColor : System.Drawing.SystemColors.Window.ToArgb();
            Bold = bold != null ? (bool)bold : false;
            Italic = italic != null ? (bool)italic : false;
        }

        /// <summary>
        /// Compares against Styles[0], so the Default entry itself always reports true.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                var def = Styles[0];
                return
                    ForeColor == def.ForeColor &&
                    BackColor == def.BackColor &&
                    Bold == def.Bold &&
                    Italic == def.Italic;
            }
        }

        public HighlightingStyle ToHighlightingStyle()
        {
            var fc = System.Drawing.Color.FromArgb(ForeColor);
            var bc = System.Drawing.Color.FromArgb(BackColor);
            // Alpha is dropped: the foreground is always drawn fully opaque whatever the stored
            // ARGB value holds.
            var fb = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(fc.R, fc.G, fc.B));
            fb.Freeze();
            // A transparent background, or one equal to the system window colour, yields no brush,
            // so the editor background shows through instead of being painted over.
            var bb = bc.A == 0 || BackColor == System.Drawing.SystemColors.Window.ToArgb() ? null : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(bc.R, bc.G, bc.B));
            if (bb != null)
                bb.Freeze();
            // Unset bold and italic stay null rather than false so the style does not override
            // those settings from elsewhere.
            var bold = Bold ? (bool?)true : null;
            var italic = Italic ? (bool?)true : null;
            return new HighlightingStyle(fb, bb, bold, italic);
        }

    }


    /// <summary>
    /// Represents a lexer for the RAPID language
    /// </summary>
    public class CLLexer : MergableLexerBase
    {
        private LexicalStateCollection _lexicalStates;
        private Dictionary<string, int> _keywords = new Dictionary<string, int>();
        private Dictionary<string, int> _variables = new Dictionary<string, int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CLLexer"/> class.
        /// </summary>
        public CLLexer()
        {
            _lexicalStates = new LexicalStateCollection(this);
            // Only one lexical state exists; every token is produced in it.
            _lexicalStates.Add(new ProgrammaticLexicalState(1, "Default"));
            this.DefaultLexicalStateCore = _lexicalStates[0];

            _keywords.Add("AND", (int)TokenType.AndOperator);
            _keywords.Add("OR", (int)TokenType.OrOperator);
            _keywords.Add("XOR", (int)TokenType.XorOperator);
            _keywords.Add("NOT", (int)TokenType.NotOperator);


            _variables.Add("EDGE", (int)TokenType.Variable);
            _variables.Add("COPY", (int)TokenType.Copy);
        }
        /// <summary>
        /// Gets all lexical states that this lexer supports.
        /// </summary>
        /// <returns>
        /// A collection of <see cref="ILexicalStateTransition"/> instances.
        /// </returns>
        public override IEnumerable<ILexicalStateTransition> GetAllLexicalStateTransitions()
        {
            return _lexicalStates.GetAllLexicalStateTransitions();
        }

        /// <summary>
        /// Gets the next token.
        /// </summary>
        /// <param name="reader">The <see cref="ITextBufferReader"/> from which to read characters.</param>
        /// <returns>The next token.</returns>
        public int GetNextToken(ITextBufferReader reader)
        {
            // Helper for callers that only need the token id, always lexing from the default
            // state. A character that matches no token has no lexer data and gives Invalid.
            return this.GetNextToken(reader, _lexicalStates[0]).LexerData?.TokenId ?? CLTokenId.Invalid;
        }

        /// <summary>
        /// Performs the main portion of the lexing routine by returning the next
        /// <see cref="Token"/> for a specific <see cref="LexicalState"/> and beginning
        /// position.
        /// </summary>
        /// <param name="reader">The <see cref="ITextBufferReader"/> from which to read characters.</param>
        /// <param name="lexicalState">A starting <see cref="ILexicalState"/>.</param>
        /// <returns>The next <see cref="Token"/> in the <see cref="ITextBufferReader"/>.</returns>
        public override MergableLexerResult GetNextToken(ITextBufferReader reader, ILexicalState lexicalState)
        {
            int tokenId = CLTokenId.Invalid;
            int startOffset = reader.Offset;
            char ch = reader.Read();
            // A CR is skipped so that a CRLF pair lexes the same as a lone LF, as one LineEnd
            // token.
            if (ch == '\r')
                ch = reader.Read();
            if (char.IsLetter(ch))
                tokenId = ParseIdentifierOrKeyword(reader, ch);
            else if ((ch != '\n') && char.IsWhiteSpace(ch))
            {
                // '\n' counts as whitespace in .NET but is lexed as its own LineEnd token,
                //  so a whitespace run stops before it
                while ((reader.Peek() != '\n') && char.IsWhiteSpace(reader.Peek()))
                    reader.Read();
                tokenId = (int)TokenType.WhiteSpace;
            }
            else
            {
                // See if it's a one character symbol
                tokenId = CLTokenId.Invalid;
                switch (ch)
                {
                    case (','): tokenId = (int)TokenType.Comma; break;
                    case ('('): tokenId = (int)TokenType.OpenParenthesis; break;
                    case (')'): tokenId = (int)TokenType.CloseParenthesis; break;
                    case ('\n'): tokenId = (int)TokenType.LineEnd; break;
                    case ('{'): tokenId = (int)TokenType.OpenBracket; break;
                    case ('}'): tokenId = (int)TokenType.CloseBracket; break;
                    case (':'):
                        tokenId = (int)TokenType.Colon;
                        if (reader.Peek() == '=')
                        {
                            reader.Read();
                            tokenId = (int)TokenType.AssignOperator;
                        }
                        break;
                }

                // See if it's a number
                if ((tokenId == CLTokenId.Invalid) && (ch >= '0'))
                    if (ch <= '9')
                        tokenId = ParseNumber(reader, ch);
            }

            if (tokenId != CLTokenId.Invalid)
                return new MergableLexerResult(MatchType.ExactMatch, new LexicalStateTokenData(lexicalState, tokenId));
            // The unmatched character, and a CR skipped before it, are pushed back so the reader
            // sits where it was before this call.
            reader.ReadReverse();
            if (reader.Offset > startOffset)
                reader.ReadReverse();
            return MergableLexerResult.NoMatch;
        }

        /// <summary>
        /// Parses a string
        /// </summary>
        /// <param name="reader">The <see cref="ITextBufferReader"/> from which to read characters.</param>
        private void ParseString(ITextBufferReader reader)
        {
            // An unmatched quote runs to the end of the text; a doubled quote counts as an escaped
            // quote and does not end the string.
            while (!reader.IsAtEnd)
            {
                char ch = reader.Read();
                if ((ch == '\"') || (ch == '\n'))
                    if (reader.Peek() == '\"')
                        // Read escape sequence
                        reader.Read();
                    else
                        break;
            }
        }

        /// <summary>
        /// Parses a number.
        /// </summary>
        /// <param name="reader">The <see cref="ITextBufferReader"/> from which to read characters.</param>
        /// <param name="ch">The current character.</param>
        /// <returns>The token id that was parsed.</returns>
        private int ParseNumber(ITextBufferReader reader, char ch)
        {
            // Accepts any mix of digits, dots and E, so "1.2.3" or "1e5e" still form one
            // NumberLiteral; a sign is taken only straight after E, e.g. "2.5E-3".
            while (IsNumberChar(reader.Peek()))
            {
                var scientific = reader.Read();
                if (scientific == 'E' || scientific == 'e')
                {
                    if (reader.Peek() == '-' || reader.Peek() == '+')
                    {
                        // Skip -/+ sign
                        reader.Read();
                    }
                }
            }

            return (int)TokenType.NumberLiteral;
        }

        /// <summary>
        /// Determines whether the specified char is a number character.
        /// </summary>
        /// <param name="c">The character to check.</param>
        /// <returns>true if the char is a number char; otherwise, false.</returns>
        private bool IsNumberChar(char c)
        {
            if ((c >= '0' && c <= '9') ||
                c == '.' || c == 'E' || c == 'e')
                return true;
            return false;
        }

        /// <summary>
        /// Parses an identifier or keyword.
        /// </summary>
        /// <param name="reader">The <see cref="ITextBufferReader"/> from which to read characters.</param>
        /// <param name="ch">The current character.</param>
        /// <returns>The token id that was parsed.</returns>
        private int ParseIdentifierOrKeyword(ITextBufferReader reader, char ch)
        {
            // The first letter has already been read, so the token starts one character back.
            int start = reader.Offset - 1;

            while (!reader.IsAtEnd)
            {
                char c = reader.Read();
                if (!IsRapidIdentifierChar(c))
                {
                    reader.ReadReverse();
                    break;
                }
            }

            // See if it's a keyword
            if (char.IsLetter(ch))
            {
                int id;
                string key = reader.GetSubstring(start, reader.Offset - start);
                // Keywords match in any case: "and", "And" and "AND" all give AndOperator.
                key = key.ToUpperInvariant();

                // Check keywords
                if (_keywords.TryGetValue(key, out id))
                    return id;

                // Check variables
                if (_variables.TryGetValue(key, out id))
                    return id;
            }

            return (int)TokenType.Identifier;
        }

        /// <summary>
        /// Determines whether the specified char is a RAPID identifier char.
        /// </summary>
        /// <param name="ch2">The character to check.</param>
        /// <returns>true if the char is a rapid identifier char; otherwise, false.</returns>
        private bool IsRapidIdentifierChar(char ch2)
        {
            return (char.IsLetterOrDigit(ch2) || (ch2 == '_'));
        }
    }
}
