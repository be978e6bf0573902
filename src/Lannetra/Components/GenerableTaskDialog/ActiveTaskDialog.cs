using Lannetra.Common.UI.TaskDialog;

namespace Lannetra.Components.GenerableTaskDialog
{
  /// <summary>Notifications a <see cref="TaskDialogCallback"/> gets (native TDN_* values).</summary>
  public enum ActiveTaskDialogNotification
  {
    Created = 0,
    Navigated = 1,
    ButtonClicked = 2,
    HyperlinkClicked = 3,
    RadioButtonClicked = 6,
    ClickVerificationBox = 8
  }

  /// <summary>What the callback gets besides the dialog.</summary>
  public class ActiveTaskDialogNotificationArgs
  {
    public ActiveTaskDialogNotification Notification { get; internal set; }

    /// <summary>The button or radio button clicked.</summary>
    public int ButtonId { get; internal set; }

    /// <summary>The href of the clicked link.</summary>
    public string Hyperlink { get; internal set; }

    /// <summary>The state of the verification check box after a click on it.</summary>
    public bool VerificationFlagChecked { get; internal set; }
  }

  /// <summary>The dialog while it is shown.</summary>
  public class ActiveTaskDialog
  {
    private readonly TaskDialogForm _form;

    internal ActiveTaskDialog(TaskDialogForm form)
    {
      _form = form;
    }

    public void EnableButton(int buttonId, bool enable)
    {
      _form.EnableButton(buttonId, enable);
    }
  }

  /// <summary>Returning true after a button click keeps the dialog open.</summary>
  public delegate bool TaskDialogCallback(ActiveTaskDialog taskDialog, ActiveTaskDialogNotificationArgs args, object callbackData);
}
