/*
 * Reads and writes single registry values named by one path string. Split cuts off the value name
 * after the last backslash, and Root maps the first segment to a hive and returns the rest as the
 * subkey path. Each public method opens its subkey for that one call and disposes it afterwards,
 * so nothing is cached between calls.
 */
using System;
using Microsoft.Win32;

namespace Lannetra.Components.ElsterUtilities
{
  /// <summary>
  /// Registry access by full key path ("HKEY_CURRENT_USER\Software\...\ValueName"): the last part
  /// of the path is the value name.
  /// </summary>
  public static class RegUtil
  {
    public static string GetRegString(string fullPath)
    {
      var value = GetValue(fullPath);
      // A missing key or value gives an empty string, not null.
      return value == null ? string.Empty : Convert.ToString(value);
    }

    public static void SetRegString(string fullPath, string value)
    {
      SetValue(fullPath, value ?? string.Empty, RegistryValueKind.String);
    }

    public static long GetRegLong(string fullPath)
    {
      var value = GetValue(fullPath);
      long result;
      // Missing or non-numeric values give 0; a DWord is turned into its decimal text and parsed
      // back.
      return value != null && long.TryParse(Convert.ToString(value), out result) ? result : 0;
    }

    public static void SetRegLong(string fullPath, long value)
    {
      // Stored as a 32-bit DWord; unchecked keeps the low 32 bits, so 5000000000 is written as
      // 705032704.
      SetValue(fullPath, unchecked((int)value), RegistryValueKind.DWord);
    }

    public static bool RegKeyExists(string fullKeyPath)
    {
      string subKey;
      using (var key = Root(fullKeyPath, out subKey).OpenSubKey(subKey))
      {
        return key != null;
      }
    }

    public static void CreateRegKey(string fullKeyPath)
    {
      string subKey;
      // Opens the key if it exists or creates the whole chain, then releases the handle at once.
      Root(fullKeyPath, out subKey).CreateSubKey(subKey)?.Dispose();
    }

    public static void DeleteValue(RegistryKey root, string key, string name)
    {
      // Opened writable; a missing key leaves subKey null so nothing happens, and the false
      // argument ignores a missing value.
      using (var subKey = root.OpenSubKey(key, true))
      {
        subKey?.DeleteValue(name, false);
        subKey?.Flush();
      }
    }

    private static object GetValue(string fullPath)
    {
      string subKey, name;
      var root = Split(fullPath, out subKey, out name);
      using (var key = root.OpenSubKey(subKey))
      {
        return key?.GetValue(name);
      }
    }

    private static void SetValue(string fullPath, object value, RegistryValueKind kind)
    {
      string subKey, name;
      var root = Split(fullPath, out subKey, out name);
      // CreateSubKey creates missing keys, so a write never needs RegKeyExists first.
      using (var key = root.CreateSubKey(subKey))
      {
        key.SetValue(name, value, kind);

        // Mono keeps a changed key in memory for a while; a key opened again after this one is
        // closed reads the file, so the value is written now.
        key.Flush();
      }
    }

    private static RegistryKey Split(string fullPath, out string subKey, out string name)
    {
      // The path needs at least one backslash; "HKCU\Software\App\Size" gives name "Size" and key
      // path "HKCU\Software\App".
      var separator = fullPath.LastIndexOf('\\');
      name = fullPath.Substring(separator + 1);
      return Root(fullPath.Substring(0, separator), out subKey);
    }

    private static RegistryKey Root(string fullKeyPath, out string subKey)
    {
      var separator = fullKeyPath.IndexOf('\\');
      var hive = separator < 0 ? fullKeyPath : fullKeyPath.Substring(0, separator);
      subKey = separator < 0 ? string.Empty : fullKeyPath.Substring(separator + 1);
      // "HKLM\Software\App" gives hive "HKLM" and subkey "Software\App"; any hive name not listed,
      // HKCU included, maps to CurrentUser.
      switch (hive.ToUpperInvariant())
      {
        case "HKEY_LOCAL_MACHINE":
        case "HKLM":
          return Registry.LocalMachine;
        case "HKEY_CLASSES_ROOT":
          return Registry.ClassesRoot;
        default:
          return Registry.CurrentUser;
      }
    }
  }
}
