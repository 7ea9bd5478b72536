/*
 * Lists the keyword token kinds the parser knows. Every member except None carries a
 * KeywordAttribute whose Name is its spelling in source text, and GetKeywordName reads that
 * spelling back by reflection.
 */
namespace Torrovio.RASL.Parser;

/// <summary>
/// This enumeration holds all possible keyword token types.
/// </summary>
public enum Keyword
{
    /// <summary>
    /// None has no attribute, so GetKeywordName returns null for it. As value 0 it is also what a
    /// Keyword field holds when never set, such as Token.Keyword on a token that is not a keyword.
    /// </summary>
    None,

    [Keyword("include")]
    Include,

    [Keyword("entryPoint")]
    EntryPoint,

    [Keyword("exitPoint")]
    ExitPoint,

    [Keyword("out")]
    Out,

    [Keyword("default")]
    Default,

    [Keyword("decision")]
    Decision,

    [Keyword("stringSwitch")]
    StringSwitch,

    [Keyword("switch")]
    Switch,

    [Keyword("case")]
    Case,

    [Keyword("label")]
    Label,

    [Keyword("on")]
    On,

    [Keyword("listLoop")]
    ListLoop,

    [Keyword("forLoop")]
    ForLoop,

    [Keyword("whileLoop")]
    WhileLoop,

    [Keyword("doWhileLoop")]
    DoWhileLoop,

    [Keyword("async")]
    Async,

    [Keyword("parallel")]
    Parallel,

    [Keyword("waitOn")]
    WaitOn,

    [Keyword("waitForDownloads")]
    WaitForDownloads,

    [Keyword("waitAll")]
    WaitAll,

    [Keyword("waitAny")]
    WaitAny,

    [Keyword("if")]
    If,

    [Keyword("else")]
    Else,

    [Keyword("new")]
    New,

    [Keyword("locals")]
    Locals,

    [Keyword("globals")]
    Globals,

    [Keyword("typeProxy")]
    TypeProxy,

    [Keyword("try")]
    Try,

    [Keyword("catch")]
    Catch,

    [Keyword("ifException")]
    IfException,

    [Keyword("goto")]
    Goto,

    [Keyword("todo")]
    Todo,

    [Keyword("useKey")]
    UseKey,
}
