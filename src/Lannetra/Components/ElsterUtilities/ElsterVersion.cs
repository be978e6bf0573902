namespace Lannetra.Components.ElsterUtilities
{
  public static class ElsterVersion
  {
    /// <summary>The version of this ELSTER release, "major.minor.build".</summary>
    public const string LongVersion = "31.7.0";

    public static string GetElsterLongVersion()
    {
      return LongVersion;
    }

    /// <summary>The version of this ELSTER release, "major.minor".</summary>
    public static string GetElsterVersion()
    {
      return LongVersion.Substring(0, LongVersion.LastIndexOf('.'));
    }
  }
}
