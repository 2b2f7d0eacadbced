namespace SafeIOConfigurator.GUI.Controls.LogicExpressionEditor
{
    /// <summary>Identifies the token types for the Control Logic Language.</summary>
    public class CLTokenId
    {
        /// <summary>Invalid token.</summary>
        public const int Invalid = 0;
        /// <summary>Number literal.</summary>
        public const int NumLiteral = 1;
        /// <summary>Whitespace.</summary>
        public const int Whitespace = 2;
        /// <summary>Line terminator.</summary>
        public const int LineTerminator = 3;

        /// <summary>Structure ':='</summary>
        public const int Assignment = 4;
        /// <summary>Structure ':'.</summary>
        public const int Colon = 6;
        /// <summary>Structure ','.</summary>
        public const int Comma = 9;
        /// <summary>Structure '('.</summary>
        public const int OpenParenthesis = 13;
        /// <summary>Structure ')'.</summary>
        public const int CloseParenthesis = 14;
        /// <summary>Structure '{'.</summary>
        public const int OpenCurlyBrace = 17;
        /// <summary>Structure '}'.</summary>
        public const int CloseCurlyBrace = 18;


        /// <summary>
        /// Inclusive lower bound for the keyword range. A new keyword ID must fall within 20..24,
        /// or the bounds must be moved with it.
        /// </summary>
        private const int _firstKeyword = 20;
        /// <summary>Keyword 'AND'.</summary>
        public const int OperatorAnd = 20;
        /// <summary>Keyword 'XOR'.</summary>
        public const int OperatorXor = 21;
        /// <summary>Keyword 'OR'.</summary>
        public const int OperatorOr = 22;
        /// <summary>Keyword 'NOT'.</summary>
        public const int OperatorNot = 23;
        /// <summary>Keyword ':='.</summary>
        public const int OperatorAssign = 24;
        private const int _lastKeyword = 24;

        /// <summary>
        /// The bounds are inclusive, and the range starts after the keyword range.
        /// </summary>
        private const int _firstVariable = 25;
        /// <summary>Reserved variable 'EDGE'.</summary>
        public const int VariableEdge = 25;
        /// <summary>Reserved variable 'COPY'.</summary>
        public const int VariableCopy = 26;
        /// <summary>
        /// Inclusive upper bound. IDs 27 and 28 have no constant yet but would still be classified
        /// as variables.
        /// </summary>
        private const int _lastVariable = 28;

        /// <summary>Identifier.</summary>
        public const int Identifier = 130;

        /// <summary>Determines whether the specified ID is a number classification type.</summary>
        /// <param name="id">The ID of the token.</param>
        /// <returns>
        /// 	<c>true</c> if the specified ID is a number classification type; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNumberClassificationType(int id)
        {
            return(id == NumLiteral); // NumLiteral classification
        }

        /// <summary>Determines whether the specified ID is a reserved word classification type.</summary>
        /// <param name="id">The ID of the token.</param>
        /// <returns>
        /// 	<c>true</c> if the specified ID is a reserved word classification type; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsReservedWordClassificationType(int id)
        {
            // Both ends are inclusive, so 20 and 24 count as keywords.
            return((id >= _firstKeyword) && (id <= _lastKeyword)); // Keyword classification
        }

        /// <summary>Determines whether the specified ID is a variable classification type.</summary>
        /// <param name="id">The ID of the token.</param>
        /// <returns>
        /// 	<c>true</c> if the specified ID is a variable classification type; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsVariableClassificationType(int id)
        {
            return((id >= _firstVariable) && (id <= _lastVariable)); // Variables classification
        }

        /// <summary>
        /// NOT is unary and is therefore excluded. The assignment token is not a logic operator.
        /// </summary>
        public static bool IsBinaryLogicOperator(int id)
        {
            switch (id)
            {
                case OperatorAnd:
                case OperatorOr:
                case OperatorXor:
                    return true;
                default:
                    return false;
            }
        }
    }
}
