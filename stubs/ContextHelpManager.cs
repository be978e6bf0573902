// Stand-in for the COM context help engine LxContextHelpManagerLib (the maker's
// LXContextHelpManager, a Windows COM server that opens the help page of a registered dialog on
// F1). Here it keeps the registrations of this process and reads the help folder from the registry
// value HKCU\SOFTWARE\Tallatix\ContextHelp\HtmlPath, else the folder "Help" beside the program.
// It is a managed object, not a COM object: Marshal.ReleaseComObject refuses it.
using System;
using System.Collections.Generic;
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
    private static readonly Dictionary<int, string> Dialogs = new Dictionary<int, string>();

    /// <summary>The dialog ids registered in this process, by window handle.</summary>
    public static IDictionary<int, string> RegisteredDialogs
    {
      get { lock (Dialogs) return new Dictionary<int, string>(Dialogs); }
    }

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
      lock (Dialogs) Dialogs[hwnd] = dialogId;
    }
  }
}
