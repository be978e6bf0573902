// Stands in for the maker's online check (IsOnline), which looks in the background whether the
// internet and the ELSTER servers are reachable. Its callers read no result, so it checks nothing.
namespace Lannetra.Components.ElsterUtilities
{
  public class IsOnline
  {
    /// <summary>Runs the check; meant as a thread's start method.</summary>
    public void DoWork()
    {
    }
  }
}
