using System.Diagnostics;
using System.IO;

namespace Lannetra.Components.ElsterUtilities
{
  public static partial class Helper
  {
    private const string ElsterConfigExe = "ElsterConfig.exe";

    /// <summary>
    /// Runs the ELSTER configuration for the given application and database folder and waits until
    /// it is closed; htmlPath (the help folder) is passed on when given.
    /// </summary>
    public static void RunElsterConfig(string appId, string dataPath, string htmlPath)
    {
      var arguments = $"/appid:\"{appId}\" /datapath:\"{dataPath}\"";
      if (!string.IsNullOrEmpty(htmlPath))
      {
        arguments += $" /helppath:\"{htmlPath}\"";
      }

      using (var process = Process.Start(new ProcessStartInfo(Path.Combine(GetElsterProgPath(), ElsterConfigExe), arguments)
             {
               UseShellExecute = false
             }))
      {
        process.WaitForExit();
      }
    }
  }
}
