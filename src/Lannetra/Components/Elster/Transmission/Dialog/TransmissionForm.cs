/*
 * Shows and drives the sending of every queued case in one window, and also acts as the controller
 * that the transmissions report to. When the form is first shown, OnShown sends the cases one by
 * one on the UI thread. For each case it adds a row, runs the transmission synchronously and
 * advances the progress bar. The controller callbacks write the current step into the step label
 * and the end state into the current row's result column. Failure explanations go to a text box
 * that appears only when one arrives, and the close button is enabled once the loop ends.
 */
namespace Lannetra.Components.Elster.Transmission.Dialog
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;
    using Lannetra.Components.Elster.Transmission.Dialog.Model;
    using Lannetra.Components.Elster.TransmissionInterfaces;
    using Lannetra.Components.EricWrapper;
    using Tallatix.Elster.DataServer;

    /// <summary>
    /// The window of the transmission program: sends the cases of the send list one after the
    /// other and shows the current case, its step and the end state of every case.
    /// </summary>
    internal class TransmissionForm : Form, ITransmissionController
    {
        private readonly IElsterDataServer _dataServer;

        private readonly string _appId;

        private readonly IList<Guid> _sendCases;

        /// <summary>
        /// May be null; it is passed unchanged to every transmission.
        /// </summary>
        private readonly Certificate _certificate;

        private readonly Label _caseLabel = new Label { Dock = DockStyle.Top, Height = 24, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };

        private readonly Label _stepLabel = new Label { Dock = DockStyle.Top, Height = 22 };

        private readonly ProgressBar _progressBar = new ProgressBar { Dock = DockStyle.Top, Height = 18 };

        private readonly ListView _results = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable };

        private readonly TextBox _details = new TextBox { Dock = DockStyle.Bottom, Height = 70, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Visible = false };

        private readonly Button _closeButton = new Button { Text = "Schließen", Enabled = false, Anchor = AnchorStyles.Right | AnchorStyles.Bottom };

        /// <summary>
        /// The row of the case being sent. ShowState writes into it, so callbacks may only come
        /// while a case is running.
        /// </summary>
        private ListViewItem _current;

        public TransmissionForm(IElsterDataServer dataServer, string appId, IList<Guid> sendCases, Certificate certificate)
        {
            this._dataServer = dataServer;
            this._appId = appId;
            this._sendCases = sendCases;
            this._certificate = certificate;

            this.Text = "ELSTER-Übertragung";
            this.ClientSize = new Size(640, 340);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Padding = new Padding(10);
            this._results.Columns.Add("Steuerfall", 260);
            this._results.Columns.Add("Ergebnis", 350);
            // One step per case; with no cases the maximum stays 0.
            this._progressBar.Maximum = sendCases.Count;

            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            // Placed flush with the right edge of the panel's initial width and anchored right and
            // bottom, so it stays at the right edge once docking widens the panel.
            this._closeButton.Location = new Point(buttons.Width - this._closeButton.Width, 8);
            buttons.Controls.Add(this._closeButton);
            // Docking works from the last added control inward. So the button panel and the case
            // label take the outer edges, and the step label, progress bar and spacer follow below
            // the label. The details box sits above the buttons, and the list fills the rest.
            this.Controls.Add(this._results);
            this.Controls.Add(this._details);
            this.Controls.Add(new Panel { Dock = DockStyle.Top, Height = 8 });
            this.Controls.Add(this._progressBar);
            this.Controls.Add(this._stepLabel);
            this.Controls.Add(this._caseLabel);
            this.Controls.Add(buttons);
            // Enter closes the window, but only once the button is enabled at the end of OnShown.
            this.AcceptButton = this._closeButton;
            this._closeButton.Click += (sender, e) => this.Close();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The whole batch runs inside this handler on the UI thread, which blocks the message
            // loop until it ends. These explicit Refresh calls are what repaint the labels and the
            // list in between.
            this.Refresh();
            for (var i = 0; i < this._sendCases.Count; i++)
            {
                var transmission = new SendCaseTransmission(this._dataServer, this._appId, this._sendCases[i]);
                this._caseLabel.Text = string.Format(CultureInfo.CurrentCulture, "{0} ({1} von {2})", transmission.Caption, i + 1, this._sendCases.Count);
                this._stepLabel.Text = "Vorbereitung";
                this._current = this._results.Items.Add(transmission.Caption);
                // The empty second cell is required, because ShowState writes to SubItems[1].
                this._current.SubItems.Add(string.Empty);
                this.Refresh();
                // Blocks until the case is sent and its outcome written; its callbacks update this
                // form in the meantime.
                transmission.Run(this, this._certificate);
                this._progressBar.Value = i + 1;
            }

            // With no cases the loop never runs, so only this message and the enabled button
            // change.
            this._stepLabel.Text = this._sendCases.Count == 0 ? "Es liegen keine Steuerfälle zum Senden vor." : "Die Übertragung ist beendet.";
            this._closeButton.Enabled = true;
            this._closeButton.Focus();
        }

        public void SetStepToTransmission()
        {
            this.ShowStep("Übertragung an die Steuerverwaltung");
        }

        public void SetTransmissionStepDataRetrieval(TransmissionStepDataRetrieval step)
        {
            switch (step)
            {
                case TransmissionStepDataRetrieval.RequestOfIdList:
                    this.ShowStep("Anforderung der Liste der bereitgestellten Daten");
                    break;
                case TransmissionStepDataRetrieval.DataRequest:
                    this.ShowStep("Abholung der bereitgestellten Daten");
                    break;
                case TransmissionStepDataRetrieval.Confirmation:
                    this.ShowStep("Bestätigung der Abholung");
                    break;
                default:
                    this.ShowStep("Vorbereitung der Datenbank");
                    break;
            }
        }

        public void SetSuccess(string appId)
        {
            this.ShowState("Gesendet: die Daten wurden angenommen.");
        }

        public void SetLstbProtocolPendingLongLasting(string appId, string transferTicket, DateTime dateSupplied)
        {
            // {1:d} is the short date pattern of the current culture.
            this.ShowState(string.Format(CultureInfo.CurrentCulture, "Das Protokoll zum Transferticket {0} vom {1:d} liegt noch nicht vor.", transferTicket, dateSupplied));
        }

        public void SetLstbProtocolPending(string appId)
        {
            this.ShowState("Gesendet: das Protokoll liegt noch nicht vor.");
        }

        public void SetLstbProtocolDifferentCertificate(string appId, string errorMessage)
        {
            this.ShowState("Das Protokoll ist nur mit einem anderen Zertifikat abrufbar: " + errorMessage);
        }

        public void SetLstbProtocolPartiallyAccepted(string appId)
        {
            this.ShowState("Teilweise angenommen.");
        }

        public void SetLstbProtocolRejected(string appId)
        {
            this.ShowState("Abgewiesen.");
        }

        public void SetFailure(TransmissionFailureModel failure)
        {
            // The resend hint is appended only when Repeat is set.
            this.ShowState(string.Format(CultureInfo.CurrentCulture, "Fehlerhaft ({0}): {1}{2}", failure.ErrorCode, failure.ErrorMessage, failure.Repeat ? " Bitte senden Sie erneut." : string.Empty));
            if (!string.IsNullOrEmpty(failure.Explanation))
            {
                // Explanations accumulate over all failed cases, each prefixed with its case
                // caption.
                this._details.AppendText(this._current.Text + ":" + Environment.NewLine + failure.Explanation + Environment.NewLine);
                this._details.Visible = true;
            }
        }

        private void ShowStep(string text)
        {
            this._stepLabel.Text = text;
            // Repaints at once, for the same reason as the Refresh calls in OnShown.
            this._stepLabel.Refresh();
        }

        private void ShowState(string text)
        {
            this._current.SubItems[1].Text = text;
            this._results.Refresh();
        }
    }
}
