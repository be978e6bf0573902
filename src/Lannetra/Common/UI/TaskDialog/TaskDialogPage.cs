using System;
using System.Collections.Generic;
using System.Drawing;

namespace Lannetra.Common.UI.TaskDialog
{
  /// <summary>
  /// Everything one task dialog shows, in the terms of the native TASKDIALOGCONFIG: button ids and
  /// notification codes carry the native values, so the wrappers only cast their enums.
  /// </summary>
  internal sealed class TaskDialogPage
  {
    // Native common button ids (IDOK, IDCANCEL, IDRETRY, IDYES, IDNO, IDCLOSE).
    internal const int IdOk = 1;
    internal const int IdCancel = 2;
    internal const int IdRetry = 4;
    internal const int IdYes = 6;
    internal const int IdNo = 7;
    internal const int IdClose = 8;

    // Native common button flags (TDCBF_*).
    internal const int FlagOk = 0x1;
    internal const int FlagYes = 0x2;
    internal const int FlagNo = 0x4;
    internal const int FlagCancel = 0x8;
    internal const int FlagRetry = 0x10;
    internal const int FlagClose = 0x20;

    // Native notification codes (TDN_*).
    internal const int Created = 0;
    internal const int ButtonClicked = 2;
    internal const int HyperlinkClicked = 3;
    internal const int RadioButtonClicked = 6;
    internal const int VerificationClicked = 8;

    public string WindowTitle;
    public string MainInstruction;
    public string Content;
    public string VerificationText;
    public string ExpandedInformation;
    public string ExpandedControlText;
    public string CollapsedControlText;
    public string Footer;
    public bool EnableHyperlinks;
    public bool AllowCancellation;
    public bool UseCommandLinks;
    public bool ExpandFooterArea;
    public int CommonButtons;
    public readonly List<KeyValuePair<int, string>> Buttons = new List<KeyValuePair<int, string>>();
    public readonly List<KeyValuePair<int, string>> RadioButtons = new List<KeyValuePair<int, string>>();
    public int DefaultButton;
    public int DefaultRadioButton;

    /// <summary>Width in dialog units as the native dialog takes it; 0 lets the dialog choose.</summary>
    public int Width;

    public Image MainIcon;
    public Image FooterIcon;

    /// <summary>
    /// Called with (notification, button id, hyperlink, verification checked); true keeps the dialog
    /// open after a button click, as S_FALSE does for the native callback.
    /// </summary>
    public Func<TaskDialogForm, int, int, string, bool, bool> Callback;
  }
}
