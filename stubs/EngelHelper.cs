// Stand-in for the maker's "Engel" service (an online service that blocks a function or shows a
// message for given tax types, years or certificates, e.g. while a form is known to be wrong).
// There is no such service here; its answers are read from the registry instead: under
// HKCU\SOFTWARE\Tallatix\Engel\<area> each value named "<kind>=<value>" (kinds TaxType, Year,
// Certificate) blocks what matches it, and its data is the message shown. No key, no block.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Lannetra.Components.ElsterUtilities
{
  public static class EngelHelper
  {
    private const string EngelKey = @"SOFTWARE\Tallatix\Engel";

    public class ComparisonValue
    {
      public ComparisonValue(string kind, string value)
      {
        Kind = kind;
        Value = value;
      }

      public string Kind { get; }

      public string Value { get; }

      public override string ToString()
      {
        return Kind + "=" + Value;
      }
    }

    public static ComparisonValue CreateForTaxType(Enum elsterTaxType)
    {
      return new ComparisonValue("TaxType", elsterTaxType.ToString());
    }

    public static ComparisonValue CreateForYear(int year)
    {
      return new ComparisonValue("Year", year.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// True when one of the values is blocked for the area; the block's message is shown first
    /// (owned by parent when given).
    /// </summary>
    public static bool IsBlockedByEngel(IntPtr? parent, string area, List<ComparisonValue> comparisonValues)
    {
      using (var key = Registry.CurrentUser.OpenSubKey(EngelKey + "\\" + area))
      {
        if (key == null || comparisonValues == null) return false;
        foreach (var value in comparisonValues)
        {
          var message = key.GetValue(value.ToString()) as string;
          if (message == null) continue;
          var owner = parent.HasValue && parent.Value != IntPtr.Zero ? Control.FromHandle(parent.Value) : null;
          MessageBox.Show(owner, message, "Hinweis", MessageBoxButtons.OK, MessageBoxIcon.Information);
          return true;
        }
        return false;
      }
    }
  }
}
