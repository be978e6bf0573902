/*
 * Holds task dialog settings as protected fields that subclasses fill and public properties wrap.
 * Show copies them into a TaskDialogPage: it turns enum icons into images, button arrays into
 * id/text pairs and the delegate into the page's callback, then hands the page to
 * TaskDialogForm.ShowPage. The TDF bits live in one flags field, read and written through HasFlag
 * and SetFlag.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Lannetra.Common.UI.TaskDialog;
using Lannetra.Components.GenerableTaskDialog.Controls;

namespace Lannetra.Components.GenerableTaskDialog
{
  /// <summary>The icons the library ships.</summary>
  public enum AllIcons
  {
    Datenschutz
  }

  /// <summary>
  /// A task dialog as the generator writes it: subclasses fill the protected fields in their
  /// Initialize, callers may also set the public properties; Show returns the native button id.
  /// </summary>
  public class TaskDialogBase
  {
    protected string windowTitle;
    protected string mainInstruction;
    protected string content;
    protected string verificationText;
    protected string expandedInformation;
    protected string expandedControlText;
    protected string collapsedControlText;
    protected string footer;
    /// <summary>
    /// Bit set of TDF values; EnableHyperlinks and AllowDialogCancellation map onto it, while
    /// command links can be turned on only by writing this field.
    /// </summary>
    protected TaskDialogUnsafeNativeMethods.TASKDIALOG_FLAGS flags;
    protected TaskDialogCommonButtons commonButtons;
    /// <summary>
    /// Either array may stay null; Show then adds no buttons of that kind.
    /// </summary>
    protected NativeDialogButton[] buttonArray;
    protected NativeDialogButton[] radioButtonArray;
    protected int defaultButton;
    protected int defaultRadioButton;
    protected int width;
    protected ETaskDialogIcon mainIcon;
    protected ETaskDialogIcon footerIcon;
    protected TaskDialogCallback callback;
    protected object callbackData;

    /// <summary>
    /// Shared by all instances and created on the first request.
    /// </summary>
    private static Icon _datenschutzIcon;

    public string WindowTitle { get => windowTitle; set => windowTitle = value; }
    public string MainInstruction { get => mainInstruction; set => mainInstruction = value; }
    public string Content { get => content; set => content = value; }
    public string Footer { get => footer; set => footer = value; }
    public ETaskDialogIcon MainIcon { get => mainIcon; set => mainIcon = value; }
    public ETaskDialogIcon FooterIcon { get => footerIcon; set => footerIcon = value; }
    public TaskDialogCommonButtons CommonButtons { get => commonButtons; set => commonButtons = value; }
    public TaskDialogCallback Callback { get => callback; set => callback = value; }

    /// <summary>Shown instead of <see cref="MainIcon"/> when set.</summary>
    public Icon CustomMainIcon { get; set; }

    /// <summary>Shown instead of <see cref="FooterIcon"/> when set.</summary>
    public Icon CustomFooterIcon { get; set; }

    public bool EnableHyperlinks
    {
      get => HasFlag(TaskDialogUnsafeNativeMethods.TASKDIALOG_FLAGS.TDF_ENABLE_HYPERLINKS);
      set => SetFlag(TaskDialogUnsafeNativeMethods.TASKDIALOG_FLAGS.TDF_ENABLE_HYPERLINKS, value);
    }

    public bool AllowDialogCancellation
    {
      get => HasFlag(TaskDialogUnsafeNativeMethods.TASKDIALOG_FLAGS.TDF_ALLOW_DIALOG_CANCELLATION);
      set => SetFlag(TaskDialogUnsafeNativeMethods.TASKDIALOG_FLAGS.TDF_ALLOW_DIALOG_CANCELLATION, value);
    }

    /// <summary>The library's own icons (blank placeholder art).</summary>
    public static Icon GetDatenschutzIcon(AllIcons icon)
    {
      // The icon argument is not read, so every AllIcons value gets the same cached 32x32 blank
      // icon.
      if (_datenschutzIcon == null)
      {
        using (var bitmap = new Bitmap(32, 32))
        {
          // The bitmap is disposed after GetHicon; the icon is built from the handle that call
          // returned.
          _datenschutzIcon = Icon.FromHandle(bitmap.GetHicon());
        }
      }

      return _datenschutzIcon;
    }

    public int Show()
    {
      // Shows without an owner window.
      return Show(null);
    }

    /// <summary>Shows the dialog modally and returns the id of the button that closed it (2 when cancelled).</summary>
    public int Show(IWin32Window owner)
    {
      // CommonButtons is cast to int so the TDCBF bit values pass through unchanged; a custom icon
      // wins over the enum icon, and an enum value without an icon gives a null image, so no icon
      // is shown.
      var page = new TaskDialogPage
      {
        WindowTitle = windowTitle,
        MainInstruction = mainInstruction,
        Content = content,
        VerificationText = verificationText,
        ExpandedInformation = expandedInformation,
        ExpandedControlText = expandedControlText,
        CollapsedControlText = collapsedControlText,
        Footer = footer,
        EnableHyperlinks = EnableHyperlinks,
        AllowCancellation = AllowDialogCancellation,
        UseCommandLinks = HasFlag(TaskDialogUnsafeNativeMethods.TASKDIALOG_FLAGS.TDF_USE_COMMAND_LINKS),
        CommonButtons = (int) commonButtons,
        DefaultButton = defaultButton,
        DefaultRadioButton = defaultRadioButton,
        Width = width,
        MainIcon = (CustomMainIcon ?? GetIcon(mainIcon))?.ToBitmap(),
        FooterIcon = (CustomFooterIcon ?? GetIcon(footerIcon))?.ToBitmap()
      };
      // Ids and texts are copied in array order.
      foreach (var b in buttonArray ?? new NativeDialogButton[0])
      {
        page.Buttons.Add(new KeyValuePair<int, string>(b.ButtonId, b.ButtonText));
      }

      foreach (var b in radioButtonArray ?? new NativeDialogButton[0])
      {
        page.RadioButtons.Add(new KeyValuePair<int, string>(b.ButtonId, b.ButtonText));
      }

      // The callback and its data are copied to locals, so the lambda uses the values present when
      // Show began even if the properties change while the dialog is open.
      var cb = callback;
      var data = callbackData;
      if (cb != null)
      {
        // Adapts the page's raw callback: the notification number is cast to the enum, and
        // ActiveTaskDialog wraps the form so the callback can enable or disable buttons; its bool
        // result is returned unchanged.
        page.Callback = (form, notification, buttonId, hyperlink, verificationChecked) => cb(
          new ActiveTaskDialog(form),
          new ActiveTaskDialogNotificationArgs
          {
            Notification = (ActiveTaskDialogNotification) notification,
            ButtonId = buttonId,
            Hyperlink = hyperlink,
            VerificationFlagChecked = verificationChecked
          },
          data);
      }

      return TaskDialogForm.ShowPage(page, owner);
    }

    private static Icon GetIcon(ETaskDialogIcon icon)
    {
      // Warning, Error, Information and ApplicationIcon map to system icons; DataProtectionIcon
      // uses the library icon.
      switch (icon)
      {
        case ETaskDialogIcon.Warning:
          return SystemIcons.Warning;
        case ETaskDialogIcon.Error:
          return SystemIcons.Error;
        case ETaskDialogIcon.Information:
          return SystemIcons.Information;
        case ETaskDialogIcon.ApplicationIcon:
          return SystemIcons.Application;
        case ETaskDialogIcon.DataProtectionIcon:
          return GetDatenschutzIcon(AllIcons.Datenschutz);
      }

      // Zero or any value outside the enum means no icon.
      return null;
    }

    private bool HasFlag(TaskDialogUnsafeNativeMethods.TASKDIALOG_FLAGS flag)
    {
      // True when any bit of flag is set in flags.
      return (flags & flag) != 0;
    }

    private void SetFlag(TaskDialogUnsafeNativeMethods.TASKDIALOG_FLAGS flag, bool value)
    {
      // Sets or clears only the given bits: flags 0x9 with TDF_ALLOW_DIALOG_CANCELLATION cleared
      // becomes 0x1.
      flags = value ? flags | flag : flags & ~flag;
    }
  }
}
