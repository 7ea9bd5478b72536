using System;

namespace Torrovio.RASL.Syntax;

/// <summary>
/// Provides support for all '.on' method calls.
/// </summary>
/// <example>
/// <code>
/// .on(app.exceptions.elementnotfoundexception){
///   app.updatemessage("Control element not found");
/// }
/// </code>
/// </example>
public class OnSyntax : SyntaxNode, IBodyContainer
{
  #region Constructor

  /// <summary>
  /// Creates a new OnSyntax object with an empty body
  /// </summary>
  /// <param name="exceptionType">An exception type identifier used in the onSyntax construction</param>
  public OnSyntax(Syntax exceptionType) : this(exceptionType, new BodySyntax())
  {
  }

  /// <summary>
  /// Creates a new OnSyntax object with the specified body
  /// </summary>
  /// <param name="exceptionType">An exception type identifier used in the onSyntax construction</param>
  /// <param name="body">The body syntax</param>
  public OnSyntax(Syntax exceptionType, BodySyntax body)
  {
    OnKeyword = new OnKeywordSyntax();
    // Both arguments are checked before any part is added, so a null argument throws without
    // adding anything to SyntaxParts.
    ExceptionType = exceptionType ?? throw new ArgumentNullException(nameof(exceptionType));
    Body = body ?? throw new ArgumentNullException(nameof(body));

    // Parts are written in the order added: keyword, space, parenthesized exception type, newline,
    // body. The same ExceptionType and Body instances are added, so the properties match the
    // output.
    SyntaxParts.Add(OnKeyword);
    SyntaxParts.AddSpace();
    SyntaxParts.Add(new OpenParenthesesToken());
    SyntaxParts.Add(ExceptionType);
    SyntaxParts.Add(new CloseParenthesesToken());
    SyntaxParts.AddNewLine();
    SyntaxParts.Add(Body);
  }
  #endregion


  /// <summary>
  /// Returns the On Keyword syntax object
  /// </summary>
  public OnKeywordSyntax OnKeyword { get; }

  /// <summary>
  /// Returns the body of this syntax token
  /// </summary>
  public BodySyntax Body { get; }

  /// <summary>
  /// Returns the ExceptionType as a Syntax object, which generally will be an Identifier
  /// </summary>
  public Syntax ExceptionType { get; }
}
