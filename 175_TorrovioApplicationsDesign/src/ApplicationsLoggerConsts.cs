namespace Torrovio.Applications.Design
{
  /// <summary>
  /// Logging categories used by the applications designers.
  /// </summary>
  public static class ApplicationsLoggerConsts
  {
    public static readonly string MATCHING = "Matching";
    /// <summary>
    /// Category for template wizard messages, used when Windows path resolution fails.
    /// </summary>
    public static readonly string TEMPLATE = "Template";
  }
}
