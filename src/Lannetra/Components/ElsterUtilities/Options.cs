namespace Lannetra.Components.ElsterUtilities
{
  /// <summary>The program's options; persistent ones live in the registry under <see cref="OptionsKey"/>.</summary>
  public static partial class Options
  {
    public const string OptionsKey = @"HKEY_CURRENT_USER\SOFTWARE\Tallatix\Elektronische Steueranmeldung\Optionen";

    /// <summary>A short marker of the last place that ran out of memory.</summary>
    public static string EchoPosition { get; set; }
  }
}
