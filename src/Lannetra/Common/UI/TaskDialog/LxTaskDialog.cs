using System.Windows.Forms;

namespace Lannetra.Common.UI.TaskDialog
{
  /// <summary>Ready-made task dialogs.</summary>
  public static class LxTaskDialog
  {
    private const int FirstCommandId = 1000;

    /// <summary>
    /// A dialog whose choices are command links, given as one string separated by '|'. Returns the
    /// 0-based index of the chosen command, or -1 when the dialog was closed without a choice.
    /// </summary>
    public static int ShowCommandBox(string title, string mainInstruction, string content, string expandedInfo,
      string footer, string verificationText, string commandButtons)
    {
      var page = new TaskDialogPage
      {
        WindowTitle = title,
        MainInstruction = mainInstruction,
        Content = content,
        ExpandedInformation = expandedInfo,
        Footer = footer,
        VerificationText = verificationText,
        UseCommandLinks = true,
        AllowCancellation = true,
        MainIcon = System.Drawing.SystemIcons.Question.ToBitmap()
      };
      var commands = (commandButtons ?? string.Empty).Split('|');
      for (var i = 0; i < commands.Length; i++)
      {
        page.Buttons.Add(new System.Collections.Generic.KeyValuePair<int, string>(FirstCommandId + i, commands[i]));
      }

      var result = TaskDialogForm.ShowPage(page, null);
      return result >= FirstCommandId ? result - FirstCommandId : -1;
    }
  }
}
