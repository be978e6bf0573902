using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Lannetra.Components.ElsterInternals
{
  public static class Casts
  {
    private static readonly Regex GuidPattern = new Regex(
      @"[0-9A-Fa-f]{8}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{12}", RegexOptions.CultureInvariant);

    /// <summary>
    /// The GUIDs of a GUID list as the data servers give it: elements holding GUIDs
    /// ("&lt;GuidList&gt;&lt;GUID&gt;…&lt;/GUID&gt;&lt;/GuidList&gt;") or GUIDs separated by ',' or '|'.
    /// </summary>
    public static IEnumerable<Guid> GetGuidCollectionFromXml(string guidList)
    {
      return GuidPattern.Matches(guidList ?? string.Empty).Cast<Match>().Select(m => Guid.Parse(m.Value)).ToList();
    }
  }
}
