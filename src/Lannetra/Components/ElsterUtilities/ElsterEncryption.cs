using System;
using System.Security.Cryptography;
using System.Text;

namespace Lannetra.Components.ElsterUtilities
{
  /// <summary>
  /// Encrypts secrets kept in the ELSTER database (the saved signature PIN) for the current user
  /// (data protection API); only the same user can read them back.
  /// </summary>
  public static class ElsterEncryption
  {
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("Lannetra.Components.ElsterUtilities.ElsterEncryption");

    public static string EncryptString(string text)
    {
      var data = Encoding.UTF8.GetBytes(text ?? string.Empty);
      return Convert.ToBase64String(ProtectedData.Protect(data, Entropy, DataProtectionScope.CurrentUser));
    }

    /// <summary>The text of <see cref="EncryptString"/>; an empty value stays empty.</summary>
    public static string DecryptString(string encrypted)
    {
      if (string.IsNullOrEmpty(encrypted))
      {
        return string.Empty;
      }

      var data = ProtectedData.Unprotect(Convert.FromBase64String(encrypted), Entropy, DataProtectionScope.CurrentUser);
      return Encoding.UTF8.GetString(data);
    }
  }
}
