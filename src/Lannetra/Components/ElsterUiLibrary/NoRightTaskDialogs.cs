/*
 * Three rights-check notices, each filling every base field in an Initialize called from its
 * constructor, with fixed texts, only an OK button and no callback. One reports that faulty sends
 * are deleted only for firms the user has rights for, one reports missing rights for a firm's
 * sends, and one reports that a send is skipped.
 */
using Lannetra.Components.GenerableTaskDialog;
using Lannetra.Components.GenerableTaskDialog.Controls;
namespace Lannetra.Components.ElsterUiLibrary
{
  public class SendungDeleteNoRightTaskDialog : TaskDialogBase
  {
    public SendungDeleteNoRightTaskDialog()
    {
      Initialize();
    }
    public void Initialize()
    {
      windowTitle = "Rechteprüfung";
      mainInstruction = "Sie haben nicht für alle Firmen mit fehlerhaften Sendungen die notwendigen Rechte. Es werden daher nur die Vorgänge der Firmen gelöscht, für die Sie auch die erforderlichen Rechte haben.";
      content = "";
      verificationText = "";
      expandedInformation = "";
      expandedControlText = "";
      collapsedControlText = "";
      footer = "";
      flags = 0;
      commonButtons = TaskDialogCommonButtons.Ok;
      buttonArray = new NativeDialogButton[0];
      radioButtonArray = new NativeDialogButton[0];
      defaultButton = 0;
      defaultRadioButton = 0;
      width = 0;
      // This partial-delete notice uses the error icon for both main and footer areas, while the
      // other two use the information icon.
      mainIcon = ETaskDialogIcon.Error;
      footerIcon = ETaskDialogIcon.Error;
      CustomMainIcon = null;
      CustomFooterIcon = null;
      callback = null;
      callbackData = null;
    }
  }
  public class SendungenNoRightTaskDialog : TaskDialogBase
  {
    public SendungenNoRightTaskDialog()
    {
      Initialize();
    }
    public void Initialize()
    {
      windowTitle = "Rechteprüfung";
      mainInstruction = "Für Sendungen der gewählten Firma haben Sie keine Benutzerrechte.";
      content = "";
      verificationText = "";
      expandedInformation = "";
      expandedControlText = "";
      collapsedControlText = "";
      footer = "";
      flags = 0;
      commonButtons = TaskDialogCommonButtons.Ok;
      buttonArray = new NativeDialogButton[0];
      radioButtonArray = new NativeDialogButton[0];
      defaultButton = 0;
      defaultRadioButton = 0;
      width = 0;
      mainIcon = ETaskDialogIcon.Information;
      footerIcon = ETaskDialogIcon.Information;
      CustomMainIcon = null;
      CustomFooterIcon = null;
      callback = null;
      callbackData = null;
    }
  }
  public class VersandNoRightTaskDialog : TaskDialogBase
  {
    public VersandNoRightTaskDialog(string datenArt, string firma)
    {
      Initialize(datenArt, firma);
    }
    /// <summary>
    /// Takes the texts again as parameters, so calling it a second time rebuilds the instruction
    /// for another kind of data or another firm.
    /// </summary>
    public void Initialize(string datenArt, string firma)
    {
      windowTitle = "Rechteprüfung";
      // datenArt and firma are inserted as given. The dialog only informs the user that the item
      // is skipped and offers no way to cancel the send.
      mainInstruction = $"Die {datenArt} der Firma {firma} kann nicht versendet werden, weil Sie für Vorgänge dieser Firma keine Benutzerrechte haben. \nSie wird daher beim Versand übersprungen.";
      content = "";
      verificationText = "";
      expandedInformation = "";
      expandedControlText = "";
      collapsedControlText = "";
      footer = "";
      flags = 0;
      commonButtons = TaskDialogCommonButtons.Ok;
      buttonArray = new NativeDialogButton[0];
      radioButtonArray = new NativeDialogButton[0];
      defaultButton = 0;
      defaultRadioButton = 0;
      width = 0;
      mainIcon = ETaskDialogIcon.Information;
      footerIcon = ETaskDialogIcon.Information;
      CustomMainIcon = null;
      CustomFooterIcon = null;
      callback = null;
      callbackData = null;
    }
  }
}
