/*
 * Hosts the ELSTER configuration wizard as a dialog form. The constructor reads command-line
 * options and initialises the config and options controllers. It then builds the pages, adding the
 * test and support option pages only when their options are on, and wires load, page-change, close
 * and button handlers. Leaving a page is blocked while its input fails validation. Closing
 * validates, may ask whether to keep changes, saves through ConfigController and sets the program
 * exit code: 0 after a successful save, -1 otherwise. Help requests pick a context ID by page, and
 * one window message starts an online check on a worker thread.
 */
namespace Valvavel.Components.ElsterConfig.View
{
    using Tallatix.WizardFramework; 
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Resources;
    using System.Threading;
    using System.Windows.Forms;

    using Lannetra.Common.UI.TaskDialog;

    using Valvavel.Components.ElsterConfig.Controller;
    using Valvavel.Components.ElsterConfig.Data;
    using Valvavel.Components.ElsterConfig.Properties;

    using Lannetra.Components.ElsterAccess;
    using Lannetra.Components.ElsterUtilities;
    using LxHhlp10;
    using Lannetra.Common.WebHelp;
    using Lannetra.Components.ElsterInternals;



    internal sealed class ElsterConfigSheet : WizardFormDPI
    {
        #region manual update - don't erase
        
        /// <summary>
        /// Set from the page command-line option. Values 1 to 3 select wizard pages 0 to 2; 0,
        /// negative or larger values select page 0.
        /// </summary>
        private int _page;

        #endregion manual update - don't erase

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        #region Properties

        public ElsterConfigPageDataSupplier PageDataSupplier { get; private set; }
        public ElsterConfigPageCertificate PageCertificates { get; private set; }
        public ElsterConfigPageProxy PageProxy { get; private set; }
        public ElsterConfigPageOptions PageOptions { get; private set; }
        public ElsterConfigPageSupportOptions PageSupportOptions { get; private set; }

        #endregion

        #region MethodsPrivate

        /// <summary>
        /// Constructor
        /// </summary>
        public ElsterConfigSheet()
        {
            this.InitializeComponent();
            // Must run after InitializeComponent, because it replaces the caption set there, and
            // before InitializePages, because it calls Init on the controllers the pages are then
            // given.
            this.ParseCommandLine();
            // A forced shutdown has closed and disposed the sheet; nothing more is set up.
            if (this.IsDisposed)
            {
                return;
            }

            this.InitializePages();

            this.Load += this.ElsterConfigsheetLoad;

            // Cancel skips validation, so the user can leave with invalid input. Escape and Enter
            // are mapped to Cancel and OK.
            this.GetButton(Buttons.Cancel).CausesValidation = false;
            this.CancelButton = this.GetButton(Buttons.Cancel);
            this.AcceptButton = this.GetButton(Buttons.OK);
            this.AcceptButton.DialogResult = DialogResult.OK;

            this.Selecting += this.ElsterConfigsheetSelecting;
            this.Closing += this.ElsterConfigsheetClosing;

            this.GetButton(Buttons.Cancel).Click += this.ElsterConfigsheetClick;
            // Setting OK here makes the Closing handler save without asking whether to keep
            // changes.
            this.GetButton(Buttons.OK).Click += (c, e) => { this.DialogResult = DialogResult.OK; };

            // Showing the form minimised and then restoring it happens only after all handlers and
            // pages are in place.
            this.PerformDPIAdaption();

            // ContainerControl.SetTopLevel and ContainerControl.PerformAutoScale uses Control.Select 
            // that can cause a Wizard Selecting process
            // to prevent this we have to call Control.Select in initially state
            // wait for real activation       
            this.WindowState = FormWindowState.Minimized;
            this.Show();
            this.WindowState = FormWindowState.Normal;
        }

        private void InitializePages()
        {
            this.PageDataSupplier = new ElsterConfigPageDataSupplier();
            this.PageCertificates = new ElsterConfigPageCertificate();
            this.PageProxy = new ElsterConfigPageProxy();
            this.PageOptions = new ElsterConfigPageOptions();
            this.PageSupportOptions = new ElsterConfigPageSupportOptions();
            
            // The certificate page is always initialised; the option pages only when they will be
            // added. Both option pages share the same OptionsController.
            this.PageCertificates.Initialize(ControllerFactory.ConfigController);

            if (ShowElsterTestOptionPage)
            {
                this.PageOptions.Initialize(ControllerFactory.OptionsController);
            }      

            if (ShowElsterSupportOptionPage)
            {
                this.PageSupportOptions.Initialize(ControllerFactory.OptionsController);
            }

            // If adding any page throws, all five page objects are disposed, including any that
            // were never added, and the exception is rethrown to the constructor.
            try
            {
                this.Add(this.PageDataSupplier.Title, this.PageDataSupplier);
                this.Add(this.PageCertificates.Title, this.PageCertificates);
                this.Add(this.PageProxy.Title, this.PageProxy);
                if (ShowElsterTestOptionPage)
                {
                    this.Add(this.PageOptions.Title, this.PageOptions);
                }
                if (ShowElsterSupportOptionPage)
                {
                    this.Add(this.PageSupportOptions.Title, this.PageSupportOptions);
                }
            }
            catch
            {
                this.PageDataSupplier.Dispose();
                this.PageCertificates.Dispose();
                this.PageProxy.Dispose();
                this.PageOptions.Dispose();
                this.PageSupportOptions.Dispose();

                throw;
            }
        }


