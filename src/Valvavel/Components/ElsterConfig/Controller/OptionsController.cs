/*
 * Keeps eight on/off options backed by registry values, read once in the constructor into
 * _optionMap, changed in memory with SetOption and written back one option at a time with
 * WriteEnabledOptionTypesToRegistry. Most options are stored as "1" or "0"; the quit-update option
 * and the context-help output type use their own fixed values. Two dates are stored as dd.MM.yyyy
 * text and parsed back into DateTime, falling back to today when parsing fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Lannetra.Components.ElsterUtilities;
using Tallatix.WizardFramework40.Buttons;

namespace Valvavel.Components.ElsterConfig.Controller
{
  internal class OptionsController
  {
    #region Constants

    private const string EnabledTestmerkerRegKey =
      "HKEY_CURRENT_USER\\Software\\Tallatix\\Elektronische Steueranmeldung\\Testmerker";

    private const string EnabledLoggingRegKey =
      "HKEY_CURRENT_USER\\Software\\Tallatix\\Elektronische Steueranmeldung\\Optionen\\Logging";

    private const string EnabledValidationOnlyRegKey =
      "HKEY_CURRENT_USER\\Software\\Tallatix\\Elektronische Steueranmeldung\\Optionen\\OnlyValidationNoTransmission";

    /// <summary>
    /// Unlike the other options, this one counts as on only when the value holds the fixed string
    /// 18991231, which is also what gets written for on; off writes "0".
    /// </summary>
    private const string EnabledQuitUpdateRegKey =
      "HKEY_CURRENT_USER\\Software\\Tallatix\\Elektronische Steueranmeldung\\LastUpdate";

    private const string EnabledSetSendDateRegKey =
      "HKEY_CURRENT_USER\\Software\\Tallatix\\Elektronische Steueranmeldung\\Optionen\\SetSendDate";

    /// <summary>
    /// Written by SetSendDateToRegistry as dd.MM.yyyy and read back by GetSendDateFromRegistry.
    /// </summary>
    private const string StoreSendDateAtRegKey =
      "HKEY_CURRENT_USER\\Software\\Tallatix\\Elektronische Steueranmeldung\\Optionen\\SendDate";

    private const string EnabledLstbAbholenDateRegKey =
      "HKEY_CURRENT_USER\\Software\\Tallatix\\Elektronische Steueranmeldung\\Optionen\\GetDatenabholungRequestStartDateFromRegistry";

    /// <summary>
    /// Written by SetLstbDateToRegistry as dd.MM.yyyy and read back by
    /// GetLstbAbholenDateFromRegistry.
    /// </summary>
    private const string StoreLstbAbholenDateAtRegKey =
      "HKEY_CURRENT_USER\\Software\\Tallatix\\Elektronische Steueranmeldung\\Optionen\\DatenabholungRequestStartDate";

    private const string EnabledSetDisableSendingLockRegKey =
      "HKEY_CURRENT_USER\\Software\\Tallatix\\Elektronische Steueranmeldung\\Optionen\\DisableSendingLock";

    private const string EnabledEngelDebugRegKey = "HKEY_CURRENT_USER\\Software\\Tallatix\\ContextHelp\\debug";

    /// <summary>
    /// Set to "512" when the Engel option is on and "0" when off, together with the debug value.
    /// </summary>
    private const string EnabledEngelDebugOutputTypeRegKey = "HKEY_CURRENT_USER\\Software\\Tallatix\\ContextHelp\\DebugOutputType";

    #endregion

    #region Fields

    private static readonly Logger Log = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Item1 is the current flag and Item2 the registry value path; SetOption swaps the whole tuple
    /// because tuples are immutable.
    /// </summary>
    private Dictionary<OptionType,Tuple<bool, string>> _optionMap ;

    private string _appId;
    private string _path;
    #endregion

    #region Public methods
    public string GetAppId()
    {
      return _appId;
    }
    #endregion

    public OptionsController()
    {
      GetEnabledOptionTypesFromRegistry();
    }

    /// <summary>
    /// Only records the values; the options themselves were already read in the constructor.
    /// </summary>
    public void Init(string appId, string path)
    {
      _appId = appId;
      _path = path;
    }

    #region Other methods

    /// <summary>
    /// Writes only the chosen option's in-memory flag, so SetOption must be called first; the named
    /// cases use their constant key, which matches the Item2 stored for that option.
    /// </summary>
    public void WriteEnabledOptionTypesToRegistry(OptionType type)
    {
      Log.Debug("Begin WriteEnabledOptionTypesToRegistry");
      switch (type)
      {
        case OptionType.useForQuitUpdateRegKey:
          Log.Debug("OptionType UpdateAussetzen");
          RegUtil.SetRegString(
            EnabledQuitUpdateRegKey, _optionMap[type].Item1 ? "18991231" : "0");
          break;
        
        case OptionType.useForSetSendDate:
          Log.Debug("OptionType SendedatumSetzen");
          RegUtil.SetRegString(
            EnabledSetSendDateRegKey, _optionMap[type].Item1 ? "1" : "0"); 
          break;
        
        case OptionType.useForDisableSendingLock:
          Log.Debug("OptionType DisableSendingLock");
          RegUtil.SetRegString(
            EnabledSetDisableSendingLockRegKey, _optionMap[type].Item1 ? "1" : "0"); // create or if exists update the values
          break;
        
        case OptionType.useForEngel:
          Log.Debug("OptionType Engel");
          Log.Debug(CultureInfo.CurrentCulture, @"RegString1: {0}", _optionMap[type].Item2);
          Log.Debug(CultureInfo.CurrentCulture, @"RegString2: {0}", EnabledEngelDebugOutputTypeRegKey);

          // The parent key is created first so the two values below can be set under it.
          if (!RegUtil.RegKeyExists(@"HKEY_CURRENT_USER\Software\Tallatix\ContextHelp"))
          {
            RegUtil.CreateRegKey(@"HKEY_CURRENT_USER\Software\Tallatix\ContextHelp");
          }

          RegUtil.SetRegString(
            _optionMap[type].Item2, _optionMap[type].Item1 ? "1" : "0"); // create or if exists update the values
          RegUtil.SetRegString(
            EnabledEngelDebugOutputTypeRegKey, _optionMap[type].Item1 ? "512" : "0"); // create or if exists update the values
          break;
        case OptionType.useForLstbProtsHolenAb2025:
          Log.Debug("OptionType EnabledLstbAbholenDateRegKey");
          RegUtil.SetRegString(
            EnabledLstbAbholenDateRegKey, _optionMap[type].Item1 ? "1" : "0"); // create or if exists update the values
          break;

        // Testmerker, Logging and OnlyValidation land here and are written to their Item2 path as
        // "1" or "0".
        default:
          Log.Debug("OptionType Debug");
          RegUtil.SetRegString(
            _optionMap[type].Item2, _optionMap[type].Item1 ? "1" : "0"); // create oder if exists update the values
          break;
      }
      Log.Debug("End WriteEnabledOptionTypesToRegistry");

    }

    /// <summary>
    /// Each value is used as a separate dictionary key; the numbers run from 0 to 7.
    /// </summary>
    [Flags]
    internal enum OptionType
    {
      useForTestmerker = 0x0,
      useForLogging = 0x1,
      useForOnlyValidation = 0x2,
      useForQuitUpdateRegKey = 0x3,
      useForSetSendDate = 0x4,
      useForDisableSendingLock = 0x5,
      useForEngel = 0x6,
      useForLstbProtsHolenAb2025 = 0x7
    }

    /// <summary>
    /// Returns the in-memory flag; the constructor adds an entry for all eight members, so any of
    /// them can be looked up.
    /// </summary>
    internal bool GetOption(OptionType type)
    {
      return _optionMap[type].Item1;
    }

    internal void SetOption(OptionType type, bool value)
    {
      _optionMap[type] = new Tuple<bool, string>(value, _optionMap[type].Item2);
    }

    /// <summary>
    /// Each flag is true only on an exact match with "1", or with "18991231" for the quit-update
    /// option; any other value gives false.
    /// </summary>
    private void GetEnabledOptionTypesFromRegistry()
    {
      _optionMap = new Dictionary<OptionType, Tuple<bool, string>>
      {
        {
          OptionType.useForTestmerker, new Tuple<bool, string>(string.Compare((RegUtil.GetRegString(EnabledTestmerkerRegKey)), "1",
            StringComparison.InvariantCulture) == 0, EnabledTestmerkerRegKey)
        },
        {
          OptionType.useForLogging, new Tuple<bool, string>(string.Compare((RegUtil.GetRegString(EnabledLoggingRegKey)), "1",
            StringComparison.InvariantCulture) == 0, EnabledLoggingRegKey)
        },
        {
          OptionType.useForOnlyValidation, new Tuple<bool, string>(string.Compare((RegUtil.GetRegString(EnabledValidationOnlyRegKey)), "1", 
          StringComparison.InvariantCulture) == 0, EnabledValidationOnlyRegKey)
        },
        {
          OptionType.useForQuitUpdateRegKey, new Tuple<bool, string>(string.Compare((RegUtil.GetRegString(EnabledQuitUpdateRegKey)), "18991231", 
          StringComparison.InvariantCulture) == 0, EnabledQuitUpdateRegKey)
        },
        {
          OptionType.useForSetSendDate, new Tuple<bool, string>(string.Compare((RegUtil.GetRegString(EnabledSetSendDateRegKey)), "1", 
          StringComparison.InvariantCulture) == 0, EnabledSetSendDateRegKey)
        },
        {
          OptionType.useForDisableSendingLock, new Tuple<bool, string>(string.Compare((RegUtil.GetRegString(EnabledSetDisableSendingLockRegKey)), "1", 
          StringComparison.InvariantCulture) == 0, EnabledSetDisableSendingLockRegKey)
        },
        {
          OptionType.useForEngel, new Tuple<bool, string>(string.Compare((RegUtil.GetRegString(EnabledEngelDebugRegKey)), "1", 
          StringComparison.InvariantCulture) == 0, EnabledEngelDebugRegKey)
        },
        {
          OptionType.useForLstbProtsHolenAb2025, new Tuple<bool, string>(string.Compare((RegUtil.GetRegString(EnabledLstbAbholenDateRegKey)), "1", 
          StringComparison.InvariantCulture) == 0, EnabledLstbAbholenDateRegKey)
        }
      };
    }


    /// <summary>
    /// Invariant culture with dd.MM.yyyy writes day 5 of month 3 as "05.03." followed by the
    /// four-digit year.
    /// </summary>
    internal void SetSendDateToRegistry(DateTime sendDate)
    {
      RegUtil.SetRegString(StoreSendDateAtRegKey, sendDate.ToString("dd.MM.yyyy",  CultureInfo.InvariantCulture));
    }

    internal void SetLstbDateToRegistry(DateTime date)
    {
      RegUtil.SetRegString(StoreLstbAbholenDateAtRegKey, date.ToString("dd.MM.yyyy",  CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Splits on dot, space, colon or slash and reads the parts as day, month and year; fewer than
    /// three parts, non-numeric parts or an impossible date such as day 31 of month 2 are caught
    /// and give today's date.
    /// </summary>
    internal DateTime GetSendDateFromRegistry()
    {
      var components = (RegUtil.GetRegString(StoreSendDateAtRegKey)).Split(new[] {'.', ' ', ':', '/'});
      try
      {
        return new DateTime(int.Parse(components[2]), int.Parse(components[1]), int.Parse(components[0]));
      }
      catch (Exception)
      {
        return DateTime.Today;
      }
    }
    
    /// <summary>
    /// Same parsing and fallback as GetSendDateFromRegistry, applied to the Lstb collection start
    /// date.
    /// </summary>
    internal DateTime GetLstbAbholenDateFromRegistry()
    {
      var components = (RegUtil.GetRegString(StoreLstbAbholenDateAtRegKey)).Split(new[] {'.', ' ', ':', '/'});
      try
      {
        return new DateTime(int.Parse(components[2]), int.Parse(components[1]), int.Parse(components[0]));
      }
      catch (Exception)
      {
        return DateTime.Today;
      }
    }
    #endregion
  }
}
