// Stand-in for the COM context help engine LxContextHelpManagerLib (the maker's
// LXContextHelpManager, a Windows COM server that opens the help page of a registered dialog on
// F1). Here it checks each registration and reads the help folder from the registry value
// HKCU\SOFTWARE\Tallatix\ContextHelp\HtmlPath, else the folder "Help" beside the program.
// It is a managed object, not a COM object: Marshal.ReleaseComObject refuses it.
using System;
using System.IO;
using Microsoft.Win32;

namespace LxContextHelpManagerLib
{
  public interface ILXContextHelpManager
  {
    string HtmlPath { get; }

    void RegisterDialog(int hwnd, string dialogId);
  }

  public class LXContextHelpManager : ILXContextHelpManager
  {
    private const string HelpKey = @"SOFTWARE\Tallatix\ContextHelp";

    public string HtmlPath
    {
      get
      {
        using (var key = Registry.CurrentUser.OpenSubKey(HelpKey))
        {
          var path = key?.GetValue("HtmlPath") as string;
          if (!string.IsNullOrEmpty(path)) return path;
        }
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help");
      }
    }

    public void RegisterDialog(int hwnd, string dialogId)
    {
      if (hwnd == 0) throw new ArgumentException("No window handle.", nameof(hwnd));
      if (string.IsNullOrEmpty(dialogId)) throw new ArgumentException("No dialog id.", nameof(dialogId));
    }
  }
}
