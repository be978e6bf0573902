/*
 * Maps each dialog name to a function that shows that dialog with fixed example arguments. Main
 * accepts a single argument that must be one of these names. Otherwise it prints the usage list
 * and returns 1. For a valid name it runs the matching entry, prints its result and returns 0.
 * Dialogs that return void go through Done, so every entry yields an object to print.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Lannetra.Components.ElsterUiLibrary;

namespace TaskDialogs
{
    /// <summary>
    /// Does a host program's part for the ELSTER task dialogs: shows the dialog named on the command
    /// line (the method name in ElsterTaskDialogs, or the class name of another dialog of its namespace) with
    /// example arguments and writes what it returns to the console.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Keys are looked up with the dictionary's default case-sensitive comparison, so the
        /// argument must match a name exactly. Each value runs only when it is chosen, so no dialog
        /// is built at start-up.
        /// </summary>
        private static readonly Dictionary<string, Func<object>> Dialogs = new Dictionary<string, Func<object>>
        {
            ["ShowDataProtectionDialogForLoge"] = () => Done(() => ElsterTaskDialogs.ShowDataProtectionDialogForLoge(null, 2019)),
            ["UserChoosedCurrentYearForDisplayInElsterCentral"] = () => ElsterTaskDialogs.UserChoosedCurrentYearForDisplayInElsterCentral("Das Jahr 2025 anzeigen"),
            ["UserDidReadEricDataProtectionNote"] = () => ElsterTaskDialogs.UserDidReadEricDataProtectionNote(null),
            ["UserDidReadTemporaryCertificateStoringNote"] = () => ElsterTaskDialogs.UserDidReadTemporaryCertificateStoringNote(null),
            ["ShowElsterTaskDialog"] = () => ElsterTaskDialogs.ShowElsterTaskDialog(null, "ELSTER", "Jetzt senden?",
                "Die Umsatzsteuer-Voranmeldung 01/2025 liegt im Ausgangskorb.", "Sie wird mit Ja gesendet.", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation),
            ["ShowElsterMessageTaskDialogWithHyperlink"] = () => ElsterTaskDialogs.ShowElsterMessageTaskDialogWithHyperlink(null, "ELSTER", "Neue Version",
                "Eine neue Version liegt bereit.", "Mehr dazu im Internet.", "<a href=\"https://www.example.org/\">www.example.org</a>", MessageBoxButtons.OK, MessageBoxIcon.Asterisk),
            ["ShowTaxCaseSendCheckTaskDialogYesNo"] = () => ElsterTaskDialogs.ShowTaxCaseSendCheckTaskDialogYesNo(IntPtr.Zero,
                "Die Prüfung fand Hinweise. Trotzdem senden?", details: "Zeile 3: Steuernummer fehlt"),
            ["ShowTaxCaseSendCheckTaskDialogOk"] = () => Done(() => ElsterTaskDialogs.ShowTaxCaseSendCheckTaskDialogOk(IntPtr.Zero,
                "Die Prüfung fand Fehler; der Fall wird nicht gesendet.", details: "Zeile 3: Steuernummer fehlt")),
            ["ShowTaxCaseOutputSuccessTaskDialog"] = () => Done(() => ElsterTaskDialogs.ShowTaxCaseOutputSuccessTaskDialog(IntPtr.Zero, "Die Prüfung fand keine Fehler.")),
            ["ShowTaxCasePutToOutboxTaskDialog"] = () => Done(() => ElsterTaskDialogs.ShowTaxCasePutToOutboxTaskDialog(IntPtr.Zero, "Der Fall liegt jetzt im Ausgangskorb.")),
            ["ShowMissingConfigurationTaskDialogAndStartConfig"] = () => Done(() => ElsterTaskDialogs.ShowMissingConfigurationTaskDialogAndStartConfig("LG",
                Path.Combine(Path.GetTempPath(), "TaskDialogs"))),
            ["ShowMissingConfigurationDialog"] = () => ElsterTaskDialogs.ShowMissingConfigurationDialog(),
            ["ShowNoCertificateDialog"] = () => ElsterTaskDialogs.ShowNoCertificateDialog(),
            ["ShowNoCertificateStickDialog"] = () => Done(ElsterTaskDialogs.ShowNoCertificateStickDialog),
            ["SendungenNoRightTaskDialog"] = () => new SendungenNoRightTaskDialog().Show(),
            ["SendungDeleteNoRightTaskDialog"] = () => new SendungDeleteNoRightTaskDialog().Show(),
            ["VersandNoRightTaskDialog"] = () => new VersandNoRightTaskDialog("Lohnsteuer-Anmeldung", "Muster GmbH").Show(),
        };

        [STAThread]
        private static int Main(string[] args)
        {
            // Anything other than exactly one argument, or a name not among the keys, ends here
            // without any dialog being shown.
            if (args.Length != 1 || !Dialogs.ContainsKey(args[0]))
            {
                // The usage text lists every key on its own indented line, in the dictionary's
                // enumeration order.
                Console.WriteLine("TaskDialogs.exe NAME, NAME one of:\n  " + string.Join("\n  ", Dialogs.Keys));
                return 1;
            }

            // Visual styles must be enabled before the first window is created, so these calls
            // come before the chosen dialog runs.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // String concatenation prints a null result as nothing after "returned".
            Console.WriteLine(args[0] + " returned " + Dialogs[args[0]]());
            return 0;
        }

        /// <summary>Shows a dialog that returns nothing.</summary>
        private static object Done(Action show)
        {
            // Runs the dialog call; the fixed text is returned so that Main prints a result for
            // void dialogs just as for the others.
            show();
            return "nothing (void)";
        }
    }
}
