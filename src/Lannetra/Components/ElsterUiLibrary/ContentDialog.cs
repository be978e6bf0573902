/*
 * Shows tax-case content in one modal form. Each ShowModal variant fills the header, the field
 * list and the notes box, then ShowFor opens the form over the owner window. When no PDF file is
 * set, OpenPdf builds a text PDF from the header, the field rows and the visible notes. _pdfFile
 * is shared state: once it is set, by ShowModalPdf or by a first click, later clicks reopen that
 * file instead of writing a new one. The stored-case loop resets it before each case.
 */
namespace Lannetra.Components.ElsterUiLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Lannetra.Components.ElsterBsObjectLibrary;
    using Tallatix.Elster.DataServer;
    using Tallatix.Elster.DataServer.Provider;
    using Generator = Lannetra.Components.ElsterBsObjectLibrary.PdfGenerator.PdfGenerator;

    /// <summary>
    /// Shows a tax case: its fields, its protocol, the errors of the plausibility check, a
    /// preview, or a stored PDF protocol. "PDF anzeigen" hands a PDF to the system's viewer.
    /// </summary>
    public class ContentDialog : Form
    {
        private readonly Label _header = new Label { Dock = DockStyle.Top, Height = 48, Font = new Font(SystemFonts.DefaultFont.FontFamily, 11f, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(8, 0, 0, 0) };
        private readonly ListView _fields = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true, HeaderStyle = ColumnHeaderStyle.Nonclickable };
        /// <summary>
        /// Hidden until ShowNotes gives it text. Its Visible flag also decides whether OpenPdf
        /// copies its lines into the PDF.
        /// </summary>
        private readonly TextBox _notes = new TextBox { Dock = DockStyle.Bottom, Height = 170, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Visible = false };
        private readonly Label _status = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true };
        private readonly Button _pdfButton = new Button { Text = "PDF anzeigen", Width = 110, Dock = DockStyle.Right };
        private readonly Button _closeButton = new Button { Text = "Schließen", Width = 100, Dock = DockStyle.Right, DialogResult = DialogResult.OK };
        /// <summary>
        /// Path of the PDF that the button opens. Null means OpenPdf must first write one from what
        /// the form shows.
        /// </summary>
        private string _pdfFile;
        /// <summary>
        /// The header title after SetHeader's "Steuerfall" fallback, passed to the PDF as its
        /// title.
        /// </summary>
        private string _title = string.Empty;

        public ContentDialog()
        {
            Text = "ELSTER";
            Size = new Size(760, 600);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            ShowInTaskbar = false;
            _fields.Columns.Add("Feld", 450);
            _fields.Columns.Add("Wert", 260);
            // WinForms docks the control added last first, so the close button sits at the far
            // right, then the spacer and the PDF button, and _status fills what is left.
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 36, Padding = new Padding(6) };
            buttons.Controls.Add(_status);
            buttons.Controls.Add(_pdfButton);
            buttons.Controls.Add(new Panel { Width = 6, Dock = DockStyle.Right });
            buttons.Controls.Add(_closeButton);
            // For the same reason, the button panel docks at the bottom first, then the header at
            // the top and the notes above the buttons, and the field list fills the rest.
            Controls.Add(_fields);
            Controls.Add(_notes);
            Controls.Add(_header);
            Controls.Add(buttons);
            // Because the close button is both the accept and the cancel button, Enter and Esc
            // both close the form with DialogResult.OK.
            AcceptButton = _closeButton;
            CancelButton = _closeButton;
            _pdfButton.Click += (s, e) => OpenPdf();
        }

        public string AppId { get; set; }

        public string DataPath { get; set; }

        /// <summary>The protocol shown below the fields.</summary>
        public string ProtocolXml { get; set; }

        /// <summary>Shows a case's data on its print form.</summary>
        public DialogResult ShowModal(IntPtr owner, string xmlData, string formular, string taxTypeName, string displayDate, PrintActionType actionType, IElsterDataServer dataServer)
        {
            // The empty echo leaves out the error-report section, so the notes show only the
            // protocol.
            return ShowModalEx(owner, xmlData, formular, taxTypeName, displayDate, actionType, string.Empty, dataServer);
        }

        /// <summary>
        /// Shows a case's data on its print form, with the HTML error report of the plausibility
        /// check (echo) when there is one.
        /// </summary>
        public DialogResult ShowModalEx(IntPtr owner, string xmlData, string formular, string taxTypeName, string displayDate, PrintActionType actionType, string echo, IElsterDataServer dataServer)
        {
            // Empty when no form file is given or it does not exist; the header then falls back to
            // the tax-type caption.
            var title = ReadFormTitle(formular);
            TaxType taxType;
            // The callers give the tax type's name in any case ("ustva", "Lstb").
            var caption = Enum.TryParse(taxTypeName, true, out taxType) ? Generator.GetTaxTypeCaption(taxType) : taxTypeName;
            // A tax-type name that does not parse as a TaxType member is shown as given.
            SetHeader(string.IsNullOrEmpty(title) ? caption : title, displayDate, Generator.GetActionCaption(actionType));
            // ShowFields clears the list first, so a repeated call replaces the earlier fields
            // instead of appending.
            ShowFields(PreviewObject.Create(xmlData));
            // ProtocolLines reads ProtocolXml, so callers must set that property before this call
            // for the protocol to appear.
            ShowNotes(HtmlToText(echo), ProtocolLines());
            return ShowFor(owner);
        }

        /// <summary>Shows the stored data of the given cases, one after the other.</summary>
        public DialogResult ShowModal(IntPtr owner, Collection<Guid> guids, IElsterDataServer dataServer)
        {
            // The return value is the result of the last case shown. An empty collection shows
            // nothing and returns DialogResult.None.
            var result = DialogResult.None;
            foreach (var guid in guids)
            {
                var date = DataServerProvider.GetDateDeliveredAsString(dataServer, guid);
                // Set per case so that ShowModalEx lists this case's protocol and not the previous
                // one's.
                ProtocolXml = DataServerProvider.GetProtocol(dataServer, guid);
                // Cleared so the PDF button writes a PDF of this case instead of reopening the
                // file of the case before.
                _pdfFile = null;
                // The empty form path makes the header use the tax-type caption.
                result = ShowModalEx(owner, DataServerProvider.GetTaxCaseData(dataServer, guid), string.Empty,
                    Generator.GetTaxTypeCaption(DataServerProvider.GetTaxType(dataServer, guid)), date, PrintActionType.Original, string.Empty, dataServer);
            }

            return result;
        }

        /// <summary>
        /// Shows a stored PDF protocol: hands it to the system's viewer and lists the case's data.
        /// The protocol is the PDF text itself or its Base64 form.
        /// </summary>
        public DialogResult ShowModalPdf(IntPtr owner, string date, string taxData, string pdfProtocol, IElsterDataServer dataServer, Guid guid)
        {
            // Text starting with "%PDF" is taken as the raw file. ISO-8859-1 turns each character
            // 0–255 into exactly one byte, so the binary content comes back unchanged. Any other
            // text must be Base64, or Convert throws a FormatException.
            var bytes = pdfProtocol.StartsWith("%PDF", StringComparison.Ordinal)
                ? Encoding.GetEncoding("ISO-8859-1").GetBytes(pdfProtocol)
                : Convert.FromBase64String(pdfProtocol);
            // The name comes from the case's guid, so showing the same case again overwrites the
            // same temp file.
            _pdfFile = Path.Combine(Path.GetTempPath(), "ElsterProtokoll_" + guid.ToString("N") + ".pdf");
            File.WriteAllBytes(_pdfFile, bytes);
            var preview = PreviewObject.Create(taxData);
            SetHeader("Protokoll " + preview.Title, date, "Original");
            ShowFields(preview);
            ShowNotes(string.Empty, new[] { "PDF-Protokoll: " + _pdfFile });
            // The viewer starts only once the form has appeared, and OpenPdf reopens the file
            // written above because _pdfFile is already set.
            Shown += (s, e) => OpenPdf();
            return ShowFor(owner);
        }

        /// <summary>Shows the preview of one or more cases.</summary>
        public DialogResult ShowModalPreview(IntPtr owner, Collection<PreviewObject> previews, string date, Guid guid)
        {
            // Titles are listed once each; previews titled "A", "A" and "B" give "Vorschau A, B".
            SetHeader("Vorschau " + string.Join(", ", previews.Select(p => p.Title).Distinct()), date, "Vorschau");
            // Rows of all previews are appended between BeginUpdate and EndUpdate, so the list
            // redraws once.
            _fields.BeginUpdate();
            foreach (var preview in previews)
            {
                AddFields(preview);
            }

            _fields.EndUpdate();
            ShowNotes(string.Empty, ProtocolLines());
            return ShowFor(owner);
        }

        private DialogResult ShowFor(IntPtr owner)
        {
            // Control.FromHandle returns null for a handle that is not a WinForms control of this
            // process; the form is then shown without an owner.
            var ownerControl = owner == IntPtr.Zero ? null : Control.FromHandle(owner);
            return ownerControl != null ? ShowDialog(ownerControl) : ShowDialog();
        }

        private void SetHeader(string title, string date, string action)
        {
            // For example, title "Umsatzsteuer", action "Original" and no date give "Umsatzsteuer
            // (Original)". With a date, "  vom " and the formatted date are appended.
            _title = string.IsNullOrEmpty(title) ? "Steuerfall" : title;
            Text = "ELSTER – " + _title;
            _header.Text = string.IsNullOrEmpty(date) ? _title + "  (" + action + ")" : _title + "  (" + action + ")  vom " + Generator.FormatDate(date);
        }

        private void ShowFields(PreviewObject preview)
        {
            _fields.BeginUpdate();
            _fields.Items.Clear();
            AddFields(preview);
            _fields.EndUpdate();
        }

        private void AddFields(PreviewObject preview)
        {
            foreach (var field in preview.Fields)
            {
                // Key and value become the two subitems that fill the "Feld" and "Wert" columns.
                _fields.Items.Add(new ListViewItem(new[] { field.Key, field.Value }));
            }
        }

        private void ShowNotes(string echo, IEnumerable<string> protocol)
        {
            var text = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(echo))
            {
                text.AppendLine(echo.Trim());
                // The dark red marks the plausibility errors.
                _notes.ForeColor = Color.DarkRed;
            }

            var lines = protocol.ToList();
            if (lines.Count > 0)
            {
                // The blank line separates the error report from the protocol only when both are
                // present.
                if (text.Length > 0)
                {
                    text.AppendLine();
                }

                text.AppendLine("Protokoll:");
                lines.ForEach(l => text.AppendLine(l));
            }

            _notes.Text = text.ToString();
            // With neither echo nor protocol lines, the box stays hidden and the field list fills
            // the space.
            _notes.Visible = text.Length > 0;
        }

        private IEnumerable<string> ProtocolLines()
        {
            if (string.IsNullOrWhiteSpace(ProtocolXml))
            {
                return Enumerable.Empty<string>();
            }

            // The protocol XML is parsed like case data, and its fields become the text lines.
            return Generator.GetFieldLines(PreviewObject.Create(ProtocolXml));
        }

        /// <summary>Writes the shown content as PDF (unless a stored one is shown) and opens it.</summary>
        private void OpenPdf()
        {
            if (_pdfFile == null)
            {
                // For example, a row ("Kennzahl 81", "1000") becomes the line "Kennzahl 81: 1000",
                // following the header and a blank line.
                var lines = new List<string> { _header.Text, string.Empty };
                lines.AddRange(_fields.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text + ": " + i.SubItems[1].Text));
                if (_notes.Visible)
                {
                    lines.Add(string.Empty);
                    lines.AddRange(_notes.Lines);
                }

                // A new guid in each name keeps two dialogs from writing the same temp file.
                _pdfFile = Path.Combine(Path.GetTempPath(), "ElsterAusdruck_" + Guid.NewGuid().ToString("N") + ".pdf");
                Generator.WriteTextPdf(_pdfFile, _title, lines);
            }

            try
            {
                // Shell execution opens the file with the program registered for .pdf.
                Process.Start(new ProcessStartInfo(_pdfFile) { UseShellExecute = true });
                _status.Text = "PDF geöffnet: " + _pdfFile;
            }
            catch (Win32Exception)
            {
                // Starting the file throws a Win32Exception when no program is registered for it;
                // the path shown lets the user open the file by hand.
                _status.Text = "Kein PDF-Anzeigeprogramm gefunden; die Datei liegt unter " + _pdfFile;
            }
        }

        /// <summary>The first line of the print form file; empty when there is no such file.</summary>
        private static string ReadFormTitle(string formular)
        {
            if (string.IsNullOrEmpty(formular) || !File.Exists(formular))
            {
                return string.Empty;
            }

            // FirstOrDefault returns null for an empty file, and that null becomes an empty
            // string.
            return File.ReadLines(formular).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>The text of the plausibility check's HTML report, one list entry a line.</summary>
        private static string HtmlToText(string html)
        {
            if (string.IsNullOrWhiteSpace(html))
            {
                return string.Empty;
            }

            // Entries become lines only here: "<li>" turns into a line break and a bullet, and
            // "br", closing headings, "/p" and "/ul" turn into line breaks.
            var text = Regex.Replace(html, @"<\s*li[^>]*>", "\r\n• ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<\s*(br|/h\d|/p|/ul)[^>]*>", "\r\n", RegexOptions.IgnoreCase);
            // Decoding only after all tags are removed keeps an encoded "&lt;" in the text from
            // being taken for a tag.
            text = Regex.Replace(text, "<[^>]+>", string.Empty);
            // For example, "<ul><li>Fehler &amp; A</li></ul>" becomes "\r\n• Fehler &amp; A\r\n",
            // then "• Fehler & A" once decoded, trimmed and stripped of empty lines.
            var lines = WebUtility.HtmlDecode(text).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Select(l => l.Trim()).Where(l => l.Length > 0);
            return string.Join("\r\n", lines);
        }
    }
}
