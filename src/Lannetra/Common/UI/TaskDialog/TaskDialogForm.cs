/*
 * Builds a modal dialog from a TaskDialogPage. The constructor creates a control for each part the
 * page fills in, registers custom and common buttons by id, picks the default button and fixes the
 * client width. DoLayout then stacks the parts vertically and sizes the window, and the expander
 * reruns it. User actions reach the page's callback through Notify with native codes; a true
 * answer to a button click or a close keeps the dialog open. ShowPage returns Result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Lannetra.Common.UI.TaskDialog
{
  /// <summary>
  /// The task dialog drawn with WinForms (Mono has no comctl32 TaskDialogIndirect): a white upper
  /// part with icon, main instruction, content, command links and radio buttons, a grey lower part
  /// with the button row, the verification check box and the footer.
  /// </summary>
  internal sealed class TaskDialogForm : Form
  {
    /// <summary>
    /// Margin in pixels, used around and between the parts in DoLayout and in the width
    /// calculation.
    /// </summary>
    private const int Gap = 10;
    /// <summary>
    /// Group 1 is the optional quoted href and group 2 is the link text. The lazy match stops at
    /// the first closing tag. For "&lt;a&gt;Hilfe&lt;/a&gt;" group 1 fails, so CreateText uses
    /// "Hilfe" as the link data.
    /// </summary>
    private static readonly Regex AnchorTagPattern = new Regex("<a(?:\\s+href\\s*=\\s*\"([^\"]*)\")?\\s*>(.*?)</a>",
      RegexOptions.IgnoreCase | RegexOptions.Singleline);

    private readonly TaskDialogPage _page;
    /// <summary>
    /// Maps each button id, custom or common, to its button. A later button with the same id
    /// replaces the earlier entry, so EnableButton and the default lookup reach the last one.
    /// </summary>
    private readonly Dictionary<int, Button> _buttons = new Dictionary<int, Button>();
    /// <summary>
    /// Bottom-row buttons in creation order: custom buttons (when command links are off), then OK,
    /// Ja, Nein, Wiederholen, Abbrechen, Schließen. DoLayout keeps this order left to right.
    /// </summary>
    private readonly List<Button> _rowButtons = new List<Button>();
    private readonly List<Button> _commandLinks = new List<Button>();
    private readonly List<RadioButton> _radios = new List<RadioButton>();
    private readonly Panel _upper = new Panel { BackColor = Color.White };
    private readonly Font _instructionFont;
    private readonly Font _commandFont;
    private PictureBox _mainIcon;
    private Label _instruction;
    private Label _content;
    private Label _expanded;
    private Button _expando;
    private CheckBox _verification;
    private Label _separator;
    private PictureBox _footerIcon;
    private Label _footer;
    private Button _defaultButton;
    private bool _isExpanded;
    /// <summary>
    /// Set just before a button closes the dialog, so OnFormClosing does not send the IDCANCEL
    /// notification for that close.
    /// </summary>
    private bool _closingByButton;
    /// <summary>
    /// True while the constructor runs, so checking the default radio button raises no
    /// RadioButtonClicked notification.
    /// </summary>
    private bool _initializing = true;
    private readonly int _clientWidth;

    public TaskDialogForm(TaskDialogPage page)
    {
      _page = page;
      _instructionFont = new Font(Font.FontFamily, 11.5f, FontStyle.Bold);
      _commandFont = new Font(Font.FontFamily, 10f);

      Text = page.WindowTitle ?? string.Empty;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      ShowInTaskbar = false;
      KeyPreview = true;
      StartPosition = FormStartPosition.CenterParent;
      // Without the close box, OnFormClosing cancels every close that is not a button click, and
      // Escape acts only through a cancel button.
      ControlBox = page.AllowCancellation || (page.CommonButtons & TaskDialogPage.FlagCancel) != 0;
      Controls.Add(_upper);

      if (page.MainIcon != null)
      {
        _mainIcon = new PictureBox { Image = page.MainIcon, Size = new Size(32, 32), SizeMode = PictureBoxSizeMode.Zoom };
        _upper.Controls.Add(_mainIcon);
      }

      if (!string.IsNullOrEmpty(page.MainInstruction))
      {
        _instruction = new Label { Font = _instructionFont, ForeColor = Color.FromArgb(0, 51, 153) };
        _instruction.Text = page.MainInstruction;
        _upper.Controls.Add(_instruction);
      }

      if (!string.IsNullOrEmpty(page.Content))
      {
        _content = CreateText(page.Content);
        _upper.Controls.Add(_content);
      }

      if (!string.IsNullOrEmpty(page.ExpandedInformation))
      {
        _expanded = CreateText(page.ExpandedInformation);
        _expanded.Visible = false;
        (page.ExpandFooterArea ? (Control) this : _upper).Controls.Add(_expanded);
        _expando = new Button { FlatStyle = FlatStyle.Flat, TextAlign = ContentAlignment.MiddleLeft, AutoSize = true };
        _expando.FlatAppearance.BorderSize = 0;
        _expando.Click += (s, e) => { _isExpanded = !_isExpanded; UpdateExpando(); DoLayout(); };
        Controls.Add(_expando);
        UpdateExpando();
      }

      foreach (var b in page.Buttons)
      {
        var button = new Button { Tag = b.Key, UseMnemonic = true };
        if (page.UseCommandLinks)
        {
          // The first line is the link's title and the text after the first line break is its
          // note. "Senden\nJetzt übertragen" becomes "→ Senden" with the note indented on the next
          // line; text without a break gets no note.
          var lines = b.Value.Split(new[] { '\n' }, 2);
          var note = lines.Length > 1 ? lines[1].Trim() : string.Empty;
          button.Text = "\u2192 " + lines[0] + (note.Length > 0 ? "\n     " + note : string.Empty);
          button.Font = _commandFont;
          button.ForeColor = Color.FromArgb(0, 51, 153);
          button.TextAlign = ContentAlignment.MiddleLeft;
          button.FlatStyle = FlatStyle.Flat;
          button.FlatAppearance.BorderColor = Color.White;
          button.FlatAppearance.MouseOverBackColor = Color.FromArgb(229, 241, 251);
          _commandLinks.Add(button);
          _upper.Controls.Add(button);
        }
        else
        {
          button.Text = b.Value;
          _rowButtons.Add(button);
          Controls.Add(button);
        }

        AddButton(b.Key, button);
      }

      AddCommonButton(TaskDialogPage.FlagOk, TaskDialogPage.IdOk, "OK");
      AddCommonButton(TaskDialogPage.FlagYes, TaskDialogPage.IdYes, "&Ja");
      AddCommonButton(TaskDialogPage.FlagNo, TaskDialogPage.IdNo, "&Nein");
      AddCommonButton(TaskDialogPage.FlagRetry, TaskDialogPage.IdRetry, "&Wiederholen");
      AddCommonButton(TaskDialogPage.FlagCancel, TaskDialogPage.IdCancel, "Abbrechen");
      AddCommonButton(TaskDialogPage.FlagClose, TaskDialogPage.IdClose, "&Schließen");
      if (page.Buttons.Count == 0 && page.CommonButtons == 0)
      {
        // Like the native dialog: without any button there is an OK button.
        AddCommonButton(0, TaskDialogPage.IdOk, "OK");
      }

      foreach (var r in page.RadioButtons)
      {
        var radio = new RadioButton { Text = r.Value, Tag = r.Key, UseMnemonic = true };
        radio.CheckedChanged += (s, e) =>
        {
          if (radio.Checked && !_initializing)
          {
            Notify(TaskDialogPage.RadioButtonClicked, (int) radio.Tag, null, false);
          }
        };
        _radios.Add(radio);
        _upper.Controls.Add(radio);
      }

      // A DefaultRadioButton that matches no radio id checks the first radio button. Checking one
      // radio button clears the others in the same panel.
      if (_radios.Count > 0)
      {
        (_radios.Find(r => (int) r.Tag == page.DefaultRadioButton) ?? _radios[0]).Checked = true;
      }

      if (!string.IsNullOrEmpty(page.VerificationText))
      {
        _verification = new CheckBox { Text = page.VerificationText, UseMnemonic = true };
        _verification.CheckedChanged += (s, e) =>
          Notify(TaskDialogPage.VerificationClicked, _verification.Checked ? 1 : 0, null, _verification.Checked);
        Controls.Add(_verification);
      }

      if (!string.IsNullOrEmpty(page.Footer))
      {
        _separator = new Label { BorderStyle = BorderStyle.Fixed3D, Height = 2 };
        Controls.Add(_separator);
        if (page.FooterIcon != null)
        {
          _footerIcon = new PictureBox { Image = page.FooterIcon, Size = new Size(16, 16), SizeMode = PictureBoxSizeMode.Zoom };
          Controls.Add(_footerIcon);
        }

        _footer = CreateText(page.Footer);
        Controls.Add(_footer);
      }

      // Details shown in the footer area still need a separator above them when there is no footer
      // to provide one.
      if (_expanded != null && page.ExpandFooterArea && _separator == null)
      {
        _separator = new Label { BorderStyle = BorderStyle.Fixed3D, Height = 2 };
        Controls.Add(_separator);
      }

      // A DefaultButton id that is not registered falls back to the first command link, or else to
      // the first row button.
      _defaultButton = _buttons.ContainsKey(page.DefaultButton)
        ? _buttons[page.DefaultButton]
        : (_commandLinks.Count > 0 ? _commandLinks[0] : _rowButtons[0]);
      AcceptButton = _defaultButton;
      // With a cancel button, Escape clicks it and goes through OnButtonClicked; without one,
      // OnKeyDown handles Escape.
      if (_buttons.ContainsKey(TaskDialogPage.IdCancel))
      {
        CancelButton = _buttons[TaskDialogPage.IdCancel];
      }

      // The width includes the 6-pixel spacing that DoLayout uses. Two 80-pixel buttons and no
      // expander give 10 + 86 + 86 = 182, and 182 + 10 = 192 stays below the default of 440.
      var rowWidth = Gap;
      foreach (var b in _rowButtons)
      {
        rowWidth += b.Width + 6;
      }

      if (_expando != null)
      {
        rowWidth += _expando.PreferredSize.Width + Gap;
      }

      // Page.Width is in dialog units and is multiplied by 7/4, so 300 gives 525 pixels and 0
      // gives 440; the button row always fits.
      _clientWidth = Math.Max(page.Width > 0 ? page.Width * 7 / 4 : 440, rowWidth + Gap);
      DoLayout();
      _initializing = false;
    }

    /// <summary>The id of the button that closed the dialog; IDCANCEL when it was closed otherwise.</summary>
    public int Result { get; private set; } = TaskDialogPage.IdCancel;

    /// <summary>Enables or disables a common or custom button, as TDM_ENABLE_BUTTON does.</summary>
    public void EnableButton(int buttonId, bool enable)
    {
      Button button;
      if (_buttons.TryGetValue(buttonId, out button))
      {
        button.Enabled = enable;
      }
    }

    /// <summary>Shows the dialog modally and returns the id of the button that closed it.</summary>
    public static int ShowPage(TaskDialogPage page, IWin32Window owner)
    {
      using (var form = new TaskDialogForm(page))
      {
        // The owner may be a control, or any window whose handle belongs to a control of this
        // process; its top-level form becomes the parent.
        var ownerControl = owner as Control ?? (owner == null ? null : Control.FromHandle(owner.Handle));
        var ownerForm = ownerControl?.TopLevelControl as Form;
        // Without a visible owner form, the dialog is centred on the screen instead of on its
        // parent.
        if (ownerForm == null || !ownerForm.Visible)
        {
          form.StartPosition = FormStartPosition.CenterScreen;
          form.ShowDialog();
        }
        else
        {
          form.ShowDialog(ownerForm);
        }

        return form.Result;
      }
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      Notify(TaskDialogPage.Created, 0, null, false);
    }

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      _defaultButton.Select();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);
      // KeyPreview lets the form see Escape. Closing here still passes through OnFormClosing,
      // which reports IDCANCEL to the callback.
      if (e.KeyCode == Keys.Escape && ControlBox && CancelButton == null)
      {
        Close();
      }
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
      if (!_closingByButton)
      {
        // Close box or Escape: the native dialog reports IDCANCEL as a clicked button.
        if (!ControlBox || Notify(TaskDialogPage.ButtonClicked, TaskDialogPage.IdCancel, null, false))
        {
          e.Cancel = true;
        }
        else
        {
          Result = TaskDialogPage.IdCancel;
        }
      }

      base.OnFormClosing(e);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _instructionFont.Dispose();
        _commandFont.Dispose();
      }

      base.Dispose(disposing);
    }

    private void AddCommonButton(int flag, int id, string text)
    {
      // A flag of 0 skips the check, so such a button is always added; otherwise the page's
      // CommonButtons must contain the flag.
      if (flag != 0 && (_page.CommonButtons & flag) == 0)
      {
        return;
      }

      var button = new Button { Text = text, Tag = id, UseMnemonic = true };
      _rowButtons.Add(button);
      Controls.Add(button);
      AddButton(id, button);
    }

    private void AddButton(int id, Button button)
    {
      button.Click += (s, e) => OnButtonClicked(id);
      _buttons[id] = button;
      if (!_commandLinks.Contains(button))
      {
        // Row buttons are the text width plus 24, at least 80 pixels wide, and 26 pixels high, the
        // height DoLayout assumes for the row. Command links are sized in DoLayout instead.
        button.Size = new Size(Math.Max(80, TextRenderer.MeasureText(button.Text, Font).Width + 24), 26);
      }
    }

    private void OnButtonClicked(int id)
    {
      // A true answer from the callback leaves the dialog open and Result unchanged.
      if (Notify(TaskDialogPage.ButtonClicked, id, null, false))
      {
        return;
      }

      Result = id;
      _closingByButton = true;
      DialogResult = id == TaskDialogPage.IdCancel ? DialogResult.Cancel : DialogResult.OK;
      if (!Modal)
      {
        Close();
      }
    }

    private bool Notify(int notification, int buttonId, string hyperlink, bool verificationChecked)
    {
      return _page.Callback != null && _page.Callback(this, notification, buttonId, hyperlink, verificationChecked);
    }

    private void UpdateExpando()
    {
      var text = _isExpanded
        ? (string.IsNullOrEmpty(_page.ExpandedControlText) ? "Details ausblenden" : _page.ExpandedControlText)
        : (string.IsNullOrEmpty(_page.CollapsedControlText) ? "Details einblenden" : _page.CollapsedControlText);
      _expando.Text = (_isExpanded ? "\u25B2 " : "\u25BC ") + text;
      _expanded.Visible = _isExpanded;
    }

    /// <summary>
    /// A label for text that may hold &lt;a href="…"&gt;…&lt;/a&gt;: with hyperlinks enabled the
    /// anchors become links that raise the hyperlink notification with their href.
    /// </summary>
    private Label CreateText(string text)
    {
      // Without hyperlinks, or without any anchor, the text gets a plain Label with mnemonics off,
      // so "&" shows as written.
      if (!_page.EnableHyperlinks || !AnchorTagPattern.IsMatch(text))
      {
        return new Label { Text = text, UseMnemonic = false };
      }

      // Anchors are stripped into plain text, and each link records its start and length within
      // that plain text. "Mehr <a href=\"x\">hier</a>." gives "Mehr hier." with a link at 5,
      // length 4, data "x".
      var plain = new StringBuilder();
      var links = new List<Tuple<int, int, string>>();
      var last = 0;
      foreach (Match m in AnchorTagPattern.Matches(text))
      {
        plain.Append(text, last, m.Index - last);
        var href = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
        links.Add(Tuple.Create(plain.Length, m.Groups[2].Value.Length, href));
        plain.Append(m.Groups[2].Value);
        last = m.Index + m.Length;
      }

      plain.Append(text.Substring(last));
      var label = new LinkLabel { Text = plain.ToString(), UseMnemonic = false };
      label.Links.Clear();
      foreach (var link in links)
      {
        label.Links.Add(link.Item1, link.Item2, link.Item3);
      }

      label.LinkClicked += (s, e) => Notify(TaskDialogPage.HyperlinkClicked, 0, (string) e.Link.LinkData, false);
      return label;
    }

    private int Place(Control control, int x, int y, int width)
    {
      // The height is the text wrapped to the given width plus 4 pixels. Place returns the bottom
      // edge, so calls can be chained down the dialog.
      var height = TextRenderer.MeasureText(control.Text, control.Font, new Size(width, int.MaxValue),
        TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl).Height + 4;
      control.SetBounds(x, y, width, height);
      return y + height;
    }

    private void DoLayout()
    {
      SuspendLayout();
      // With a main icon, the text column starts at 10 + 32 + 10 = 52 pixels; without one it
      // starts at 10.
      var textX = _mainIcon != null ? Gap + 32 + Gap : Gap;
      var textWidth = _clientWidth - textX - Gap;
      var y = Gap + 2;
      _mainIcon?.SetBounds(Gap, Gap, 32, 32);
      if (_instruction != null)
      {
        y = Place(_instruction, textX, y, textWidth) + 6;
      }

      if (_content != null)
      {
        y = Place(_content, textX, y, textWidth) + 6;
      }

      if (_expanded != null && !_page.ExpandFooterArea && _isExpanded)
      {
        y = Place(_expanded, textX, y, textWidth) + 6;
      }

      foreach (var link in _commandLinks)
      {
        // Command links leave 16 pixels less for their text, add 18 pixels of padding, are at
        // least 40 pixels high and are followed by 4 pixels of space.
        var height = TextRenderer.MeasureText(link.Text, link.Font, new Size(textWidth - 16, int.MaxValue),
          TextFormatFlags.WordBreak).Height + 18;
        link.SetBounds(textX, y, textWidth, Math.Max(40, height));
        y += link.Height + 4;
      }

      foreach (var radio in _radios)
      {
        y = Place(radio, textX + 4, y, textWidth - 4) + 2;
      }

      if (_mainIcon != null)
      {
        y = Math.Max(y, Gap + 32 + Gap);
      }

      // The white panel ends one gap below its last part, and the button row starts a further gap
      // below the panel.
      _upper.SetBounds(0, 0, _clientWidth, y + Gap);
      y = _upper.Height + Gap;

      var x = _clientWidth - Gap;
      for (var i = _rowButtons.Count - 1; i >= 0; i--)
      {
        x -= _rowButtons[i].Width;
        _rowButtons[i].Location = new Point(x, y);
        x -= 6;
      }

      if (_expando != null)
      {
        _expando.Location = new Point(Gap, y);
      }

      if (_rowButtons.Count > 0 || _expando != null)
      {
        y += 26 + Gap;
      }

      if (_verification != null)
      {
        y = Place(_verification, Gap, y, _clientWidth - 2 * Gap) + Gap;
      }

      if (_separator != null)
      {
        _separator.SetBounds(0, y, _clientWidth, 2);
        y += 2 + Gap;
      }

      if (_footer != null)
      {
        var footerX = Gap;
        if (_footerIcon != null)
        {
          _footerIcon.Location = new Point(Gap, y);
          footerX += 16 + 6;
        }

        // The footer is at least 16 pixels high, so the footer icon fits beside short text.
        y = Math.Max(Place(_footer, footerX, y, _clientWidth - footerX - Gap), y + 16) + Gap;
      }

      if (_expanded != null && _page.ExpandFooterArea && _isExpanded)
      {
        y = Place(_expanded, Gap, y, _clientWidth - 2 * Gap) + Gap;
      }

      ClientSize = new Size(_clientWidth, y);
      ResumeLayout();
    }
  }
}
