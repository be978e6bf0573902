namespace Lannetra.Components.ElsterUtilities
{
  public static partial class ElsterVersion
  {
    /// <summary>The version of this ELSTER release, "major.minor.build".</summary>
    public const string LongVersion = "31.7.0";

    public static string GetElsterLongVersion()
    {
      return LongVersion;
    }
  }
}
