namespace Torrovio.RASL.Syntax
{
  /// <summary>
  /// A local variable identifier
  /// </summary>
  public class IdentifierSyntax : TokenSyntax, ICastTypeNameSyntax
  {
    #region Constructors

    /// <summary>
    /// Omits the cast, so the identifier is written out as its bare name.
    /// </summary>
    public IdentifierSyntax(string identifierName) : this(identifierName, null)
    {
    }

    public IdentifierSyntax(string identifierName, string castTypeName)
    {
      Value = identifierName;
      CastTypeName = castTypeName;
    }

    #endregion

    #region Properties

    /// <summary>
    /// The value of this identifier
    /// </summary>
    public override string Value { get; }

    /// <summary>
    /// A string of the cast type name
    /// </summary>
    public string CastTypeName { get; }

    /// <summary>
    /// Returns true since identifier tokens require a space
    /// </summary>
    public override bool RequiresSpace => true;

    #endregion

    #region Methods

    /// <summary>
    /// Represents this instance as a string
    /// </summary>
    public override string ToString()
    {
      // A null, empty or whitespace-only cast is ignored. Otherwise the cast is prefixed in
      // parentheses, e.g. cast "int" and value "x" give "(int)x".
      if (string.IsNullOrWhiteSpace(CastTypeName))
        return this.Value;
      else
        return $"({this.CastTypeName}){this.Value}";
    }

    #endregion
  }
}
