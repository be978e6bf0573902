using System;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Tallatix.Elster.DataServer.LstbStateError
{
  /// <summary>
  /// The hint about LStB state errors: a header, a message given as simple HTML (paragraphs, a
  /// list, links) shown as text with clickable links, an optional check box and OK.
  /// </summary>
  public class LstbStateErrorMessageBox : Form
  {
    private readonly Label _header;
    private readonly RichTextBox _message;
    private readonly CheckBox _checkBox;

    public LstbStateErrorMessageBox()
    {
      Text = "ELSTER";
      StartPosition = FormStartPosition.CenterParent;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MinimizeBox = false;
      MaximizeBox = false;
      ShowInTaskbar = false;
      ClientSize = new Size(560, 340);
      Font = new Font("Tahoma", 8.25F);

      _header = new Label { Dock = DockStyle.Top, Height = 32, Font = new Font("Tahoma", 10F, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(8, 0, 0, 0) };
      _message = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, BorderStyle = BorderStyle.None, BackColor = SystemColors.Window, DetectUrls = true };
      _message.LinkClicked += (sender, e) => Process.Start(e.LinkText);
      _checkBox = new CheckBox { Dock = DockStyle.Bottom, Height = 40, Visible = false, Padding = new Padding(8, 0, 8, 0) };

      var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Size = new Size(80, 24) };
      var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(6) };
      // A box shown without ShowDialog does not close by itself on its OK button.
      ok.Click += (sender, e) => Close();
      buttons.Controls.Add(ok);
      AcceptButton = ok;

      Controls.Add(_message);
      Controls.Add(_checkBox);
      Controls.Add(buttons);
      Controls.Add(_header);
    }

    public bool CheckBoxState => _checkBox.Checked;

    public void SetHeader(string header)
    {
      _header.Text = header;
    }

    /// <summary>Shows the HTML message as text: paragraphs as blank lines, list items as bullets, links with their address.</summary>
    public void SetMessage(string html)
    {
      var text = Regex.Replace(html ?? string.Empty, "<a\\s[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", "$2 ($1)", RegexOptions.IgnoreCase);
      text = Regex.Replace(text, "<li>", Environment.NewLine + "  • ", RegexOptions.IgnoreCase);
      text = Regex.Replace(text, "</p>|</ul>", Environment.NewLine, RegexOptions.IgnoreCase);
      text = Regex.Replace(text, "<[^>]+>", string.Empty);
      _message.Text = WebUtility.HtmlDecode(text).Trim();
    }

    public void ApplyCheckBoxSettings(bool showCheckbox, string text)
    {
      _checkBox.Visible = showCheckbox;
      _checkBox.Text = text;
    }
  }
}