        private void AddVersionLabel()
        {
            var inAssemblyVersion = Version.Parse(ElsterVersion.GetElsterLongVersion());
            var theLabel = new System.Windows.Forms.Label
            {
                AutoSize = true,
                Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, "ELSTER-Version: {0:00}.{1:00}", inAssemblyVersion.Major, inAssemblyVersion.Minor),
                Size = new System.Drawing.Size(10, 25),
                
                Margin = new Padding(50, 0, 5, 8),

                Visible = true
            };

            // Wenn Eric/File-Version kleiner ist als Eric/Version soll die Version aus Eric/Version benutzt werden.
            string version;
            string FileVersion;
            using (var creator = new ElsterAccessCreator())
            {
                // Version.Parse throws on a string that is not a dotted number; that exception
                // reaches the catch blocks in ParseCommandLine.
                version = creator.CreateEricUtilities().GetEricVersion();
                FileVersion = EricVersion.GetEricFileVersionInMajorMinorFormat();
                // Compared as versions, so "10.2" is newer than "9.1".
                version = Version.Parse(version).CompareTo(Version.Parse(FileVersion)) > 0 ? version : FileVersion;
            }

            var versionLabel = new System.Windows.Forms.Label
            {
                AutoSize = true,
                Text = String.Format(System.Globalization.CultureInfo.InvariantCulture, 
                "ERiC-Version: {0}", version),
                Size = new System.Drawing.Size(10, 25),

                Margin = new Padding(60, 0, 5, 8),

                Visible = true
            };
            // The ELSTER version label is placed before the ERiC version label.
            AddCustomButton(theLabel);
            AddCustomButton(versionLabel);

        }

        /// <param name="sender">.</param>
        /// <param name="e">.</param>
        private void ElsterConfigsheetClick(object sender, System.EventArgs e)
        {
            // -1 when the sheet's DialogResult is Cancel; otherwise 0 or -1, depending on whether
            // Save succeeds.
            if (this.DialogResult == DialogResult.Cancel)
            {
                Program.SetExitCode(-1);
            }
            else
            {
                Program.SetExitCode(ControllerFactory.ConfigController.Save() ? 0 : -1);
            }
        }

        #region PropertiesPrivate

        /// <summary>
        /// Gets a value indicating whether to use new ELSTER transmission.
        /// </summary>
        /// <value><c>true</c> if [should use new ELSTER transmission]; otherwise, <c>false</c>.</value>
        private static bool UseNewElsterTransmission
        {
            // Reads a global ElsterUtilities option each time it is accessed; nothing is cached in
            // the sheet.
            get { return Lannetra.Components.ElsterUtilities.Options.ActivateNewElsterTransmission; }
        }

        /// <summary>
        /// Gets a value indicating whether to show ELSTER testing option page.
        /// </summary>
        /// <value><c>true</c> if [should show ELSTER testing option page]</value>
        private static bool ShowElsterTestOptionPage
        {
            get { return Lannetra.Components.ElsterUtilities.Options.ActivateTestOptionPage;}
        }

        /// <summary>
        /// Gets a value indicating whether to show ELSTER support option page.
        /// </summary>
        /// <value><c>true</c> if [should show ELSTER support option page]</value>
        private static bool ShowElsterSupportOptionPage
        {
            get { return Lannetra.Components.ElsterUtilities.Options.ActivateSupportOptionPage; }
        }
        #endregion

