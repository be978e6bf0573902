using System.Text.RegularExpressions;

namespace Lannetra.Components.ElsterUtilities
{
  public partial class PlausibilityRepairer
  {
    // local-part@domain with at least one dot in the domain; no spaces, one '@'.
    private static readonly Regex EmailPattern = new Regex(
      @"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*@([A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?\.)+[A-Za-z]{2,}$",
      RegexOptions.CultureInvariant);

    /// <summary>Whether the text is an e-mail address ELSTER accepts for the data transmitter.</summary>
    public static bool IsEmailValid(string email)
    {
      return !string.IsNullOrEmpty(email) && EmailPattern.IsMatch(email);
    }
  }
}
