using Torrovio.Core.Shared;
using Torrovio.Studio.Shared;
using System.Globalization;
using System.Linq;

namespace Torrovio.Studio.Services
{
  /// <summary>
  /// Implemntation of <see cref="IFileNamingRulesService"/>
  /// </summary>
  [Registration(RegistrationType.Transient)]
  public class FileNamingRulesService : IFileNamingRulesService
  {
    #region Methods

    /// <summary>
    /// Check if the whole a name contains by any character expect whitespace and control category.
    /// And the name is valid if the name doesn't contain the non alphabetic charactr and control Unicode characters.
    /// </summary>
    public bool IsValidName(string name)
    {
      // Null, empty and all-whitespace names are always invalid, though single spaces inside a
      // name are allowed.
      if (string.IsNullOrWhiteSpace(name))
        return false;

      int length = name.Length;

      for (int index = 0; index < length; index++)	  
      { 
        char ch = name[index];
        if (!IsValidChar(ch))
          return false;
      }
      
      return true;
    }


    /// <summary>
    /// Check if the whole name is valid.
    /// Characters listed in the valid characters are always allowed, all others must pass the character rule.
    /// </summary>
    /// <param name="name">File Name string</param>
    /// <param name="validCharacters">Characters that are always allowed</param>
    /// <returns>File Name having valid or invalid Name</returns>
    public bool IsValidName(string name, params char[] validCharacters)
    {
      if (string.IsNullOrWhiteSpace(name))
        return false;
      if (validCharacters == null || !validCharacters.Any())
      {
        return IsValidName(name);
      }

      // Listed characters are skipped, every remaining character must pass IsValidChar; an empty
      // or null list falls back to the plain rule.
      return name.Where(ch => !validCharacters.Contains(ch)).All(IsValidChar);
    }

    protected internal static bool IsValidChar(char ch)
    {
      // Underscore and hyphen are the only punctuation allowed; otherwise letters, digits, letter
      // numbers and space separators pass, and tabs, dots and slashes fail.
      if (ch == '_' || ch == '-') return true;
      UnicodeCategory category = char.GetUnicodeCategory(ch);
      if (category == UnicodeCategory.UppercaseLetter ||
          category == UnicodeCategory.LowercaseLetter ||
          category == UnicodeCategory.LetterNumber ||
          category == UnicodeCategory.TitlecaseLetter ||
          category == UnicodeCategory.DecimalDigitNumber ||
          category == UnicodeCategory.SpaceSeparator)
      {
        return true;
      }

      return false;
    }

    #endregion
  }
}
