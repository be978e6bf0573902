namespace Lannetra.Components.ElsterUtilities
{
  public static partial class ElsterVersion
  {
    /// <summary>The version of this ELSTER release, "major.minor".</summary>
    public static string GetElsterVersion()
    {
      return LongVersion.Substring(0, LongVersion.LastIndexOf('.'));
    }
  }
}
