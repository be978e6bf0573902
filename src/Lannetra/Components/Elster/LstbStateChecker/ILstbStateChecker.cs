/*
 * Declares a COM-visible interface for a checker that receives an Elster data server, checks tax
 * cases, reports whether a notification is needed and shows it.
 */
using System;
using System.Runtime.InteropServices;

using Tallatix.Elster.DataServer;


namespace Lannetra.Components.Elster.LstbStateChecker
{
  /// <summary>
  /// COM clients of an IUnknown-based interface bind by member order, so reordering members breaks
  /// them.
  /// </summary>
  [ComVisible(true)]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [Guid("AB47B732-8296-416A-B196-3FB62DEACB39")]
  public interface ILstbStateChecker
  {
    #region Methoden

    [DispId(1)]
    void Init(IElsterDataServer elsterDataServer);

    #endregion

    #region Eigenschaften

    [DispId(2)]
    bool NeedToShowNotification { get; }

    [DispId(3)]
    bool CheckTaxCases();

    [DispId(4)]
    void ShowNotification(IntPtr parentWnd, bool modal);

    [DispId(5)]
    bool IsLstbStateErrorCase(Guid guid);

    #endregion
  }
}
