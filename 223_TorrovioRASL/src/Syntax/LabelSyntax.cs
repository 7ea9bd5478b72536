namespace Torrovio.RASL.Syntax;

/// <summary>
/// A method label
/// </summary>
public class LabelSyntax : ParameterizedFunctionSyntax
{
  #region Constructors

  /// <summary>
  /// Creates a new LabelSyntax object with no parameters
  /// </summary>
  /// <param name="functionName">The name of this LabelSyntax</param>
  public LabelSyntax(string functionName) : this(new IdentifierSyntax(functionName), new ParameterListDeclarationSyntax(), new BodySyntax(true))
  {
  }

  /// <summary>
  /// Creates a new LabelSyntax object 
  /// </summary>
  /// <param name="identifier">The <see cref="IdentifierSyntax"/> used to create this label</param>
  /// <param name="parameterList">A list of parameters for this label</param>
  /// <param name="body">A <see cref="BodySyntax"/> object</param>
  public LabelSyntax(IdentifierSyntax identifier, ParameterListDeclarationSyntax parameterList, BodySyntax body) : base(identifier, parameterList, body)
  {
  }

  #endregion

  /// <summary>
  /// Only the keyword distinguishes a label; the name, parameter list and body all go through the
  /// base constructor.
  /// </summary>
  protected override KeywordSyntax CreateKeywordSyntax()
  {
    return new LabelKeywordSyntax();
  }
}
