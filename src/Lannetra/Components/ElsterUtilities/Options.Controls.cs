namespace Lannetra.Components.ElsterUtilities
{
  public static partial class Options
  {
    /// <summary>
    /// Makes the ELSTER-Zentrale take the known companies from the ElsterInfo files even when the
    /// host names its active companies (registry value ForceElsterInfoFallbackFunctionality, not 0).
    /// </summary>
    public static bool ForceElsterInfoFallbackFunctionality
    {
      get { return RegUtil.GetRegLong(OptionsKey + @"\ForceElsterInfoFallbackFunctionality") != 0; }
    }
  }
}
