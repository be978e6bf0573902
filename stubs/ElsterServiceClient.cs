// Stand-in for the maker's "ElsterService" web service client (Lannetra.Components.ElsterService).
// The real client asks a remote service; this one answers from a setting on this machine: the
// registry value HKCU\Software\Tallatix\Elektronische Steueranmeldung\ElsterService\<key>.
using Microsoft.Win32;

namespace Lannetra.Components.ElsterService
{
  public sealed class ErrorInfo
  {
    public string Explanation { get; set; }
  }

  public sealed class DataServiceClient
  {
    public const string SettingsKey = @"Software\Tallatix\Elektronische Steueranmeldung\ElsterService";

    /// <summary>The service's entry for a key; its Explanation is the configured value, null when none is set.</summary>
    public ErrorInfo GetErrorInfo(string key)
    {
      using (var settings = Registry.CurrentUser.OpenSubKey(SettingsKey))
      {
        return new ErrorInfo { Explanation = settings?.GetValue(key) as string };
      }
    }
  }
}
