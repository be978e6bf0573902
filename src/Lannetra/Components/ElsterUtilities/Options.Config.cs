namespace Lannetra.Components.ElsterUtilities
{
  public static partial class Options
  {
    /// <summary>Shows the test options page of the ELSTER configuration (value "1" under <see cref="OptionsKey"/>).</summary>
    public static bool ActivateTestOptionPage => IsSet("ActivateTestOptionPage");

    /// <summary>Shows the support options page of the ELSTER configuration; the page's "Entfernen" deletes the value.</summary>
    public static bool ActivateSupportOptionPage => IsSet("ActivateSupportOptionPage");

    public static bool ActivateNewElsterTransmission => IsSet("ActivateNewElsterTransmission");

    /// <summary>The folder of ELSTER's data files, e.g. EricDataProtectionNote.pdf.</summary>
    public static string ElsterDataDir => Helper.GetElsterDatenPath();

    private static bool IsSet(string name)
    {
      return RegUtil.GetRegString(OptionsKey + "\\" + name) == "1";
    }
  }
}
