namespace SafeIOConfigurator.GUI.Controls.LogicExpressionEditor
{
    /// <summary>
    /// The token types of the CL lexer and grammar; each is the id of its <see cref="CLTokenId"/>.
    /// </summary>
    public enum TokenType
    {
        /// <summary>The end of the document; no character lexes to it.</summary>
        DocumentEnd = -1,
        NumberLiteral = CLTokenId.NumLiteral,
        WhiteSpace = CLTokenId.Whitespace,
        LineEnd = CLTokenId.LineTerminator,
        AssignOperator = CLTokenId.Assignment,
        Colon = CLTokenId.Colon,
        Comma = CLTokenId.Comma,
        OpenParenthesis = CLTokenId.OpenParenthesis,
        CloseParenthesis = CLTokenId.CloseParenthesis,
        OpenBracket = CLTokenId.OpenCurlyBrace,
        CloseBracket = CLTokenId.CloseCurlyBrace,
        AndOperator = CLTokenId.OperatorAnd,
        XorOperator = CLTokenId.OperatorXor,
        OrOperator = CLTokenId.OperatorOr,
        NotOperator = CLTokenId.OperatorNot,
        Variable = CLTokenId.VariableEdge,
        Copy = CLTokenId.VariableCopy,
        Identifier = CLTokenId.Identifier,
    }
}
