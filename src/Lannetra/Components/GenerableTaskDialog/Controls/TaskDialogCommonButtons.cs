using System;

namespace Lannetra.Components.GenerableTaskDialog.Controls
{
  /// <summary>Common buttons (native TDCBF_* flags); 0 means none.</summary>
  [Flags]
  public enum TaskDialogCommonButtons
  {
    Ok = 0x1,
    Yes = 0x2,
    No = 0x4,
    Cancel = 0x8,
    YesNo = Yes | No
  }
}
