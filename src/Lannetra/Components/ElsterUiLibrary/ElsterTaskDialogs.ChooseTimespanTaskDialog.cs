/*
 * Lets the user choose whether the ELSTER records of the current year or of former years are
 * shown, using two radio buttons in a warning task dialog. The constructors call Initialize, which
 * fills the base class fields. Its callback records the last clicked radio button in ButtonValue,
 * and the caller reads that value after the dialog closes.
 */
using Lannetra.Components.GenerableTaskDialog;
using Lannetra.Components.GenerableTaskDialog.Controls;
namespace Lannetra.Components.ElsterUiLibrary
{
  public partial class ElsterTaskDialogs
  {
    internal class ChooseTimespanTaskDialog : TaskDialogBase
    {
      /// <summary>
      /// These values are the radio button ids handed to the native dialog and compared in the
      /// callback; defaultRadioButton uses currentYear as well.
      /// </summary>
      public enum RadioButtons
      {
        // ReSharper disable once InconsistentNaming
        currentYear = 200,
        // ReSharper disable once InconsistentNaming
        formerYears = 201
      }

      /// <summary>
      /// Starts true to match the preselected current-year radio button, because only an actual
      /// click changes it.
      /// </summary>
      public bool ButtonValue { get; private set; } = true;
      private string _currentYearButtonText = "Aktuelles Jahr anzeigen";
      
      public ChooseTimespanTaskDialog()
      {
        Initialize();
      }
      /// <summary>
      /// The custom text replaces only the current-year label and must be stored before Initialize
      /// runs, since Initialize copies it into the radio button array.
      /// </summary>
      public ChooseTimespanTaskDialog(string currentYearButtonText)
      {
        _currentYearButtonText = currentYearButtonText;
        Initialize();
      }
      public void Initialize()
      {
        windowTitle = "ELSTER-Historie Zeitraumauswahl";
        mainInstruction = "Ihre ELSTER-Datensätze können nicht alle gemeinsam angezeigt werden.";
        content = "Bitte wählen Sie den gewünschten Zeitraum aus:";
        verificationText = "";
        expandedInformation = "";
        expandedControlText = "";
        collapsedControlText = "";
        footer = "Bitte beachten Sie:\r\nUm nach der Auswahl einen anderen Zeitraum zu wählen, müssen Sie die ELSTER-Zentrale / Antwortzentrale schließen und erneut starten.";
        flags = 0;
        commonButtons = 0;
        
        buttonArray = new NativeDialogButton[0];
        radioButtonArray = new NativeDialogButton[]
        {
          new NativeDialogButton((int)RadioButtons.currentYear, _currentYearButtonText),
          new NativeDialogButton((int)RadioButtons.formerYears, "Frühere Jahre anzeigen"),
        };
        defaultButton = 0;
        defaultRadioButton = (int)RadioButtons.currentYear;

        width = 0;
        mainIcon = ETaskDialogIcon.Warning;
        footerIcon = 0;
        CustomMainIcon = null;
        CustomFooterIcon = null;

        callback = ChooseTimespanTaskDialogCallback;
        callbackData = null;
      }
      private TaskDialogCallback ChooseTimespanTaskDialogCallback
      {
        get
        {
          return (taskDialog, args, data) =>
          {
            switch (args.Notification)
            {
              case ActiveTaskDialogNotification.RadioButtonClicked:
                // A click on any id other than currentYear, here formerYears, sets false.
                ButtonValue = args.ButtonId == (int)RadioButtons.currentYear;
                break;
            }

            return false;
          };
        }
      }
    }
  }
}
