using System;
using System.Diagnostics;
using System.IO;

namespace Lannetra.Components.ElsterUtilities
{
  public static class Helper
  {
    private const string TallatixProProgPathKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Tallatix\Tallatix professional\Verzeichnisse\Programm";

    private const string ElsterConfigExe = "ElsterConfig.exe";

    /// <summary>The ELSTER program folder: where the ELSTER components are installed (and logging.config is read).</summary>
    public static string GetElsterProgPath()
    {
      return Path.GetDirectoryName(typeof(Helper).Assembly.Location);
    }

    /// <summary>The folder of ELSTER's data files (PKCS_11DLL.xml, EricDataProtectionNote.pdf); they ship with the program.</summary>
    public static string GetElsterDatenPath()
    {
      return GetElsterProgPath();
    }

    /// <summary>The program folder of Tallatix professional; empty when it is not installed.</summary>
    public static string GetTallatixProProgPath()
    {
      return RegUtil.GetRegString(TallatixProProgPathKey);
    }

    /// <summary>The folder of the program's log files, created when missing.</summary>
    public static string GetElsterLogPath()
    {
      var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tallatix", "Elster", "Log");
      Directory.CreateDirectory(path);
      return path;
    }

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