        #region manual update - don't erase
        /// <summary>
        /// The exit code is set to -1 first, so any close that does not reach a successful Save
        /// ends with -1.
        /// </summary>
        private void ElsterConfigsheetClosing(object sender, CancelEventArgs e)
        {
            // Default bei Beendigung ohne Button: ERROR CLOSE
            Program.SetExitCode(-1);

            // Exception abfangen
            if (this.ActiveWizardItem == null)
            {
                // Without an active page the close goes ahead with exit code -1 and no save.
                return;
            }

            // A failed save of support options has shown its hint; the window stays open.
            if (ShowElsterSupportOptionPage && this.DialogResult != DialogResult.Cancel && !PageSupportOptions.SaveSupportOptions())
            {
                e.Cancel = true;
                return;
            }

            ConfigController controller = ControllerFactory.ConfigController;
            
            // Wurden eingabe-seitig Fehler gefunden, muss das Schließen des Sheets unterdrückt werden
            if (this.DialogResult == DialogResult.Cancel && !controller.IsSaveAllowed)
            {
                // A Cancel after failed validation closes at once, without asking or saving.
                return;
            }

            // Eingabedaten validieren
            ElsterConfigPageBase page = this.ActiveWizardItem.Page as ElsterConfigPageBase;

            // OK, Yes and None validate the active page. An invalid page records IsSaveAllowed as
            // false and cancels the close.
            if (this.DialogResult == DialogResult.OK || this.DialogResult == DialogResult.Yes || this.DialogResult == DialogResult.None)
            {
                if (page != null)
                {                    
                    controller.IsSaveAllowed = page.Validate();
                    e.Cancel = !controller.IsSaveAllowed;
                }
            }

            if (e.Cancel)
            {
                return;
            }

            // keine Daten geändert
            if (!controller.IsChanged)
            {
                // Unchanged data closes without a prompt; the exit code stays -1.
                return;
            }

            // OK saves without asking. Any other result asks Yes/No/Cancel: No closes without
            // saving, and Cancel keeps the sheet open.
            DialogResult result = DialogResult.Yes;

            if (this.DialogResult != DialogResult.OK)
            {
                result = MessageBox.Show(Resources.DataChangedQuestion,
                                            Resources.Hint,
                                            MessageBoxButtons.YesNoCancel);
            }

            if (result != DialogResult.Cancel)
            {
                if (result == DialogResult.Yes && controller.IsChanged)
                {
                    // Eingabedaten validieren
                    if (page != null)
                    {
                        // The page is validated again here because a Cancel close skipped the
                        // first validation.
                        controller.IsSaveAllowed = page.Validate();
                        e.Cancel = !controller.IsSaveAllowed;
                    }

                    if (!e.Cancel)
                    {
                        // Daten ins XML schreiben
                        Program.SetExitCode(ControllerFactory.ConfigController.Save() ? 0 : -1);
                    }
                }
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <remarks>
        /// hier wird beim "Selectieren" mit dem Schritt weiter gegangen. Wird <see cref="CancelEventArgs"><c>Cancel</c></see> 
        /// true geliefert, bleibt die aktuelle Seite aktiv.
        /// </remarks>
        /// <param name="sender">.</param>
        /// <param name="e">.</param>
        private void ElsterConfigsheetSelecting(object sender, WizardCancelEventArgs e)
        {
            // Exception abfangen
            if (this.ActiveWizardItem == null)
            {
                return;
            }

            // Pages that are not ElsterConfigPageBase are never validated, so the selection change
            // goes ahead.
            var wizardpage = this.ActiveWizardItem.Page as ElsterConfigPageBase;
            if (wizardpage == null)
            {
                // Wizard-Pages unterschiedlichen Typs sind unzulässig
                return;
            }

            // Keeps the current page selected while its input is invalid.
            e.Cancel = !wizardpage.Validate();
        }

        /// <remarks>
        /// Ereignis vom Typ <see cref="Form.Load"><c>Load</c></see> 
        /// </remarks>
        private void ElsterConfigsheetLoad(object sender, System.EventArgs e)
        {
            // Init Page
            if (_page > 0)
            {
                // For example, page 3 opens the third page, which is the proxy page in the order
                // the pages are added.
                switch (_page)
                {
                    case 1:
                        this.Select(0);
                        break;
                    case 2:
                        this.Select(1);
                        break;
                    case 3:
                        this.Select(2);
                        break;
                    default:
                        this.Select(0);
                        break;
                }
            }
            else
            {
                this.Select(0);
            }
        }
        #endregion manual update - don't erase

        #endregion
        protected override void OnHelpRequested(HelpEventArgs helpEventArgs)
        {
            // Any page other than the three checked below, such as the option pages, keeps this
            // default context ID.
            var contextId = 131283; // Default: Allgemein
            // Folder of the help file, read from the registry; the file name is appended below.
            var helpFilePath = RegUtil.GetRegString(@"HKEY_LOCAL_MACHINE\SOFTWARE\Tallatix\Elektronische Steueranmeldung\Verzeichnisse\Hilfe");

            if (SelectedPage is ElsterConfigPageDataSupplier)
            {
                contextId = 134088; // Datenlieferant
            }
            else if (SelectedPage is ElsterConfigPageProxy)
            {
                contextId = 134084; // Internetzugang über Proxy
            }
            else if (SelectedPage is ElsterConfigPageCertificate)
            {
                contextId = 134087; // Persönliche Elster-Zertifikate
            }

            var helpFileName = "LxElster.chm";
            helpFilePath = Path.Combine(helpFilePath, helpFileName);
            // In der ELSTER-Konfiguration keine Webhilfe vorschalten
            try
            {

                // ShowHelp returns the help target. Only the local-framework target calls the
                // local help component with the full file path and context ID.
                var do_call = HelpCaller.Instance.ShowHelp(helpFileName, contextId.ToString(), false);
                if (do_call == HelpCaller.HelpTargetLocation.HelpTarget_FrameWork_Local)
                {
                    ILXHelp2 lxHelp = new LXHelpClass();
                    lxHelp.CallHelp(0, helpFilePath, 15, contextId);
                }
                // HelpRequested wird hier, entgegen aller Dokumentation, mit Handled=false gekommen.
                helpEventArgs.Handled = true;
            }
            catch (Exception err)
            {
                // On failure a warning is shown and Handled stays false.
                MessageBox.Show("Hilfe kann nicht angezeigt werden:\n " + err.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Replaced on each matching message; earlier threads keep running but are no longer
        /// referenced.
        /// </summary>
        private IsOnline _onlineThread;
        private Thread _workerThread;

        /// <summary>
        /// Benutzer-definierte Fensternachricht behandeln in der ELSTER-Konfiguration
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // For message 129, an IsOnline worker starts on a new thread before the message is
            // passed to the base handler.
            if (m.Msg == 129)
            {
                _onlineThread = new IsOnline();
                _workerThread = new Thread(_onlineThread.DoWork);

                _workerThread.Start();
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Verarbeitet die Kommandozeilenparameter
        /// </summary>
        private void ParseCommandLine()
        {
            // Both stay empty when their options are missing and are then passed to the
            // controllers as empty strings.
            string appId = string.Empty;
            string dataPath = string.Empty;
            try
            {

                // read paramameters and do it
                this.Text = Resources.SheetCaption;

                var cmdLine = new CommandLineParser(Environment.CommandLine);

                // Option names are compared in lower case, so their case does not matter; unknown
                // options are ignored.
                foreach (var clo in cmdLine.Flags)
                {
                    if (clo.Option.ToLower(System.Globalization.CultureInfo.CurrentCulture) == "appid")
                    {
                        appId = clo.Argument;
                    }
                    else if (clo.Option.ToLower(System.Globalization.CultureInfo.CurrentCulture) == "datapath")
                    {
                        dataPath = clo.Argument;
                    }
                    else if (clo.Option.ToLower(System.Globalization.CultureInfo.CurrentCulture) == "page")
                    {
                        // int.Parse throws on non-numeric text; that exception lands in the
                        // general catch below.
                        _page = int.Parse(clo.Argument, System.Globalization.CultureInfo.CurrentCulture);
                    }
                    else if (clo.Option.ToLower(System.Globalization.CultureInfo.CurrentCulture) == "helppath")
                    {
                        // Sets a static path shared by all config pages.
                        ElsterConfigPageBase.HtmlPath = clo.Argument;
                    }
                }

                ControllerFactory.ConfigController.Init(appId, dataPath);

                // Close is called from the constructor, which disposes the sheet, so nothing
                // more is initialised.
                if (ControllerFactory.ConfigController.ForceShutdown)
                {
                    Close();
                    return;
                }

                // Initialised only after the shutdown check, so a forced shutdown also skips the
                // version labels.
                ControllerFactory.OptionsController.Init(appId, dataPath);

                AddVersionLabel();    

            }
            catch (ArgumentOutOfRangeException aore)
            {
                // An exception whose ParamName is MissingConfigurationType is swallowed silently;
                // any other shows the message.
                if (aore.ParamName != "MissingConfigurationType")
                {
                    MessageBox.Show("Die ELSTER-Datenbank konnte nicht gefunden werden.\r\nBitte öffnen Sie die ELSTER-Konfiguration aus der ELSTER-Zentrale/Antwortzentrale.");
                }
            }
            catch (Exception)
            {
                // Any other exception, including one from the options controller or the version
                // labels, shows the same message. Construction then goes on to build the pages.
                MessageBox.Show("Die ELSTER-Datenbank konnte nicht gefunden werden.\r\nBitte öffnen Sie die ELSTER-Konfiguration aus der ELSTER-Zentrale/Antwortzentrale.");
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ElsterConfigSheet));
            this.SuspendLayout();
            // 
            // ElsterConfigSheet
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.ClientSize = new System.Drawing.Size(784, 497);
            this.Icon = Resources.Elster;
            this.Mode = default(Mode);
            this.Name = "ElsterConfigSheet";
            this.ShowIcon = true;
            this.ShowInTaskbar = true;
            this.Text = "ELSTER Konfiguration";
            this.ResumeLayout(false);
        }
    }
}
