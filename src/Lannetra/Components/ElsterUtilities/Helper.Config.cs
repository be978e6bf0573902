using System;
using System.IO;

namespace Lannetra.Components.ElsterUtilities
{
  public static partial class Helper
  {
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
  }
}
