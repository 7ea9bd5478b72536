/*
 * Lists the kinds a Token carries in TokenType; SyntaxFactory retypes tokens by reassigning this
 * value.
 */
namespace Torrovio.RASL.Parser;

/// <summary>
/// This enumeration holds all of the possible token types.
/// </summary>
public enum TokenType
{
    #region Base tokens

    Unknown,

    None,

    // Equals
    Equals,

    // Not equals
    NotEquals,

    // Greater than
    GreaterThan,

    // Greater than or equals
    GreaterThanOrEquals,

    // Less than
    LessThan,

    // Less than or equals
    LessThanOrEquals,

    // {
    OpenBrace,

    // }
    CloseBrace,

    // (
    OpenParenthesis,

    // )
    CloseParenthesis,

    // [
    OpenBracket,

    // ]
    CloseBracket,

    // ,
    Comma,

    // :
    Colon,

    // ;
    Semicolon,

    // _
    Underscore,

    // @
    At,

    // =
    Assign,

    // " " or ' '
    StringLiteral,

    // true or false
    BooleanLiteral,

    // -12.34 or 123 etc..
    NumericLiteral,

    // null
    NullLiteral,

    // " "
    Whitespace,

    // "\r\n"
    NewLine,

    // abc etc
    Identifier,

    Include,

    EntryPoint,

    ExitPoint,

    OutParam,

    Default,

    Decision,

    StringSwitch,

    Switch,

    Case,

    Label,

    On,

    ListLoop,

    ForLoop,

    WhileLoop,

    DoWhileLoop,

    Async,

    Parallel,

    Comment,

    /// <summary>
    /// GetNextTokenBlock collects everything up to EndCommentBlock without tracking nesting.
    /// </summary>
    BeginCommentBlock,

    /// <summary>
    /// Without an open comment block, GetNextTokenBlock throws a SyntaxException.
    /// </summary>
    EndCommentBlock,

    FreeFloatingComment,

    WaitOn,

    WaitForDownloads,

    WaitAll,

    WaitAny,

    /// <summary>
    /// CreateSyntaxList merges a block starting with If with the Else blocks that follow it.
    /// </summary>
    If,

    /// <summary>
    /// Looked for as the next non-trivia token after an if block.
    /// </summary>
    Else,

    New,

    Locals,

    Globals,

    TypeProxy,

    Try,

    Catch,

    IfException,

    Goto,

    Todo,

    UseKey,

    Arrow,
    #endregion
}
