/*
 * Wraps an NLog logger so that every level method funnels into one Write, which checks the level
 * first and then logs a LogEventInfo with this wrapper type as the call-site boundary. Instances
 * come from LogManager through the internal constructor.
 */
using System;
using NLog;

namespace VALVAVEL.Core.Diagnostics.LoggingV4
{
  /// <summary>
  /// A named logger. Messages go to the targets of the logging.config in the program folder
  /// (see <see cref="LogManager"/>); without that file nothing is written.
  /// </summary>
  public sealed class Logger
  {
    private readonly NLog.Logger _logger;

    /// <summary>
    /// Internal, so callers get loggers from LogManager.GetCurrentClassLogger, which names them
    /// after the calling class.
    /// </summary>
    internal Logger(NLog.Logger logger)
    {
      _logger = logger;
    }

    public bool IsDebugEnabled => _logger.IsDebugEnabled;

    public void Trace(string message) => Write(LogLevel.Trace, null, null, message, null);

    public void Debug(string message) => Write(LogLevel.Debug, null, null, message, null);

    /// <summary>
    /// The single argument is wrapped in a one-element array for {0} in message, which is formatted
    /// with formatProvider.
    /// </summary>
    public void Debug(IFormatProvider formatProvider, string message, object argument) =>
      Write(LogLevel.Debug, null, formatProvider, message, new[] { argument });

    public void Info(string message) => Write(LogLevel.Info, null, null, message, null);

    public void Info(IFormatProvider formatProvider, string message, object argument) =>
      Write(LogLevel.Info, null, formatProvider, message, new[] { argument });

    public void Warn(string message) => Write(LogLevel.Warn, null, null, message, null);

    public void Warn(Exception exception, string message) => Write(LogLevel.Warn, exception, null, message, null);

    public void Error(string message) => Write(LogLevel.Error, null, null, message, null);

    public void Error(Exception exception, string message) => Write(LogLevel.Error, exception, null, message, null);

    public void Error(IFormatProvider formatProvider, string message, object argument) =>
      Write(LogLevel.Error, null, formatProvider, message, new[] { argument });

    private void Write(LogLevel level, Exception exception, IFormatProvider formatProvider, string message, object[] arguments)
    {
      // Returns before any LogEventInfo or argument array is used when the level is disabled, so
      // calls at levels that are off cost only this check.
      if (!_logger.IsEnabled(level))
      {
        return;
      }

      var logEvent = new LogEventInfo(level, _logger.Name, formatProvider, message, arguments, exception);
      // Passing this wrapper's type lets ${callsite} name the caller, not this class.
      _logger.Log(typeof(Logger), logEvent);
    }
  }
}
