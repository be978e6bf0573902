namespace Lannetra.Components.ElsterUtilities
{
  public static partial class Helper
  {
    private const string TallatixProProgPathKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Tallatix\Tallatix professional\Verzeichnisse\Programm";

    /// <summary>The program folder of Tallatix professional; empty when it is not installed.</summary>
    public static string GetTallatixProProgPath()
    {
      return RegUtil.GetRegString(TallatixProProgPathKey);
    }
  }
}
