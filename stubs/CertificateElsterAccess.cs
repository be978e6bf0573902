// Stands in for ERiC's version queries (Lannetra.Components.ElsterAccess over the native ERiC
// library): this stand-in answers for the ERiC release whose interface it imitates.
using System;
using System.Globalization;

namespace Lannetra.Components.ElsterAccess
{
  /// <summary>Creates the objects that talk to ERiC.</summary>
  public sealed class ElsterAccessCreator : IDisposable
  {
    public EricUtilities CreateEricUtilities()
    {
      return new EricUtilities();
    }

    public void Dispose()
    {
    }
  }

  public sealed class EricUtilities
  {
    /// <summary>ERiC's own version, "major.minor.build".</summary>
    public string GetEricVersion()
    {
      return EricVersion.Release.ToString(3);
    }
  }

  public static class EricVersion
  {
    /// <summary>The ERiC release this stand-in imitates.</summary>
    internal static readonly Version Release = new Version(41, 6, 4);

    /// <summary>The file version of the ERiC library as "major.minor".</summary>
    public static string GetEricFileVersionInMajorMinorFormat()
    {
      return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", Release.Major, Release.Minor);
    }
  }
}
