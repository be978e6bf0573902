namespace Lannetra.Components.ElsterUtilities
{
  /// <summary>Consents the ELSTER task dialogs ask for, stored as "1"/"0" under <see cref="OptionsKey"/>.</summary>
  public static partial class Options
  {
    private const string UserDidReadEricDataProtectionValue = OptionsKey + @"\UserDidReadEricDataProtection";

    // ElsterConfig shows and changes the same value (its page "Zertifikat").
    private const string TemporaryCertificateStoringValue = OptionsKey + @"\UserDidReadTemporaryCertificateStoringNote";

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
  }
}
