using System.Text;

namespace Lannetra.Components.ElsterUtilities
{
  /// <summary>Text stored as a blob: UTF-8 bytes, the two methods are inverse.</summary>
  public static class StringUtil
  {
    public static byte[] StringToByteArray(string text)
    {
      return Encoding.UTF8.GetBytes(text ?? string.Empty);
    }

    public static string ByteArrayToString(byte[] bytes)
    {
      return bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes);
    }
  }
}
