// Stands in for the maker's COM help viewer LxHhlp10 (LXHelpClass, which opens a Windows .chm
// file at a context id through HTML Help). Here the help file must exist; it is then handed to
// WinForms' Help.ShowHelp with the topic id.
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace LxHhlp10
{
  public interface ILXHelp2
  {
    void CallHelp(int hwnd, string helpFile, int command, int contextId);
  }

  public class LXHelpClass : ILXHelp2
  {
    /// <summary>HTML Help's HH_HELP_CONTEXT: show the topic mapped to a context id.</summary>
    public const int HelpContext = 15;

    public void CallHelp(int hwnd, string helpFile, int command, int contextId)
    {
      if (command != HelpContext)
      {
        throw new ArgumentOutOfRangeException(nameof(command), command, "Nur HH_HELP_CONTEXT (15) wird unterstützt.");
      }

      if (!File.Exists(helpFile))
      {
        throw new FileNotFoundException("Hilfedatei nicht gefunden: " + helpFile, helpFile);
      }

      Help.ShowHelp(null, helpFile, HelpNavigator.TopicId, contextId.ToString(CultureInfo.InvariantCulture));
    }
  }
}
