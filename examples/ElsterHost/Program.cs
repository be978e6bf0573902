using System;
using System.Linq;
using System.Windows.Forms;
using Lannetra.Components.ElsterUtilities;
using Valvavel.Components.ElsterControl20;

namespace ElsterHost
{
    /// <summary>
    /// Does the host application's part for the ELSTER-Zentrale: a window with ElsterContainer
    /// (/container:single, the default) or ElsterTabContainer (/container:tab) that gets the data
    /// path and application id of the command line and shows the outbox or (/view:history) the history;
    /// /printpreview: then calls PrintPreview: with the LStB XML of that file (single) or with that case GUID (tab);
    /// or (/container:tallatix) the Tallatix container, which loads by itself and asks the host
    /// through its events (/companies:GUID,GUID the active companies).
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var flags = new CommandLineParser(Environment.CommandLine).Flags.ToList();
            Func<string, string, string> flag = (name, fallback) =>
                flags.Where(f => string.Equals(f.Option, name, StringComparison.OrdinalIgnoreCase)).Select(f => f.Argument).DefaultIfEmpty(fallback).First();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (flag("container", "single") == "tallatix")
                Application.Run(new TallatixHostForm(flag("companies", string.Empty)));
            else
                Application.Run(new HostForm(flag("datapath", string.Empty), flag("appid", "LG"),
                                             flag("view", "outbox"), flag("container", "single"), flag("printpreview", string.Empty)));
        }
    }

    internal class HostForm : Form
    {
        public HostForm(string dataPath, string appId, string view, string container, string printPreview)
        {
            Text = "ELSTER-Zentrale (" + appId + ")";
            ClientSize = new System.Drawing.Size(1000, 640);

            var control = container == "tab" ? (UserControl)new ElsterTabContainer() : new ElsterContainer();
            control.Dock = DockStyle.Fill;
            Controls.Add(control);

            // The host calls the COM interface before the control loads (the outbox's Load sizes the
            // send button for the app id); the print preview once its window is there.
            var elster = (IElsterContainer20)control;
            elster.SetDataPath(dataPath);
            elster.SetAppId(appId);
            if (view == "history")
                elster.ShowHistory();
            else
                elster.ShowOutbox();
            if (printPreview.Length > 0)
                Shown += (sender, e) => elster.PrintPreview(container == "tab" ? printPreview : System.IO.File.ReadAllText(printPreview), Handle.ToInt32());
        }
    }

    /// <summary>
    /// The host of the Tallatix container: answers the container's events and writes each one to the
    /// console; the title shows the help id of the shown list. CloseClick closes the window.
    /// </summary>
    internal class TallatixHostForm : Form
    {
        public TallatixHostForm(string companies)
        {
            Text = "ELSTER-Zentrale (Tallatix)";
            ClientSize = new System.Drawing.Size(1000, 640);

            var control = new Tallatix.Components.ElsterControl.ElsterTabContainer { Dock = DockStyle.Fill };
            control.ActiveCompanies += (out string activeCompanies, int mode, string progPath) =>
            {
                activeCompanies = companies;
                Console.WriteLine("ActiveCompanies " + mode + ": " + companies);
            };
            control.ElsterRights += (string rightsRequest, out bool rights) =>
            {
                rights = true;
                Console.WriteLine("ElsterRights " + rightsRequest + ": yes");
            };
            control.SetActiveControlId += id =>
            {
                Text = "ELSTER-Zentrale (Tallatix) - Hilfe " + id;
                Console.WriteLine("SetActiveControlId " + id);
            };
            control.CloseClick += () =>
            {
                Console.WriteLine("CloseClick");
                Close();
            };
            Controls.Add(control);
        }
    }
}
