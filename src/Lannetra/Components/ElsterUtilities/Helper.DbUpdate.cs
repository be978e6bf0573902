using System;
using System.IO;

namespace Lannetra.Components.ElsterUtilities
{
  public static partial class Helper
  {
    /// <summary>The folder of the program's log files, created when missing.</summary>
    public static string GetElsterLogPath()
    {
      var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tallatix", "Elster", "Log");
      Directory.CreateDirectory(path);
      return path;
    }
  }
}
