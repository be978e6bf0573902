using System.Text;

namespace Lannetra.Components.ElsterUtilities
{
  public static class StringExtensions
  {
    /// <summary>
    /// The text without the characters ERiC rejects: tab and line breaks become a space, other
    /// control characters (0x01-0x1F, 0x7F-0x9F) are dropped and the acute accent (0xB4) becomes
    /// an apostrophe.
    /// </summary>
    public static string GetValidEricString(this string text)
    {
      if (string.IsNullOrEmpty(text))
      {
        return text;
      }

      var result = new StringBuilder(text.Length);
      foreach (var c in text)
      {
        if (c == '\t' || c == '\r' || c == '\n')
        {
          result.Append(' ');
        }
        else if (c == '\u00B4')
        {
          result.Append('\'');
        }
        else if (!(c >= '\u0001' && c <= '\u001F') && !(c >= '\u007F' && c <= '\u009F'))
        {
          result.Append(c);
        }
      }

      return result.ToString();
    }
  }
}
