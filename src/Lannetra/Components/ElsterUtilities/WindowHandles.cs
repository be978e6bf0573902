using System;
using System.Diagnostics;

namespace Lannetra.Components.ElsterUtilities
{
  public class WindowHandles
  {
    /// <summary>The main window of this process, to own dialogs shown before the program's own window; zero if there is none yet.</summary>
    public IntPtr GetMainProcessWindowHandle()
    {
      using (var process = Process.GetCurrentProcess())
      {
        return process.MainWindowHandle;
      }
    }
  }
}
