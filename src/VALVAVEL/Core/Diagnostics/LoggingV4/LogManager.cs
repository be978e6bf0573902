using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using NLog.Config;

namespace VALVAVEL.Core.Diagnostics.LoggingV4
{
  /// <summary>
  /// Hands out loggers. The configuration is the NLog file logging.config in the folder of this
  /// assembly (the program folder), read once at the first logger; the support options of the
  /// ELSTER configuration write and delete that file.
  /// </summary>
  public static class LogManager
  {
    public const string ConfigFileName = "logging.config";

    static LogManager()
    {
      var path = Path.Combine(Path.GetDirectoryName(typeof(LogManager).Assembly.Location) ?? string.Empty, ConfigFileName);
      if (!File.Exists(path))
      {
        return;
      }

      try
      {
        NLog.LogManager.Configuration = new XmlLoggingConfiguration(path);
      }
      catch (Exception ex)
      {
        // A broken logging.config switches logging off; it must not stop the program.
        System.Diagnostics.Trace.WriteLine("logging.config not loaded: " + ex.Message);
      }
    }

    /// <summary>The logger named after the class whose code calls this method.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Logger GetCurrentClassLogger()
    {
      var caller = new StackFrame(1, false).GetMethod()?.DeclaringType;
      return new Logger(NLog.LogManager.GetLogger(caller?.FullName ?? "Default"));
    }
  }
}
