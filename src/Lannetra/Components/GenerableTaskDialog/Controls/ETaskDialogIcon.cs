namespace Lannetra.Components.GenerableTaskDialog.Controls
{
  /// <summary>The icons of a task dialog; 0 means none.</summary>
  public enum ETaskDialogIcon
  {
    Warning = 1,
    Error,
    Information,
    ApplicationIcon,
    DataProtectionIcon
  }
}
