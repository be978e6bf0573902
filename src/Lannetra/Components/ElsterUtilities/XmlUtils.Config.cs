using System.Text.RegularExpressions;

namespace Lannetra.Components.ElsterUtilities
{
  public static partial class XmlUtils
  {
    private static readonly Regex EncodingAttribute = new Regex(@"(<\?xml[^>]*?)\s+encoding\s*=\s*(""[^""]*""|'[^']*')", RegexOptions.CultureInvariant);

    /// <summary>The XML text with the encoding attribute removed from its declaration.</summary>
    public static string RemoveEncoding(string xml)
    {
      return xml == null ? null : EncodingAttribute.Replace(xml, "$1", 1);
    }
  }
}
