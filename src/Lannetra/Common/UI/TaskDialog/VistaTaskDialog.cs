using System;
using System.Drawing;
using System.Windows.Forms;

namespace Lannetra.Common.UI.TaskDialog
{
  /// <summary>Notifications a <see cref="VistaTaskDialogCallback"/> gets (native TDN_* values).</summary>
  public enum VistaTaskDialogNotification
  {
    ButtonClicked = TaskDialogPage.ButtonClicked,
    HyperlinkClicked = TaskDialogPage.HyperlinkClicked
  }

  /// <summary>Common buttons (native TDCBF_* flags); 0 means none.</summary>
  [Flags]
  public enum VistaTaskDialogCommonButtons
  {
    Ok = TaskDialogPage.FlagOk,
    Yes = TaskDialogPage.FlagYes,
    No = TaskDialogPage.FlagNo
  }

  /// <summary>Main icons; 0 means none.</summary>
  public enum VistaTaskDialogIcon
  {
    Warning = 1,
    BigIconError,
    ShieldGray
  }

  /// <summary>What the callback gets besides the dialog.</summary>
  public class VistaTaskDialogNotificationArgs
  {
    public VistaTaskDialogNotification Notification { get; internal set; }
    public int ButtonId { get; internal set; }
    public string Hyperlink { get; internal set; }
  }

  /// <summary>The dialog while it is shown.</summary>
  public class VistaActiveTaskDialog
  {
    internal VistaActiveTaskDialog()
    {
    }
  }

  /// <summary>Returning true after a button click keeps the dialog open.</summary>
  public delegate bool VistaTaskDialogCallback(VistaActiveTaskDialog dialog, VistaTaskDialogNotificationArgs args, object callbackData);

  /// <summary>A task dialog configured through properties, as the Vista task dialog wrapper does.</summary>
  public class VistaTaskDialog
  {
    public string WindowTitle { get; set; }
    public string MainInstruction { get; set; }
    public string Content { get; set; }
    public string Footer { get; set; }
    public string ExpandedInformation { get; set; }
    public string CollapsedControlText { get; set; }
    public bool ExpandFooterArea { get; set; }
    public bool EnableHyperlinks { get; set; }
    public VistaTaskDialogCommonButtons CommonButtons { get; set; }

    /// <summary>Native id of the default button (1 OK, 6 Yes, 7 No).</summary>
    public int DefaultButton { get; set; }

    public VistaTaskDialogIcon MainIcon { get; set; }

    /// <summary>Width in dialog units; 0 lets the dialog choose.</summary>
    public int Width { get; set; }

    public VistaTaskDialogCallback Callback { get; set; }

    /// <summary>Shows the dialog modally and returns the native id of the button that closed it.</summary>
    public int Show(IWin32Window owner)
    {
      var page = new TaskDialogPage
      {
        WindowTitle = WindowTitle,
        MainInstruction = MainInstruction,
        Content = Content,
        Footer = Footer,
        ExpandedInformation = ExpandedInformation,
        CollapsedControlText = CollapsedControlText,
        ExpandFooterArea = ExpandFooterArea,
        EnableHyperlinks = EnableHyperlinks,
        CommonButtons = (int) CommonButtons,
        DefaultButton = DefaultButton,
        MainIcon = GetIcon(MainIcon),
        Width = Width
      };
      var callback = Callback;
      if (callback != null)
      {
        page.Callback = (form, notification, buttonId, hyperlink, verificationChecked) => callback(
          new VistaActiveTaskDialog(),
          new VistaTaskDialogNotificationArgs
          {
            Notification = (VistaTaskDialogNotification) notification,
            ButtonId = buttonId,
            Hyperlink = hyperlink
          },
          null);
      }

      return TaskDialogForm.ShowPage(page, owner);
    }

    public int Show(IntPtr owner)
    {
      return Show(owner == IntPtr.Zero ? null : Control.FromHandle(owner));
    }

    private static Image GetIcon(VistaTaskDialogIcon icon)
    {
      switch (icon)
      {
        case VistaTaskDialogIcon.Warning:
          return SystemIcons.Warning.ToBitmap();
        case VistaTaskDialogIcon.BigIconError:
          return SystemIcons.Error.ToBitmap();
        case VistaTaskDialogIcon.ShieldGray:
          return SystemIcons.Shield.ToBitmap();
      }

      return null;
    }
  }
}
