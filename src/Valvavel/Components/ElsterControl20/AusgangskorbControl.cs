/*
 * Sends the selected outbox entries to ELSTER, configures ELSTER and clears failed sendings, all
 * on top of HistoryControl. A send reads the central data from DataServer and cleans its scale
 * option. It then filters the selected tax cases by rights, certificate and block checks and
 * writes the allowed GUIDs back as the SendCase list. Only when that list is saved and not empty,
 * and the actuality check passes, does it start the ELSTER executable through Transmitter. After a
 * send or a delete, EnableButtonDelete and the LStB error notice update what the user sees. AppId
 * picks the program id, the minimum version and, for LG, a wider send button.
 */
namespace Valvavel.Components.ElsterControl20
{
    // Requires reference: VALVAVEL.Core.Diagnostics.v4.0
    // Requires reference: Lannetra.Components.ElsterUtilities
    // Requires reference: System
    // Requires reference: System.Windows.Forms
    // Requires reference: Lannetra.Components.Elster.TransmissionInterfaces
    // Requires reference: System.Xml
    // Requires reference: Tallatix.Elster.DataServer
    // Requires reference: System.Drawing
    // Requires reference: System.Core
    // Requires reference: Janus.Windows.GridEX.v4
    // Requires reference: Lannetra.Components.ElsterUiLibrary
    // Requires reference: System.Data
    // Requires reference: Janus.Windows.UI.v4
    // Requires reference: Janus.Windows.Common.v4
    // Requires reference: System.Data.DataSetExtensions

    using Lannetra.Components.Elster.TransmissionInterfaces;
    using Lannetra.Components.ElsterDataServerUtilities;
    using Lannetra.Components.ElsterUiLibrary;
    using Lannetra.Components.ElsterUtilities;
    using VALVAVEL.Core.Diagnostics.LoggingV4;
    using Tallatix.Elster.DataServer;
    using Tallatix.Elster.DataServer.LstbStateError;
    using Tallatix.Elster.DataServer.Provider;
    using Properties;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml;

    public partial class AusgangskorbControl : HistoryControl
    {
        #region Logging

        /// <summary>
        /// Used only to log XML parse failures during a send.
        /// </summary>
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion Logging

        /// <summary>
        /// Base name of the ELSTER executable; buttonsend_Click appends ".exe" and joins it to the
        /// ELSTER program path.
        /// </summary>
        private const string AppEls = "LxElster";
        /// <summary>
        /// Each time message 129 arrives, WndProc overwrites these two fields, so they hold only
        /// the most recently started worker.
        /// </summary>
        private IsOnline _onlineThread;
        private Thread _workerThread;
        /// <summary>
        /// Null until IsCertificateUsed first asks the configuration; that first answer is then
        /// reused by every later call on this instance.
        /// </summary>
        private bool? _certificateUsed;

        protected override string ContextHelpRegistrationString => "Valvavel.Components.ElsterControl20.AusgangskorbControl";

        public AusgangskorbControl()
        {
            // Creates the designer controls, including the button layout that ResizeButtonSend
            // later shifts, before any of the settings below touch them.
            this.InitializeComponent();

            // needed for High DPI Scaling. Only has an effect if a "manifest file" allows HighDPI. It is applied during debugging. It is not applied when installed via Installation built into App!
            AutoScaleDimensions = new SizeF(96.0f, 96.0f);
            AutoScaleMode = AutoScaleMode.Dpi;

            // Key under which the list control keeps its user settings for this outbox view.
            this._elsterListControl.UserSettingsKey = "AusgangsKorb";

            // Run always at the moment
            Load += (e, i) => this.ResizeButtonSend();
        }

        /// <summary>
        /// Sends the selected cases in a fixed order: data protection note, central data read,
        /// scale option cleanup, filtering, SendCase rewrite, save, then the optional ELSTER call,
        /// with a list refresh, delete-button update and LStB notice afterwards.
        /// </summary>
        private void buttonsend_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            // If the user has not confirmed the data protection note, nothing is recorded or sent.
            if (!ElsterTaskDialogs.UserDidReadEricDataProtectionNote(this))
            {
                return;
            }

