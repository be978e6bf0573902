using System;
using System.Globalization;

namespace Lannetra.Components.ElsterUtilities
{
  public static partial class XmlUtils
  {
    private static readonly string[] DateFormats = { "yyyyMMddHHmmssfff", "yyyyMMddHHmmss", "yyyyMMdd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd", "dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy" };

    /// <summary>A date from its ELSTER text forms; DateTime.MinValue when the text holds none.</summary>
    public static DateTime GetDateFromString(string text)
    {
      DateTime result;
      return DateTime.TryParseExact((text ?? string.Empty).Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : DateTime.MinValue;
    }
  }
}
