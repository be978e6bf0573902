using System;
using System.Diagnostics;
using System.Windows.Forms;
using Lannetra.Components.GenerableTaskDialog;
using Lannetra.Components.GenerableTaskDialog.Controls;

namespace Lannetra.Components.DataProtectionTaskDialogs
{
  /// <summary>The icons of the data-protection message boxes.</summary>
  public enum DataprotectionIcons
  {
    Hinweis
  }

  /// <summary>Message boxes on data protection, all with the same look and a link to the DSGVO page.</summary>
  public static class DataProtectionTaskDialogs
  {
    private const string DsgvoLink = "<a href=\"https://www.vendor.example/dsgvo/\">Hier mehr erfahren</a>";

    /// <summary>Shows the message and returns the id of the button that closed it.</summary>
    public static int GenericDataProtectionMessageBox(IWin32Window owner, string title, string message,
      DataprotectionIcons icon, TaskDialogCommonButtons buttons)
    {
      var dialog = new TaskDialogBase
      {
        WindowTitle = title,
        MainInstruction = title,
        Content = message,
        MainIcon = ETaskDialogIcon.DataProtectionIcon,
        CommonButtons = buttons,
        FooterIcon = ETaskDialogIcon.DataProtectionIcon,
        Footer = DsgvoLink,
        EnableHyperlinks = true,
        Callback = (taskDialog, args, data) =>
        {
          if (args.Notification == ActiveTaskDialogNotification.HyperlinkClicked)
          {
            try
            {
              // Mono opens no link through the shell, so on Unix xdg-open gets it.
              Process.Start(Environment.OSVersion.Platform == PlatformID.Unix
                ? new ProcessStartInfo("xdg-open", "\"" + args.Hyperlink + "\"")
                : new ProcessStartInfo(args.Hyperlink));
            }
            catch (Exception)
            {
              // No program to open the link with: the message itself has been shown.
            }
          }

          return false;
        }
      };
      return dialog.Show(owner);
    }
  }
}