            // This id is recorded before the try block, and the statistics are reloaded in the
            // finally block, so the reload runs whether the send succeeds, fails or returns early.
            var appId = ElsterControlItem.GetApplicationId(this._elsterListControl.AppId);
            // when a send action is performed record each id once
            InfoIdMeasurementRecorder.Instance.Save(appId);

            try
            {
                string strBuffer = string.Empty;

                // The buffer is empty, so the whole central data block comes back as XML in xml,
                // and its scope is kept for the SetData call below.
                DataServer.GetData(DataProviderActionType.CentralData, "", out string scope, strBuffer, out string xml);

                var doc = new XmlDocument();

                // An empty result leaves doc without a root, so the lookup below returns null and
                // the invalid-control-area message is shown.
                if (xml != "")
                {
                    doc.LoadXml(xml);
                }

                var node = doc.SelectSingleNode("ElsterDaten/Zentrale");

                if (node != null)
                {
                    var consNode = node.SelectSingleNode("Konfiguration");

                    if (consNode != null)
                    {
                        var scaleOptionNode = consNode.SelectSingleNode("ScaleOption");

                        if (scaleOptionNode != null)
                        {
                            // Removes the CONFIG and SINGLE entries from the option list. For
                            // example, "CONFIG;SINGLE;X" becomes ";;X", the loop collapses it to
                            // ";X", and a value of "CONFIG;SINGLE" ends as ";" and is cleared to
                            // "".
                            string elem = scaleOptionNode.InnerText;

                            elem = elem.Replace("CONFIG", "");
                            elem = elem.Replace("SINGLE", "");

                            while (elem.Contains(";;"))
                            {
                                elem = elem.Replace(";;", ";");
                            }

                            if (elem == ";")
                            {
                                elem = "";
                            }

                            scaleOptionNode.InnerText = elem;
                        }
                    }

                    var sendCaseNode = node.SelectSingleNode("SendCase");

                    // ToList runs the filtering iterator at once, so its rights and certificate
                    // dialogs appear here, and the same GUID list is used for the XML and for the
                    // refresh after sending.
                    var taxCases = this._elsterListControl.SelectedItems;
                    var allowedGuids = this.GetAllowedSendCaseGuids(taxCases).ToList();
                    string sXML = ConstructSendCaseList(allowedGuids);

                    try
                    {
                        // Reloading the same XmlDocument drops its old content, but node keeps doc
                        // as its owner, which lets the new SendCase element be put into node by
                        // ReplaceChild without importing it.
                        if (sXML != "")
                        {
                            doc.LoadXml(sXML);
                        }
                    }
                    catch (XmlException ex)
                    {
                        Log.Warn(ex, $"Das Dokument enthält keine gültigen XML-Daten");
                        MessageBox.Show($"Das Dokument enthält keine gültigen XML-Daten:{ex.Message}");
                    }

                    var sendCaseNodeTemp = doc.SelectSingleNode("SendCase");

                    if (sendCaseNodeTemp != null)
                    {
                        // Only the new SendCase element replaces the old one; the cleaned
                        // ScaleOption and all other children of node stay unchanged.
                        node.ReplaceChild(sendCaseNodeTemp, sendCaseNode);
                    
                        // Only the inner content of Zentrale is wrapped again; the ElsterDaten
                        // root is not part of the XML that is written back.
                        xml = "<Zentrale>" + node.InnerXml + "</Zentrale>";

                        ErrorCode errorCode = default;
                        string errorMessage = default;
                        // The modified central data, including the new send list, is written back
                        // under the scope read earlier; errorCode reports whether the save worked.
                        DataServer.SetData(DataProviderActionType.CentralData, "",
                            ref scope, "", xml, ref errorCode, ref errorMessage);

                        // A send list that was not saved is not sent.
                        if (errorCode != ErrorCode.NO_ERROR)
                        {
                            MessageBox.Show("Die Liste der zu sendenden Steuerfälle kann nicht erstellt werden.\n" + errorMessage);
                            // This return inside the try block still runs the finally block, which
                            // resets the cursor and reloads the statistics.
                            return;
                        }

                        // If sXML = "<SendCase></SendCase>" ELSTER Software will not be called
                        if (sXML != "<SendCase></SendCase>")
                        {
                            // The wait cursor is cleared before the actuality check dialog or the
                            // external program can appear.
                            Cursor.Current = Cursors.Default;

                            // call ELSTER executable
                            string path = Lannetra.Components.ElsterUtilities.Helper.GetElsterProgPath();
                            string elsterStandardExe = Path.Combine(path, $"{AppEls}.exe");

                            // The ELSTER program runs only if the actuality check passes;
                            // IsUpToDate passes without checking when the app version is too old
                            // or ELSTER is exactly one major version ahead.
                            if (this.IsUpToDate(this.Handle))
                            {
                                Transmitter.Transmit(this.DataServer, elsterStandardExe, this.EcObject.AppId, this.EcObject.DataPath, HtmlPath);
                            }
                        }

                        // Only the cases that passed the filters are refreshed; skipped cases stay
                        // as they were.
                        _elsterListControl.RefreshAfterTransmission(allowedGuids);

                        // Recomputes the delete button state, since the send can change how many
                        // rejected items are visible.
                        EnableButtonDelete();

                        ShowLstbErrorStateHinweis();
                    }
                    else
                    {
                        MessageBox.Show("Die Liste der zu sendenden Steuerfälle kann nicht erstellt werden.");
                    }
                }
                else
                {
                    // Reached when the central data is empty or has no ElsterDaten/Zentrale node.
                    MessageBox.Show("Der Steuerungsbereich der Elsterdaten ist ungültig.");
                }
            }
            catch (XmlException ex)
            {
                Log.Warn(ex, $"Das Dokument enthält keine gültigen XML-Daten");
                MessageBox.Show($"Das Dokument enthält keine gültigen XML-Daten:{ex.Message}");
            }
            finally
            {
                Cursor.Current = Cursors.Default;

                InfoIdMeasurementRecorder.Instance.ReloadStatistics();
            }
        }

