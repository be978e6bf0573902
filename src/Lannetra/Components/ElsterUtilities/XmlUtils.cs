using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Lannetra.Components.ElsterUtilities
{
  public static class XmlUtils
  {
    private const string Utf8Declaration = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
    private static readonly Regex Declaration = new Regex(@"^\s*<\?xml\b[^?]*\?>", RegexOptions.Compiled);
    private static readonly Regex EncodingAttribute = new Regex(@"(<\?xml[^>]*?)\s+encoding\s*=\s*(""[^""]*""|'[^']*')", RegexOptions.CultureInvariant);
    private static readonly string[] DateFormats = { "yyyyMMddHHmmssfff", "yyyyMMddHHmmss", "yyyyMMdd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd", "dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy" };

    /// <summary>A date from its ELSTER text forms; DateTime.MinValue when the text holds none.</summary>
    public static DateTime GetDateFromString(string text)
    {
      DateTime result;
      return DateTime.TryParseExact((text ?? string.Empty).Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : DateTime.MinValue;
    }

    /// <summary>The XML text with the encoding attribute removed from its declaration.</summary>
    public static string RemoveEncoding(string xml)
    {
      return xml == null ? null : EncodingAttribute.Replace(xml, "$1", 1);
    }

    /// <summary>The XML text with its declaration replaced by (or, lacking one, preceded by) the UTF-8 declaration.</summary>
    public static string SetUtf8Declaration(string xml)
    {
      if (xml == null) return null;
      return Declaration.IsMatch(xml) ? Declaration.Replace(xml, Utf8Declaration, 1) : Utf8Declaration + xml;
    }
  }
}
