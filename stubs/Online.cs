// Stands in for the maker's online check (IsOnline), which looks in the background whether the
// internet and the ELSTER servers are reachable. Without a network here it only asks the system
// whether a network connection is up.
using System.Net.NetworkInformation;

namespace Lannetra.Components.ElsterUtilities
{
  public class IsOnline
  {
    /// <summary>The result of the last <see cref="DoWork"/>.</summary>
    public bool Online { get; private set; }

    /// <summary>Runs the check; meant as a thread's start method.</summary>
    public void DoWork()
    {
      Online = NetworkInterface.GetIsNetworkAvailable();
    }
  }
}