        /// <summary>
        /// Lazy iterator. An invalid certificate type shows one dialog and yields nothing, which
        /// gives an empty SendCase list. Otherwise each selected item is yielded only if it has
        /// ELSTER rights, meets the certificate rule and is not blocked. Every item that is skipped
        /// gets its own message.
        /// </summary>
        private IEnumerable<Guid> GetAllowedSendCaseGuids(IEnumerable<ElsterControlItem> selectedItems)
        {
            var configProvider =
                ConfigDataProvider.Create(this.DataServer);

            if (!DataServerTools.CertificateTypeIsValid(configProvider))
            {
                ElsterTaskDialogs.ShowNoCertificateDialog();
                yield break;
            }

            // Read once before the loop; the value is cached in _certificateUsed for later sends
            // on this control.
            var certificateUsed = this.IsCertificateUsed();

            foreach (ElsterControlItem elsterItem in selectedItems)
            {
                Guid sendCaseGuid = elsterItem.Id;

                bool hasElsterRights = this._elsterListControl.GetElsterRights(sendCaseGuid, out ErrorCode errorCode, out string errorMessage);

                bool certificateRuleMet = true;

                // Certificate rule: an annual wage report for year 2009 or later needs a
                // certificate. For example, a 2008 report passes without one, while a 2009 report
                // is skipped when IsCertificateUsed is false.
                if (elsterItem.Type == TaxType.AnnualWageReport && elsterItem.Year >= 2009 && !certificateUsed)
                {
                    certificateRuleMet = false;
                }

                var blockedByEngel = elsterItem.IsBlockedByEngel(this.Handle, this.DataServer);

                if (!hasElsterRights || !certificateRuleMet || blockedByEngel)
                {
                    string type = string.Empty;
                    // The German type name is used only in the messages below; unlisted types fall
                    // back to the generic compilation label.
                    switch (elsterItem.Type)
                    {
                        case TaxType.TaxAdvanceReturn:
                            type = "Umsatzsteuervoranmeldung";
                            break;
                        case TaxType.AdvanceWageTaxReturn:
                            type = "Lohnsteueranmeldung";
                            break;
                        case TaxType.AnnualWageReport:
                            type = "Lohnsteuerbescheinigung";
                            break;
                        case TaxType.DeferralOfPayment:
                            type = "Dauerfristverlängerung";
                            break;
                        case TaxType.AnnualTaxReturnOfIncomeTax:
                            type = "Einkommensteuererklärung";
                            break;
                        case TaxType.ZM:
                            type = "Zusammenfassende Meldung";
                            break;
                        case TaxType.GeneralLedger:
                            type = "Elektronische Bilanz";
                            break;
                        case TaxType.IncomeTaxReturn:
                            type = "Einnahmen-Überschussrechnung";
                            break;
                        case TaxType.ElsterArbeitnehmerAnmeldung_V24:
                            type = "ELStAM Arbeitnehmer-Anmeldung";
                            break;
                        case TaxType.ElsterArbeitnehmerBestand_V24:
                            type = "ELStAM Arbeitnehmer-Abmeldung";
                            break;
                        case TaxType.ElsterDEwechsel_V24:
                            type = "ELStAM Datenübermittler-Wechsel";
                            break;
                        case TaxType.ElsterAenderungslistenAbholung_V24:
                            type = "ELStAM Änderungslisten-Abholung";
                            break;
                        case TaxType.AnnualTaxReturnOfVat:
                            type = "Umsatzsteuererklärung";
                            break;
                        default:
                            type = "Steuerdaten-Zusammenstellung";
                            break;
                    }
                    if (!hasElsterRights)
                    {
                        // The NO_BEBUH error shows the data server's own message; any other rights
                        // failure shows the generic no-rights task dialog for the type and
                        // company.
                        if (errorCode == ErrorCode.NO_BEBUH)
                        {
                            MessageBox.Show(
                                errorMessage,
                                "ELSTER Berechtigungsprüfung",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Stop
                            );
                        }
                        else
                        {
                            new VersandNoRightTaskDialog(type, elsterItem.Company).Show();
                        }
                    }
                    // This check is separate from the rights check, so an item that fails both
                    // gets both messages before it is skipped.
                    if (!certificateRuleMet)
                    {
                        MessageBox.Show(
                            $"Die {type} der Firma \"{elsterItem.Company}\" kann nicht versendet werden, weil kein Zertifikat ausgewählt wurde. Sie wird daher beim Versand übersprungen.\n\n"
                            + "Die Verwendung von Zertifikaten ist für die " + type + " ab Bescheinigungszeitraum 2009 Pflicht. Wählen Sie im Konfigurationsmodus ein Zertifikat aus, und versenden Sie diese " + type + " dann erneut."
                        );
                    }

                    continue;
                }

                yield return sendCaseGuid;
            }
        }

