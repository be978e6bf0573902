using System;
using System.Windows.Forms;
using Valvavel.Components.ElsterConfig.View;
using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Valvavel.Components.ElsterConfig
{
  /// <summary>
  /// The configuration program: /appid /datapath /page /helppath. Exit code 0 when the configuration
  /// was saved, -1 otherwise.
  /// </summary>
  public static class Program
  {
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();
    private static int _exitCode = -1;

    public static void SetExitCode(int code)
    {
      _exitCode = code;
    }

    [STAThread]
    public static int Main()
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      try
      {
        // The sheet shows itself in its constructor; a forced shutdown has already closed it.
        var sheet = new ElsterConfigSheet();
        if (!sheet.IsDisposed)
        {
          Application.Run(sheet);
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex.ToString());
        _exitCode = -1;
      }

      return _exitCode;
    }
  }
}
