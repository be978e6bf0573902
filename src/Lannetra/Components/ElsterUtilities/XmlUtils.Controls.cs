using System.Text.RegularExpressions;

namespace Lannetra.Components.ElsterUtilities
{
  public static partial class XmlUtils
  {
    private const string Utf8Declaration = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
    private static readonly Regex Declaration = new Regex(@"^\s*<\?xml\b[^?]*\?>", RegexOptions.Compiled);

    /// <summary>The XML text with its declaration replaced by (or, lacking one, preceded by) the UTF-8 declaration.</summary>
    public static string SetUtf8Declaration(string xml)
    {
      if (xml == null) return null;
      return Declaration.IsMatch(xml) ? Declaration.Replace(xml, Utf8Declaration, 1) : Utf8Declaration + xml;
    }
  }
}
