/*
 * Builds and shows the ELSTER-related task dialogs of this library: consent notes for data
 * protection and for temporary certificate storage, the timespan choice for the ELSTER history,
 * and error and confirmation boxes for configuration, certificates and tax case sending. Most
 * helpers configure a dialog object, show it against the given parent and turn its result or
 * callback notifications into a DialogResult or bool. Consent answers are persisted through
 * Options, so a stored answer skips the dialog on later calls. The data-protection consent also
 * depends on the static VerificationBtnChecked, which that dialog's callback writes while it is
 * open and UserDidReadEricDataProtectionNote reads after it closes.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Lannetra.Common.UI.TaskDialog;
using Lannetra.Components.ElsterUtilities;
using Lannetra.Components.DataProtectionTaskDialogs;
using Lannetra.Components.GenerableTaskDialog;
using Lannetra.Components.ElsterUiLibrary.Properties;
using Lannetra.Components.GenerableTaskDialog.Controls;

namespace Lannetra.Components.ElsterUiLibrary
{
  public partial class ElsterTaskDialogs : TaskDialogBase
  {
    /// <summary>
    /// Static; holds the state of the box after the last click on it in a consent dialog.
    /// </summary>
    internal static bool VerificationBtnChecked = false;
    /// <summary>
    /// Used only by Open to record failures to start a document or link.
    /// </summary>
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    #region Diaglog für ELSTER-Historie

    /// <summary>
    /// Tells the user that the data of lockYear is blocked. It first tries the shared
    /// data-protection message box; if that method cannot be bound at run time and
    /// MissingMethodException is thrown, it builds a comparable TaskDialogBase with a footer link
    /// instead. The parent window is used only by that fallback, while the shared box receives
    /// null.
    /// </summary>
    public static void ShowDataProtectionDialogForLoge(IWin32Window parent, int lockYear)
    {
      var sMessage = string.Format(CultureInfo.InvariantCulture,
        "Der Zugriff auf diese Daten wurde in Lohn + Gehalt gesperrt. Sofern diese Daten hier angezeigt werden sollen, müssen die Vorgänge des Jahres {0} zunächst in Lohn + Gehalt entsperrt werden.",
        lockYear);
      try
      {
        DataProtectionTaskDialogs.DataProtectionTaskDialogs.GenericDataProtectionMessageBox(null, "Datenschutz",
          string.Format(CultureInfo.InvariantCulture, sMessage, lockYear), DataprotectionIcons.Hinweis,
          TaskDialogCommonButtons.Ok);
      }
      catch (MissingMethodException)
      {
        // Fallback
        var d = new TaskDialogBase
        {
          WindowTitle = "Datenschutz",
          MainInstruction = "Datenschutz",
          Content = sMessage,
          MainIcon = ETaskDialogIcon.ApplicationIcon,
          CommonButtons = TaskDialogCommonButtons.Ok,
          FooterIcon = ETaskDialogIcon.DataProtectionIcon,
          Footer = "<a href=\"https://www.vendor.example/dsgvo/\">Hier mehr erfahren</a>",
          EnableHyperlinks = true,
          AllowDialogCancellation = false,
          Callback = (taskDialog, args, data) =>
          {
            // The footer link is clickable only because EnableHyperlinks is set; each click is
            // handed to Open.
            if (args.Notification == ActiveTaskDialogNotification.HyperlinkClicked)
            {
              Open(args.Hyperlink);
            }

            return false;
          }
        };

        d.Show(parent);
      }
    }

    #endregion

    #region Diaglog für ELSTER-Zentrale

    /// <summary>
    /// Shows the timespan choice with the caller's text on the current-year radio button and no
    /// owner window. Returns true for current year and false for former years; without any radio
    /// click the value stays true, matching the preselected option.
    /// </summary>
    public static bool UserChoosedCurrentYearForDisplayInElsterCentral(string dynamicCurrentYearButtonText)
    {
      var d =
        new ChooseTimespanTaskDialog(
          dynamicCurrentYearButtonText);
      d.Show(null);
      return d.ButtonValue;
    }
    #endregion

    #region Einwilligungsdialog für den Datenschutz

    /// <summary>
    /// Consent dialog with a command link that opens the data-protection PDF, a verification box
    /// the user must tick, and OK and Cancel, where OK stays disabled until the box is ticked.
    /// </summary>
    internal class EricDataProtectionDialog : TaskDialogBase
    {
      public enum Commands
      {
        // ReSharper disable once InconsistentNaming
        ShowDataProtectionInfo = 100
      }

      /// <summary>
      /// If Initialize throws MissingMethodException, InitializeFallback sets the same fields
      /// except CustomMainIcon, so the dialog still appears without the custom icon.
      /// </summary>
      public EricDataProtectionDialog()
      {
        try
        {
          Initialize();
        }
        catch (MissingMethodException)
        {
          InitializeFallback();
        }
      }

      // ReSharper disable once InconsistentNaming
      public void Initialize()
      {
        windowTitle = "Datenschutz";
        mainInstruction = "Datenschutzhinweis durch die Finanzverwaltung";

        content =
          "Mit dieser Software werden personenbezogene Daten im Sinne des Art. 4 Nr. 1 Datenschutzgrundverordnung (DSGVO) und Art. 9 Abs. 1 DSGVO zum Zwecke der Verarbeitung erhoben. \n\nNeben den reinen Daten, die zur Steuerveranlagung benötigt werden, erhebt die Software Daten über die Art des Betriebssystems des Nutzers und übermittelt diese an die Finanzverwaltung. Diese Daten werden benötigt, um die ordnungsgemäße Verarbeitung der Daten sicherzustellen und Fehlern im Verarbeitungsprozess vorzubeugen. \n\nDie Nutzung der Daten erfolgt im Rahmen des Art. 6 Abs. 1 UAbs. 1 Buchst. e i.V.m. Abs. 3 UAbs. 1 Buchst. b DSGVO i.V.m. bundes- bzw. landesgesetzlicher Steuergesetze durch die Finanzverwaltung und nur für den genannten Zweck.\n\n\nUm fortfahren zu können, lesen Sie die \"Informationen zur Datenschutzgrundverordnung\", und bestätigen Sie deren Kenntnisnahme und die Kenntnisnahme dieses Datenschutzhinweises.";

        verificationText = "\"Informationen zur Datenschutzgrundverordnung\" zur Kenntnis genommen";

        flags =
          TaskDialogUnsafeNativeMethods.TASKDIALOG_FLAGS.TDF_USE_COMMAND_LINKS | // Buttonregion als Command-Ling
          TaskDialogUnsafeNativeMethods.TASKDIALOG_FLAGS.TDF_ALLOW_DIALOG_CANCELLATION; // Dialog kann abgebrochen werden
        commonButtons = TaskDialogCommonButtons.Ok | TaskDialogCommonButtons.Cancel;

        // The command link id is what the callback checks to open the PDF; making it the default
        // button means the preselected action opens the document rather than confirming with OK.
        buttonArray = new NativeDialogButton[]
        {
          new NativeDialogButton((int) Commands.ShowDataProtectionInfo,
            "Informationen zur Datenschutzgrundverordnung\n")
        };
        defaultButton = (int) Commands.ShowDataProtectionInfo;
        defaultRadioButton = 0;

        width = 330;

        mainIcon = ETaskDialogIcon.ApplicationIcon;
        footerIcon = ETaskDialogIcon.DataProtectionIcon;
        // This icon lookup is the one call InitializeFallback leaves out.
        CustomMainIcon = GetDatenschutzIcon(AllIcons.Datenschutz);

        callback = EricDataProtectionDialogCallback;
      }

      private void InitializeFallback()
      {
        windowTitle = "Datenschutz";
        mainInstruction = "Datenschutzhinweis durch die Finanzverwaltung";

        content =
          "Mit dieser Software werden personenbezogene Daten im Sinne des Art. 4 Nr. 1 Datenschutzgrundverordnung (DSGVO) und Art. 9 Abs. 1 DSGVO zum Zwecke der Verarbeitung erhoben. \n\nNeben den reinen Daten, die zur Steuerveranlagung benötigt werden, erhebt die Software Daten über die Art des Betriebssystems des Nutzers und übermittelt diese an die Finanzverwaltung. Diese Daten werden benötigt, um die ordnungsgemäße Verarbeitung der Daten sicherzustellen und Fehlern im Verarbeitungsprozess vorzubeugen. \n\nDie Nutzung der Daten erfolgt im Rahmen des Art. 6 Abs. 1 UAbs. 1 Buchst. e i.V.m. Abs. 3 UAbs. 1 Buchst. b DSGVO i.V.m. bundes- bzw. landesgesetzlicher Steuergesetze durch die Finanzverwaltung und nur für den genannten Zweck.\n\n\nUm fortfahren zu können, lesen Sie die \"Informationen zur Datenschutzgrundverordnung\", und bestätigen Sie deren Kenntnisnahme und die Kenntnisnahme dieses Datenschutzhinweises.";

        verificationText = "\"Informationen zur Datenschutzgrundverordnung\" zur Kenntnis genommen";

        flags =
          TaskDialogUnsafeNativeMethods.TASKDIALOG_FLAGS.TDF_USE_COMMAND_LINKS | // Buttonregion als Command-Ling
          TaskDialogUnsafeNativeMethods.TASKDIALOG_FLAGS.TDF_ALLOW_DIALOG_CANCELLATION; // Dialog kann abgebrochen werden
        commonButtons = TaskDialogCommonButtons.Ok | TaskDialogCommonButtons.Cancel;

        buttonArray = new NativeDialogButton[]
        {
          new NativeDialogButton((int) Commands.ShowDataProtectionInfo,
            "Informationen zur Datenschutzgrundverordnung\n")
        };
        defaultButton = (int) Commands.ShowDataProtectionInfo;
        defaultRadioButton = 0;

        width = 330;

        mainIcon = ETaskDialogIcon.ApplicationIcon;
        footerIcon = ETaskDialogIcon.DataProtectionIcon;

        callback = EricDataProtectionDialogCallback;
      }

      /// <summary>
      /// The callback is static and touches no instance state; its results reach the caller only
      /// through VerificationBtnChecked and the value Show returns.
      /// </summary>
      private static TaskDialogCallback EricDataProtectionDialogCallback
      {
        get
        {
          return (taskDialog, args, data) =>
          {
            var ret = false;
            switch (args.Notification)
            {
              case ActiveTaskDialogNotification.HyperlinkClicked:
                Open(args.Hyperlink);
                break;

              case ActiveTaskDialogNotification.ButtonClicked:
                switch (args.ButtonId)
                {
                  case (int) Commands.ShowDataProtectionInfo:
                    // The PDF is looked up in the ELSTER data directory taken from Options. Only
                    // this command button sets ret to true; clicks on OK and Cancel also reach
                    // this case but leave ret false.
                    Open(Path.Combine(Options.ElsterDataDir,
                      "EricDataProtectionNote.pdf"));
                    ret = true;
                    break;
                }

                break;

              // Fires on each tick and untick. The state is kept in a static field because the
              // caller reads it after Show has returned.
              case ActiveTaskDialogNotification.ClickVerificationBox:

                VerificationBtnChecked = args.VerificationFlagChecked; // Verwaltungsvariable setzen
                // The OK button is disabled at Created and enabled while the box is ticked.
                taskDialog.EnableButton((int) DialogResult.OK, args.VerificationFlagChecked);
                ret = true;
                break;

              case ActiveTaskDialogNotification.Created:
                taskDialog.EnableButton((int) DialogResult.OK, false);
                break;

              case ActiveTaskDialogNotification.Navigated:
                break;
            }

            return ret;
          };
        }
      }
    }

    /// <summary>
    /// Returns true at once when the note was confirmed earlier. Otherwise it shows the consent
    /// dialog and needs both an OK result and a ticked box; only then is the confirmation stored in
    /// Options. A cancel or a close returns false and stores nothing, so the dialog appears again
    /// on the next call.
    /// </summary>
    public static bool UserDidReadEricDataProtectionNote(IWin32Window parent)
    {
      if (Options.UserDidReadEricDataProtection)
      {
        return true;
      }

      if (new EricDataProtectionDialog().Show(parent) == (int) DialogResult.OK && VerificationBtnChecked) // Doppelte Sicherung
      {
        Options.UserDidReadEricDataProtection = true;
      }
      else
      {
        return false;
      }

      return true;
    }

    #endregion

    #region Einwilligungsdialog Zwischenspeicherung des Software-Zertifikates beim LSTB-Versand

    /// <summary>
    /// Yes/No consent to keeping the software certificate in a separate local database while LSTB
    /// data is sent. Initialize sets no callback, so the caller relies only on the value Show
    /// returns.
    /// </summary>
    internal class TemporaryCertificateStoringDialog : TaskDialogBase
    {
      public TemporaryCertificateStoringDialog()
      {
        Initialize();
      }

      public void Initialize()
      {
        windowTitle = "Datenschutz ELSTER";
        mainInstruction = "Speichern des Software Zertifikats";

        content =
          "Um sicherzustellen, dass Ihre LSTB-Protokolle auch nach einer Zertifikatsverlängerung oder -wechsel entschlüsselt werden können, speichern wir Ihr Software Zertifikat beim LSTB-Versand in einer separaten passwortgeschützten Datenbank. Nach erfolgreicher Abholung des LSTB-Protokolls wird es wieder gelöscht.\nDiese separate Datenbank ist nicht Bestandteil der Datensicherung und verbleibt lokal auf Ihrem Rechner.\r\n\r\nSind Sie mit der Zwischenspeicherung Ihres Software Zertifikats beim LSTB-Verstand einverstanden?";

        footer = "Hinweis: Sie können Ihr Einverständnis jederzeit in der ELSTER Konfiguration widerrufen";

        commonButtons = TaskDialogCommonButtons.YesNo;

        // No is the default button, so Enter declines.
        defaultButton = (int) DialogResult.No;

        width = 330;

        mainIcon = ETaskDialogIcon.ApplicationIcon;
        footerIcon = ETaskDialogIcon.DataProtectionIcon;
        CustomMainIcon = GetDatenschutzIcon(AllIcons.Datenschutz);
      }
    }

    /// <summary>
    /// A stored answer skips the dialog and is returned. Any answer other than Yes, closing
    /// included, stores a refusal.
    /// </summary>
    public static bool UserDidReadTemporaryCertificateStoringNote(IWin32Window parent)
    {
      if (Options.TemporaryCertificateStoringNoteRegKeyExists)
      {
        return Options.UserDidAcceptTemporaryCertificateStoringNote;
      }

      if (new TemporaryCertificateStoringDialog().Show(parent) == (int) DialogResult.Yes)
      {
        Options.UserDidAcceptTemporaryCertificateStoringNote = true;
        return true;
      }

      Options.UserDidAcceptTemporaryCertificateStoringNote = false;
      return false;
    }

    /// <summary>
    /// Lets other code in the assembly set the flag that UserDidReadEricDataProtectionNote requires
    /// alongside an OK result.
    /// </summary>
    internal static void SetVerificationBtnChecked(bool btnChecked)
    {
      VerificationBtnChecked = btnChecked;
    }

    #endregion

    #region Hilfsmethoden

    /// <summary>
    /// Starts resource, a file path or a link, with the system's default handler. Failures are
    /// logged as warnings and not rethrown, so a dialog callback that calls it keeps running.
    /// </summary>
    private static void Open(string resource)
    {
      try
      {
        // Mono opens no document through the shell (its xdg-open fallback never runs), so on
        // Unix xdg-open gets the document itself.
        Process.Start(Environment.OSVersion.Platform == PlatformID.Unix
          ? new ProcessStartInfo("xdg-open", "\"" + resource + "\"")
          : new ProcessStartInfo(resource));
      }
      catch (Exception e)
      {
        Log.Warn(e, "Fehler in ElsterTaskDialogs::Open");
      }
    }

    /// <summary>
    /// Shows a simple message task dialog. The content joins mainText and subText with a blank line
    /// between them, and the buttons and icon are translated from their MessageBox counterparts.
    /// The result comes from the ButtonClicked notification, not from the value Show returns.
    /// </summary>
    public static DialogResult ShowElsterTaskDialog(IWin32Window parent, string title, string mainInstruction,
      string mainText, string subText, MessageBoxButtons button, MessageBoxIcon icon)
    {
      // Stays Cancel only when no ButtonClicked notification arrives.
      var ret = DialogResult.Cancel;
      var d = new VistaTaskDialog();

      d.EnableHyperlinks = false;
      d.Content = mainText + "\r\n\r\n" + subText;
      d.MainInstruction = mainInstruction;
      d.WindowTitle = title;
      d.CommonButtons = GetVistaTaskDialogCommonButton(button);

      d.Callback = (dialog, args, data) =>
      {
        if (args.Notification == VistaTaskDialogNotification.ButtonClicked)
        {
          // These ids equal the values of DialogResult.OK, Yes and No. Any other clicked id yields
          // None.
          const int OKBUTTON = 1;
          const int YESBUTTON = 6;
          const int NOBUTTON = 7;

          switch (args.ButtonId)
          {
            case OKBUTTON:
              ret = DialogResult.OK;
              break;
            case YESBUTTON:
              ret = DialogResult.Yes;
              break;
            case NOBUTTON:
              ret = DialogResult.No;
              break;
            default:
              ret = DialogResult.None;
              break;
          }
        }

        return false;
      };
      d.MainIcon = GetVistaTaskDialogIcon(icon);
      d.Width = 150;

      d.Show(parent);
      return ret;
    }

    /// <summary>
    /// Works like ShowElsterTaskDialog but enables hyperlinks and puts the hyperlink text in the
    /// footer, so link markup there becomes clickable and is opened through Open. Only
    /// MessageBoxButtons.OK produces a button; every other value leaves CommonButtons at 0.
    /// </summary>
    public static DialogResult ShowElsterMessageTaskDialogWithHyperlink(IWin32Window parent, string title, string mainInstruction, string mainText, string subText, string hyperlink, MessageBoxButtons button, MessageBoxIcon icon)
    {
      var ret = DialogResult.Cancel;
      var d = new VistaTaskDialog();

      d.EnableHyperlinks = true;
      d.Content = mainText + "\r\n\r\n" + subText;
      d.MainInstruction = mainInstruction;
      d.WindowTitle = title;
      d.CommonButtons = button == MessageBoxButtons.OK ? VistaTaskDialogCommonButtons.Ok : 0;
      d.Footer = hyperlink; 

      d.Callback = (dialog, args, data) =>
      {
        if (args.Notification == VistaTaskDialogNotification.ButtonClicked)
        {
          // Any button click counts as OK; Cancel is returned only when no click notification
          // arrives.
          ret = DialogResult.OK;
        }

        if (args.Notification == VistaTaskDialogNotification.HyperlinkClicked)
        {
          Open(args.Hyperlink);
        }
        return false;
      };

      d.MainIcon = GetVistaTaskDialogIcon(icon);
      d.Width = 150;

      d.Show(parent);

      return ret;
    }

    /// <summary>
    /// Asks a Yes/No question about the send data with No preselected. Non-empty details go into an
    /// expandable area labelled Details; empty details set both texts to empty. Any result other
    /// than Yes, closing included, is reported as No.
    /// </summary>
    public static DialogResult ShowTaxCaseSendCheckTaskDialogYesNo(IntPtr parentWnd, string message, string title = "ELSTER", string mainInstruction = "Prüfung Versanddaten",
      string details = "")
    {
      const string detailsText = "Details";
      var hasDetails = !string.IsNullOrEmpty(details);

      var d = new VistaTaskDialog
      {
        EnableHyperlinks = false,
        MainInstruction = mainInstruction,
        Content = message,
        WindowTitle = title,
        ExpandedInformation = hasDetails ? details : string.Empty,
        CollapsedControlText = hasDetails ? detailsText : string.Empty,
        ExpandFooterArea = true,
        CommonButtons = VistaTaskDialogCommonButtons.Yes | VistaTaskDialogCommonButtons.No,
        DefaultButton = (int) DialogResult.No,
        MainIcon = VistaTaskDialogIcon.Warning,
        Width = 220
      };

      if (d.Show(parentWnd) == (int) DialogResult.Yes)
      {
        return DialogResult.Yes;
      }

      return DialogResult.No;
    }

    /// <summary>
    /// Uses the same layout as the Yes/No variant but offers only OK, and no result is returned.
    /// </summary>
    public static void ShowTaxCaseSendCheckTaskDialogOk(IntPtr parentWnd, string message, string title = "ELSTER", string mainInstruction = "Prüfung Versanddaten",
      string details = "")
    {
      const string detailsText = "Details";
      var hasDetails = !string.IsNullOrEmpty(details);

      var d = new VistaTaskDialog
      {
        EnableHyperlinks = false,
        MainInstruction = mainInstruction,
        Content = message,
        WindowTitle = title,
        ExpandedInformation = hasDetails ? details : string.Empty,
        CollapsedControlText = hasDetails ? detailsText : string.Empty,
        ExpandFooterArea = true,
        CommonButtons = VistaTaskDialogCommonButtons.Ok,
        MainIcon = VistaTaskDialogIcon.Warning,
        Width = 220
      };

      d.Show(parentWnd);
    }

    /// <summary>
    /// Shows a success message with OK and the gray shield icon, without a details area.
    /// </summary>
    public static void ShowTaxCaseOutputSuccessTaskDialog(IntPtr parentWnd, string message, string title = "ELSTER", string mainInstruction = "Prüfung Versanddaten")
    {
      var d = new VistaTaskDialog
      {
        EnableHyperlinks = false,
        MainInstruction = mainInstruction,
        Content = message,
        WindowTitle = title,
        ExpandFooterArea = true,
        CommonButtons = VistaTaskDialogCommonButtons.Ok,
        MainIcon = VistaTaskDialogIcon.ShieldGray,
        Width = 220
      };

      d.Show(parentWnd);
    }

    /// <summary>
    /// Shows the outbox notice like the success dialog, but without ExpandFooterArea and with an
    /// empty main instruction by default.
    /// </summary>
    public static void ShowTaxCasePutToOutboxTaskDialog(IntPtr parentWnd, string message, string title = "ELSTER", string mainInstruction = "")
    {
      var d = new VistaTaskDialog
      {
        EnableHyperlinks = false,
        MainInstruction = mainInstruction,
        Content = message,
        WindowTitle = title,
        CommonButtons = VistaTaskDialogCommonButtons.Ok,
        MainIcon = VistaTaskDialogIcon.ShieldGray,
        Width = 220
      };

      d.Show(parentWnd);
    }

    /// <summary>
    /// Maps only OK and YesNo. Every other MessageBoxButtons value gives 0, meaning no common
    /// buttons are set.
    /// </summary>
    private static VistaTaskDialogCommonButtons GetVistaTaskDialogCommonButton(MessageBoxButtons button)
    {
      switch (button)
      {
        case MessageBoxButtons.OK:
          return VistaTaskDialogCommonButtons.Ok;
        case MessageBoxButtons.YesNo:
          return VistaTaskDialogCommonButtons.Yes | VistaTaskDialogCommonButtons.No;
      }

      return 0;
    }

    /// <summary>
    /// Hand, Asterisk and Exclamation share their values with MessageBoxIcon.Error, Information and
    /// Warning, so those map too; Information therefore shows the gray shield. Any other icon gives
    /// 0.
    /// </summary>
    private static VistaTaskDialogIcon GetVistaTaskDialogIcon(MessageBoxIcon icon)
    {
      switch (icon)
      {
        case MessageBoxIcon.Hand:
          return VistaTaskDialogIcon.BigIconError;
        case MessageBoxIcon.Asterisk:
          return VistaTaskDialogIcon.ShieldGray;
        case MessageBoxIcon.Exclamation:
          return VistaTaskDialogIcon.Warning;
      }

      return 0;
    }

    #endregion

    #region Elsterkonfiguration benötigt

    /// <summary>
    /// Starts the ELSTER configuration only when the user answers Yes. The wait cursor set before
    /// the call is restored in finally, even when RunElsterConfig throws.
    /// </summary>
    public static void ShowMissingConfigurationTaskDialogAndStartConfig(string appId, string dataPath)
    {
      // Anzeige des Messageboxen
      var buttonResult = ShowMissingConfigurationDialog();

      if (buttonResult != DialogResult.Yes)
      {
        return;
      }

      Cursor.Current = Cursors.WaitCursor;
      try
      {
        Helper.RunElsterConfig(appId, dataPath, null);
      }
      finally
      {
        Cursor.Current = Cursors.Default;
      }
    }

    /// <summary>
    /// Yes/No question with the gray shield icon and no owner window. The caller receives Yes, No,
    /// None or Cancel as ShowElsterTaskDialog maps them.
    /// </summary>
    public static DialogResult ShowMissingConfigurationDialog()
    {
      return ShowElsterTaskDialog(null,
        Resources.ElsterConfiguration,
        Resources.MissingConfigurationMainInstruction,
        Resources.MissingConfigurationAccess1,
        Resources.MissingConfigurationAccess2,
        MessageBoxButtons.YesNo,
        MessageBoxIcon.Asterisk);
    }

    #endregion

    #region Elster Zertifikat nicht gefunden

    /// <summary>
    /// OK-only error box about an inaccessible certificate; clicking OK returns DialogResult.OK.
    /// </summary>
    public static DialogResult ShowNoCertificateDialog()
    {
      return ShowElsterTaskDialog(null,
        Resources.ElsterDataTransmission,
        Resources.NoCertificateAccessMainInstruction,
        Resources.NoCertificateAccess1,
        Resources.NoCertificateAccess3,
        MessageBoxButtons.OK,
        MessageBoxIcon.Hand);
    }

    /// <summary>
    /// Uses the same title and main instruction as ShowNoCertificateDialog but the
    /// certificate-stick texts, and discards the result.
    /// </summary>
    public static void ShowNoCertificateStickDialog()
    {
      ShowElsterTaskDialog(null,
        Resources.ElsterDataTransmission,
        Resources.NoCertificateAccessMainInstruction,
        Resources.NoCertificateStickAccess1,
        Resources.NoCertificateStickAccess2,
        MessageBoxButtons.OK,
        MessageBoxIcon.Hand);
    }

    #endregion
  }
}
