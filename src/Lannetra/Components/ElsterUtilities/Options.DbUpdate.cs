namespace Lannetra.Components.ElsterUtilities
{
  public static partial class Options
  {
    /// <summary>The silent database update: below 0 pending, 0 none, 1 done.</summary>
    public static int SilentDbUpdate
    {
      get => (int)RegUtil.GetRegLong(OptionsKey + @"\SilentDbUpdate");
      set => RegUtil.SetRegLong(OptionsKey + @"\SilentDbUpdate", value);
    }
  }
}
