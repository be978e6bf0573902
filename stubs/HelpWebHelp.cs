// Stands in for the maker's web help (Lannetra.Common.WebHelp.HelpCaller), which decides whether
// a help request goes to the online help or to the local help framework. There is no online help
// here: a request that does not put web help first goes to the local help framework; one that
// does is answered as web help and nothing local is opened.
namespace Lannetra.Common.WebHelp
{
  public sealed class HelpCaller
  {
    public enum HelpTargetLocation
    {
      HelpTarget_FrameWork_Local,
      HelpTarget_Web
    }

    public static HelpCaller Instance { get; } = new HelpCaller();

    private HelpCaller()
    {
    }

    public HelpTargetLocation ShowHelp(string helpFile, string contextId, bool webHelpFirst)
    {
      return webHelpFirst ? HelpTargetLocation.HelpTarget_Web : HelpTargetLocation.HelpTarget_FrameWork_Local;
    }
  }
}
