/*
 * Holds one lazily created ConfigController and one OptionsController for the process, so every
 * caller shares the same instances and their state. The app id and database path are read through
 * the shared ConfigController and stay null until its Init has run; the two folder paths come
 * straight from Helper.
 */
using Lannetra.Components.ElsterUtilities;
using Valvavel.Components.ElsterConfig.Controller;

namespace Valvavel.Components.ElsterConfig.Controller
{
  internal static class ControllerFactory
  {
    #region Fields
    
    private static ConfigController _configController;
    private static OptionsController _optionsController;
    #endregion

    #region Properties
    public static ConfigController ConfigController => _configController ?? (_configController = new ConfigController());
    public static OptionsController OptionsController => _optionsController ?? (_optionsController = new OptionsController());
    public static string GetElsterAppId => ConfigController.GetAppId();
    public static string GetElsterDatabasePath => ConfigController.GetDatabasePath();
    public static string GetElsterDataPath => Helper.GetElsterDatenPath();
    public static string GetElsterProgramPath => Helper.GetElsterProgPath();
    #endregion
  }
}