        /// <summary>
        /// Builds the send list XML from the GUIDs in the order given. With no GUIDs the result is
        /// exactly "&lt;SendCase&gt;&lt;/SendCase&gt;", which makes buttonsend_Click save the list
        /// but skip the ELSTER call.
        /// </summary>
        private static string ConstructSendCaseList(IEnumerable<Guid> allowedGuids)
        {
            var sXML = "<SendCase>";

            foreach (var sendCaseGuid in allowedGuids)
            {
                sXML = $"{sXML}<GUID>{sendCaseGuid}</GUID>";
            }

            sXML += "</SendCase>";

            return sXML;
        }

        private void buttonconfig_Click(object sender, EventArgs e)
        {
            // Runs the actuality check with 5 days instead of the default 1 used when sending; if
            // it fails, the configuration is not opened.
            if (!this.IsUpToDate(this.Handle, 5))
            {
                return;
            }

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                Lannetra.Components.ElsterUtilities.Helper.RunElsterConfig(this.EcObject.AppId, this.EcObject.DataPath, HtmlPath);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Only LG has several points of entry - where the caption of the ButtonSend must change and the ButtonDelete
        /// must be moved.
        /// 
        /// Called every time the control is loaded. It would be more logical to call it when AppID is set. But this is
        /// not saved in the XML.
        /// </summary>
        private bool _isButtonSendResized;

        /// <summary>
        /// Widens buttonSend for LG only. The flag is set before the early returns, so a
        /// design-mode or non-LG load marks the resize as done and later Load events do nothing.
        /// </summary>
        private void ResizeButtonSend()
        {
            if (this._isButtonSendResized)
            {
                return;
            }

            this._isButtonSendResized = true;

            // may be called from design mode, where values are empty. Then we cannot measure the DPI.
            if (string.IsNullOrEmpty(this.EcObject.DataPath) || string.IsNullOrEmpty(this.EcObject.AppId))
            {
                return;
            }

            // The AppId comparison ignores case, so "lg" matches as well.
            if (string.Compare(this.EcObject.AppId, "LG", StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return;
            }

            // assume that the graphics is already created -> matches the current DPI
            using var graphics = this.CreateGraphics();

            // Takes the horizontal DPI from a Graphics of this control so the offset scales with
            // the display.
            var dpiX = graphics.DpiX;

            // 0.625 inches for the caption, + 0.1875 inches for a good looking display
            var offset = (int)(0.625 * dpiX) + 30;

            // LG: resize/reposition button to display the breastpocketfee text
            this.buttonSend.Size = new Size(this.buttonSend.Size.Width + offset, this.buttonSend.Size.Height);
            // Growing the width by offset while moving left by the same offset keeps the right
            // edge in place. With the designer values and offset 90, buttonSend spans 391 to 593.
            this.buttonSend.Location = new Point(this.buttonSend.Location.X - offset, this.buttonSend.Location.Y);
            this.buttonSend.Text = Resources.TextSendButtonForLG;
            // Moves the delete button left by the same offset so the gap between it and buttonSend
            // stays the same. With offset 90, its right edge moves from 477 to 387.
            this.buttonDelete.Location = new Point(this.buttonDelete.Location.X - offset, this.buttonDelete.Location.Y);
        }

        protected override void WndProc(ref Message m)
        {
            // On message 129 a new background thread runs IsOnline.DoWork, and the message is then
            // always passed on to the base handler.
            if (m.Msg == 129)
            {
                this._onlineThread = new IsOnline();
                this._workerThread = new Thread(this._onlineThread.DoWork);
                this._workerThread.Start();
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Shows the LStB error notice without blocking; it is skipped when BuildMessage returns an
        /// empty string.
        /// </summary>
        internal void ShowLstbErrorStateHinweis()
        {
            var lstbStateMessage = this.BuildMessage();
            if( string.IsNullOrEmpty(lstbStateMessage) )
            {
                return;
            }

            var lstbStateErrorMessageBox = new LstbStateErrorMessageBox();
            lstbStateErrorMessageBox.SetHeader("Fehler nach erneuter LStB Protokollabholung");
            lstbStateErrorMessageBox.SetMessage(lstbStateMessage);
            lstbStateErrorMessageBox.ApplyCheckBoxSettings(showCheckbox: true, "Ich habe alle Hinweise gelesen und möchte diese Meldung nicht mehr anzeigt bekommen");
            // The checker is turned off only when the box was ticked and the dialog closed with
            // OK; closing it any other way leaves the notice active for the next send.
            lstbStateErrorMessageBox.Closed += (e, i) => {
                if (lstbStateErrorMessageBox.CheckBoxState && lstbStateErrorMessageBox.DialogResult == DialogResult.OK)
                {
                    this.EcObject.LstbStateChecker.DeactivateChecker();
                }
            };
            lstbStateErrorMessageBox.Show(this);
        }

        /// <summary>
        /// Builds an HTML notice with one list item per erroneous LStB case: its period from
        /// GetZeitraum, using invariant-culture code and year, and its delivery time as dd.MM.yyyy
        /// HH:mm:ss. With no such cases it returns an empty string.
        /// </summary>
        private string BuildMessage()
        {
            var liString = string.Join("", (from entity in this.EcObject.LstbStateChecker.CheckErroneousCases()
                                    select $"<li>LStB {ElsterControl.GetZeitraum(entity.TaxType, entity.Code.ToString(CultureInfo.InvariantCulture), entity.Year.ToString(CultureInfo.InvariantCulture))} erstellt am {entity.DateDelivered:dd.MM.yyyy HH:mm:ss}</li>"));
            if (string.IsNullOrEmpty(liString))
            {
                return string.Empty;
            }

            var returnMessage = string.Empty;
            try
            {
                var messageBoxText = new StringBuilder();
                messageBoxText.Append("<p>In den Protokollen von Lohnsteuerbescheinigungen (LStB), für die ursprünglich der Status \"Erfolgreich verarbeitet\" gemeldet wurde, werden Fehler für folgende Vorgänge angezeigt:</p>");
                messageBoxText.Append("<p><ul>");
                messageBoxText.Append(liString);
                messageBoxText.Append("</ul></p>");
                messageBoxText.Append("<p>Bitte korrigieren Sie die Fehler (s. Spalte Protokoll unter \"Details\") und senden Sie diese LStB dann nochmal.</p>");
                messageBoxText.Append("<p>Bitte beachten Sie, dass Sie anschließend den betroffenen Mitarbeitern nach der erfolgreichen Übersendung die LStB erneut aushändigen müssen. Weitere Hinweise zur Vorgehensweise in diesen Fällen finden Sie <a target=\"_blank\" href=\"https://support.example/support/fromproduct?product=09002&amp;page=faq&amp;elementid=000000000081146\">hier</a>.</p>");

                returnMessage = messageBoxText.ToString();
            }
            catch (OutOfMemoryException)
            {
                var echoPosition = $"OutOfMem: {MethodBase.GetCurrentMethod().Name}";
                // Stores the method name, cut to at most 30 characters, and the method returns an
                // empty string so no notice is shown. "OutOfMem: BuildMessage" is 22 characters
                // and is kept whole.
                Options.EchoPosition = echoPosition.Substring(0, Math.Min(30, echoPosition.Length));
            }
            return returnMessage;
        }

        /// <summary>
        /// Returns true without checking when the app is below its required major version or ELSTER
        /// is one major version ahead. Otherwise it runs the actuality check against the program
        /// directory with the given day count, this module as the executable to shut down, and the
        /// program id for AppId.
        /// </summary>
        private bool IsUpToDate(IntPtr parentWindow, int daysToCheck = 1)
        {
            // Evaluated first, so an AppId other than LG, BH, QB or QW throws ArgumentException
            // from AppMajorVersion2016 before any check runs.
            if (!this.AppFulfillsRequirements)
            {
                return true;
            }

            if (IsElsterVersionOneCountBiggerThanAppVersion())
            {
                return true;
            }

            var fileName = Process.GetCurrentProcess().MainModule.FileName;
            var progPath = Path.GetDirectoryName(fileName);
            var elsterActuality = new ElsterActualityCheckWrapper(progPath)
            {
                DaysToCheck = daysToCheck
            };

            return elsterActuality.IsUpToDate(parentWindow, ExeToShutdown, this.ElsterProgramId);
        }

        /// <summary>
        /// Takes the ELSTER major version from the first two characters of the ELSTER version
        /// string and returns false if they are not a number. For the one executable name checked
        /// by file name, a file major version 12 above ELSTER's counts as one ahead. Otherwise the
        /// last two characters of the program directory name are read as the app's major version,
        /// e.g. ELSTER 24 against a directory ending in "23" gives 24 − 23 = 1, so the result is
        /// true.
        /// </summary>
        private static bool IsElsterVersionOneCountBiggerThanAppVersion()
        {
            var fileName = Process.GetCurrentProcess().MainModule.FileName;
            var progPath = Path.GetDirectoryName(fileName);
            if (!int.TryParse(ElsterVersion.GetElsterVersion().Substring(0, 2), out var elsterMajorVersion))
            {
                return false;
            }

            if (string.Equals(Path.GetFileName(fileName), "QBW32.exe", StringComparison.OrdinalIgnoreCase) && Process.GetCurrentProcess().MainModule.FileVersionInfo.FileMajorPart - elsterMajorVersion == 12)
            {
                return true;
            }

            if (!int.TryParse(progPath.Substring(progPath.Length - 2, 2), out var appMajorVersion))
            {
               return false;
            }

            if ((elsterMajorVersion - appMajorVersion) == 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares the running executable's file major version with the minimum for the current
        /// AppId. For example, LG needs 20, so version 19 does not qualify and IsUpToDate skips the
        /// check.
        /// </summary>
        private bool AppFulfillsRequirements => Process.GetCurrentProcess().MainModule.FileVersionInfo.FileMajorPart >=this.AppMajorVersion2016;

        private static string ExeToShutdown => Process.GetCurrentProcess().MainModule.ModuleName;

        /// <summary>
        /// Deletes cases in three status groups after a Yes answer; cases without ELSTER rights are
        /// left alone, and one no-rights dialog is shown after all three loops.
        /// </summary>
        private void buttondelete_Click(object sender, EventArgs e)
        {
            var dr = MessageBox.Show(
                "Wollen Sie jetzt alle fehlerhaften Sendungen endgültig löschen?",
                "Fehlerhafte ELSTER-Datenübertragung löschen",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button1
            );

            if (dr == DialogResult.No)
            {
                return;
            }

            Cursor.Current = Cursors.WaitCursor;

            var noRightInSomeDeleteProcedure = false;

            // 12100
            // LSt. angenommen
            foreach (var eui in this._elsterListControl.GetStatusGuids(StatusIDs.GranteeTaxOfficeAccepted))
            {
                if (this._elsterListControl.GetElsterRights(eui.Guid, out var ec, out var em))
                {
                    this._elsterListControl.DeleteOrHideTaxCaseInOutbox(eui, false);
                }
                else
                {
                    noRightInSomeDeleteProcedure = true;
                }
            }

            // fehlerhaft
            foreach (var eui in this._elsterListControl.GetStatusGuids(StatusIDs.Invalid))
            {
                if (this._elsterListControl.GetElsterRights(eui.Guid, out var ec, out var em))
                {
                    this._elsterListControl.DeleteOrHideTaxCaseInOutbox(eui, false);
                }
                else
                {
                    noRightInSomeDeleteProcedure = true;
                }
            }

            // LSt. abgelehnt
            foreach (var eui in this._elsterListControl.GetStatusGuids(StatusIDs.AnnualTaxReturnRejected))
            {
                if (this._elsterListControl.GetElsterRights(eui.Guid, out var ec, out var em))
                {
                    // Only the rejected annual tax return group passes true to
                    // DeleteOrHideTaxCaseInOutbox; the other two groups pass false.
                    this._elsterListControl.DeleteOrHideTaxCaseInOutbox(eui, true);
                }
                else
                {
                    noRightInSomeDeleteProcedure = true;
                }
            }

            if (noRightInSomeDeleteProcedure)
            {
                new SendungDeleteNoRightTaskDialog().Show();
            }

            this.EnableButtonDelete();

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Called after sending and after deleting; the button stays enabled only while at least
        /// one rejected item is visible in the list.
        /// </summary>
        public void EnableButtonDelete()
        {
            // lstbAngenommen: InfoIDs 12140 und 12170
            // lstbFehlerhaft: InfoIDs 12110 und 12150

            this.buttonDelete.Enabled = this._elsterListControl.NumberOfRejectedItemsVisible > 0;
        }

        /// <summary>
        /// Maps AppId, ignoring case, to the program id used by the actuality check; any other
        /// AppId throws ArgumentException.
        /// </summary>
        private ElsterActualityCheckWrapper.ElsterProgramId ElsterProgramId
        {
            get
            {
                if (string.Compare(this.EcObject.AppId, "LG", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return ElsterActualityCheckWrapper.ElsterProgramId.LogeStd;
                }

                if (string.Compare(this.EcObject.AppId, "BH", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return ElsterActualityCheckWrapper.ElsterProgramId.BuhaStd;
                }

                if (string.Compare(this.EcObject.AppId, "QB", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return ElsterActualityCheckWrapper.ElsterProgramId.Bueroeasy;
                }

                if (string.Compare(this.EcObject.AppId, "QW", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return ElsterActualityCheckWrapper.ElsterProgramId.Finanzmanager;
                }

                throw new ArgumentException("Unknown AppId");
            }
        }

        /// <summary>
        /// Minimum executable major version per AppId, ignoring case: LG 20, BH 21, QB 29, QW 23.
        /// Any other AppId throws ArgumentException.
        /// </summary>
        private int AppMajorVersion2016
        {
            get
            {
                if (string.Compare(this.EcObject.AppId, "LG", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return 20;
                }

                if (string.Compare(this.EcObject.AppId, "BH", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return 21;
                }

                if (string.Compare(this.EcObject.AppId, "QB", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return 29;
                }

                if (string.Compare(this.EcObject.AppId, "QW", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return 23;
                }

                throw new ArgumentException("Unknown AppId");
            }
        }

        private bool IsCertificateUsed()
        {
            if (this._certificateUsed.HasValue)
            {
                return this._certificateUsed.Value;
            }

            this._certificateUsed = ConfigDataProvider.Create(this.DataServer).IsCertificateUsed;

            return this._certificateUsed.Value;
        }
    }
}
