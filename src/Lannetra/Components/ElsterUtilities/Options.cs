namespace Lannetra.Components.ElsterUtilities
{
  /// <summary>The program's options; persistent ones live in the registry under <see cref="OptionsKey"/>.</summary>
  public static class Options
  {
    public const string OptionsKey = @"HKEY_CURRENT_USER\SOFTWARE\Tallatix\Elektronische Steueranmeldung\Optionen";

    // Consents the ELSTER task dialogs ask for, stored as "1"/"0" under OptionsKey.
    private const string UserDidReadEricDataProtectionValue = OptionsKey + @"\UserDidReadEricDataProtection";

    // ElsterConfig shows and changes the same value (its page "Zertifikat").
    private const string TemporaryCertificateStoringValue = OptionsKey + @"\UserDidReadTemporaryCertificateStoringNote";

    /// <summary>A short marker of the last place that ran out of memory.</summary>
    public static string EchoPosition { get; set; }

    /// <summary>Shows the test options page of the ELSTER configuration (value "1" under <see cref="OptionsKey"/>).</summary>
    public static bool ActivateTestOptionPage => IsSet("ActivateTestOptionPage");

    /// <summary>Shows the support options page of the ELSTER configuration; the page's "Entfernen" deletes the value.</summary>
    public static bool ActivateSupportOptionPage => IsSet("ActivateSupportOptionPage");

    public static bool ActivateNewElsterTransmission => IsSet("ActivateNewElsterTransmission");

    /// <summary>The folder of ELSTER's data files, e.g. EricDataProtectionNote.pdf.</summary>
    public static string ElsterDataDir => Helper.GetElsterDatenPath();

    /// <summary>
    /// Makes the ELSTER-Zentrale take the known companies from the ElsterInfo files even when the
    /// host names its active companies (registry value ForceElsterInfoFallbackFunctionality, not 0).
    /// </summary>
    public static bool ForceElsterInfoFallbackFunctionality
    {
      get { return RegUtil.GetRegLong(OptionsKey + @"\ForceElsterInfoFallbackFunctionality") != 0; }
    }

    /// <summary>The silent database update: below 0 pending, 0 none, 1 done.</summary>
    public static int SilentDbUpdate
    {
      get => (int)RegUtil.GetRegLong(OptionsKey + @"\SilentDbUpdate");
      set => RegUtil.SetRegLong(OptionsKey + @"\SilentDbUpdate", value);
    }

    /// <summary>The user confirmed the data-protection note of the tax authority.</summary>
    public static bool UserDidReadEricDataProtection
    {
      get => RegUtil.GetRegString(UserDidReadEricDataProtectionValue) == "1";
      set => RegUtil.SetRegString(UserDidReadEricDataProtectionValue, value ? "1" : "0");
    }

    /// <summary>The user agreed that a software certificate is stored while LStB protocols are pending.</summary>
    public static bool UserDidAcceptTemporaryCertificateStoringNote
    {
      get => RegUtil.GetRegString(TemporaryCertificateStoringValue) == "1";
      set => RegUtil.SetRegString(TemporaryCertificateStoringValue, value ? "1" : "0");
    }

    /// <summary>The user has answered the temporary certificate storing question (either way).</summary>
    public static bool TemporaryCertificateStoringNoteRegKeyExists =>
      RegUtil.GetRegString(TemporaryCertificateStoringValue).Length > 0;

    private static bool IsSet(string name)
    {
      return RegUtil.GetRegString(OptionsKey + "\\" + name) == "1";
    }
  }
}
