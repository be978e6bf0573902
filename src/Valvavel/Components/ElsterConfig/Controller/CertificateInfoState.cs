/*
 * Lists the three outcomes a certificate lookup can report to its callers.
 */
using Lannetra.Components.ElsterUtilities;
using Valvavel.Components.ElsterConfig.Model;

namespace Valvavel.Components.ElsterConfig.Controller
{
  internal enum CertificateInfoState
  {
    NotAvailable = 0,
    Available = 1,
    CertificateNotConnected = 2
  }
}
