// Stand-in for the maker's update service behind ElsterActualityCheckWrapper (an online check that
// tells whether a newer ELSTER program is published and, if so, offers the update and closes the
// given program). There is no update service here, so no newer version is ever published: the
// check answers "up to date" when the program folder exists and "not up to date" when it does not,
// and remembers when it last ran for each program (HKCU\SOFTWARE\Tallatix\ElsterActualityCheck);
// within DaysToCheck days of a successful check it does not look again.
using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace Lannetra.Components.ElsterUtilities
{
  public class ElsterActualityCheckWrapper
  {
    private const string CheckKey = @"SOFTWARE\Tallatix\ElsterActualityCheck";

    public enum ElsterProgramId
    {
      LogeStd = 0,
      BuhaStd = 2,
      Bueroeasy = 4,
      Finanzmanager = 6
    }

    private readonly string _progPath;

    public ElsterActualityCheckWrapper(string progPath)
    {
      _progPath = progPath;
      DaysToCheck = 1;
    }

    public int DaysToCheck { get; set; }

    public bool IsUpToDate(IntPtr parent, string exeToShutdown, ElsterProgramId programId)
    {
      using (var key = Registry.CurrentUser.CreateSubKey(CheckKey))
      {
        var name = programId.ToString();
        DateTime lastCheck;
        var last = key.GetValue(name + "_LastCheck") as string;
        if (last != null && DateTime.TryParse(last, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out lastCheck)
            && (DateTime.Now - lastCheck).TotalDays < DaysToCheck)
        {
          return true;
        }

        if (string.IsNullOrEmpty(_progPath) || !Directory.Exists(_progPath))
        {
          return false;
        }

        key.SetValue(name + "_LastCheck", DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
        return true;
      }
    }
  }
}
