using System;

namespace Lannetra.Components.GenerableTaskDialog
{
  /// <summary>Names of the native TaskDialogIndirect definitions that the dialogs set.</summary>
  public static class TaskDialogUnsafeNativeMethods
  {
    [Flags]
    public enum TASKDIALOG_FLAGS
    {
      TDF_ENABLE_HYPERLINKS = 0x1,
      TDF_ALLOW_DIALOG_CANCELLATION = 0x8,
      TDF_USE_COMMAND_LINKS = 0x10
    }
  }
}
