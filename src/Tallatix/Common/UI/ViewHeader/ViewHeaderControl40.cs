/*
 * Draws a view's title bar as a WinForms control with a main label, an optional detail label and a
 * right-aligned panel of flat buttons. OnLayout places them by hand: the panel is sized to the
 * visible buttons and the labels take the width left of it. OnPaint adds the strip at the bottom
 * in DialogColor. Every button raises Clicked with its element name. The four choice buttons get
 * their text from a caption and a selected number, and it is rebuilt whenever either changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Tallatix.Common.UI.ViewHeader
{
  /// <summary>
  /// The title bar of a view: a main text with an optional detail text on the left, optional
  /// choice buttons (custom, time mode, month, year) and a close button on the right, and a strip
  /// in the dialog colour at the bottom that joins the header to the view below.
  /// </summary>
  public class ViewHeaderControl40 : UserControl
  {
    /// <summary>
    /// Height in pixels of the bottom strip; OnLayout keeps the labels and buttons above it and
    /// OnPaint fills it.
    /// </summary>
    private const int BottomStrip = 6;

    private readonly Label _mainLabel;
    private readonly Label _detailLabel;
    private readonly FlowLayoutPanel _buttonPanel;
    private readonly Button _closeButton;
    private readonly Button _customButton;
    private readonly Button _timeModeButton;
    private readonly Button _monthButton;
    private readonly Button _yearButton;

    private string _customText;
    private string _timeModeText;
    private string _monthText;
    private string _yearText;
    /// <summary>
    /// -1 means no selection, so the button shows only its caption.
    /// </summary>
    private int _selectedCustom = -1;
    private int _selectedTimeMode = -1;
    private int _selectedMonth = -1;
    private int _selectedYear = -1;
    private Color _dialogColor = SystemColors.Control;
    private Color _foreColorDropDown = SystemColors.ControlText;
    private EllipsisPositions _ellipsisPosition;

    /// <summary>
    /// The args carry the element name given to CreateButton.
    /// </summary>
    public event EventHandler<ViewHeaderEventArgs> Clicked;

    public ViewHeaderControl40()
    {
      _mainLabel = new Label { AutoSize = false, TextAlign = ContentAlignment.MiddleLeft, Font = new Font("Tahoma", 12F, FontStyle.Bold) };
      _detailLabel = new Label { AutoSize = false, TextAlign = ContentAlignment.MiddleLeft, Visible = false };
      // With right-to-left flow the first control added sits at the right edge, so the close
      // button is rightmost, followed leftward by year, month, time mode and custom.
      _buttonPanel = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, WrapContents = false, BackColor = Color.Transparent };
      _closeButton = CreateButton("Close", "✕");
      // Narrower than the 90-pixel choice buttons because it shows one glyph.
      _closeButton.Width = 28;
      _customButton = CreateButton("Custom", null);
      _timeModeButton = CreateButton("TimeMode", null);
      _monthButton = CreateButton("Month", null);
      _yearButton = CreateButton("Year", null);
      _buttonPanel.Controls.AddRange(new Control[] { _closeButton, _yearButton, _monthButton, _timeModeButton, _customButton });
      // The panel is added first, which puts it in front of the labels where they overlap.
      Controls.AddRange(new Control[] { _buttonPanel, _detailLabel, _mainLabel });

      // All buttons start hidden; callers turn each on through its Use property.
      UseCloseButton = false;
      UseCustomButton = false;
      UseTimeModeButton = false;
      UseMonthButton = false;
      UseYearButton = false;
      // 51 pixels leaves 45 for content above the 6-pixel strip.
      Size = new Size(400, 51);
    }

    public string MainText
    {
      get { return _mainLabel.Text; }
      set { _mainLabel.Text = value; }
    }

    public string DetailText
    {
      get { return _detailLabel.Text; }
      set { _detailLabel.Text = value; }
    }

    public bool UseDetailText
    {
      get { return _detailLabel.Visible; }
      // Relayout because the visible detail label changes how the height is split.
      set { _detailLabel.Visible = value; PerformLayout(); }
    }

    /// <summary>
    /// Each of these setters rewrites all four button texts, not just its own.
    /// </summary>
    public string CustomText { get { return _customText; } set { _customText = value; UpdateButtonTexts(); } }

    public string TimeModeText { get { return _timeModeText; } set { _timeModeText = value; UpdateButtonTexts(); } }

    public string MonthText { get { return _monthText; } set { _monthText = value; UpdateButtonTexts(); } }

    public string YearText { get { return _yearText; } set { _yearText = value; UpdateButtonTexts(); } }

    /// <summary>The chosen entry of a button, shown after its text; -1 for none.</summary>
    public int SelectedCustom { get { return _selectedCustom; } set { _selectedCustom = value; UpdateButtonTexts(); } }

    public int SelectedTimeMode { get { return _selectedTimeMode; } set { _selectedTimeMode = value; UpdateButtonTexts(); } }

    public int SelectedMonth { get { return _selectedMonth; } set { _selectedMonth = value; UpdateButtonTexts(); } }

    public int SelectedYear { get { return _selectedYear; } set { _selectedYear = value; UpdateButtonTexts(); } }

    public bool UseCloseButton { get { return _closeButton.Visible; } set { _closeButton.Visible = value; } }

    public bool UseCustomButton { get { return _customButton.Visible; } set { _customButton.Visible = value; } }

    public bool UseTimeModeButton { get { return _timeModeButton.Visible; } set { _timeModeButton.Visible = value; } }

    public bool UseMonthButton { get { return _monthButton.Visible; } set { _monthButton.Visible = value; } }

    public bool UseYearButton { get { return _yearButton.Visible; } set { _yearButton.Visible = value; } }

    /// <summary>The background of the view below the header, painted as the header's bottom strip.</summary>
    public Color DialogColor
    {
      get { return _dialogColor; }
      // Repaints so the strip shows the new colour.
      set { _dialogColor = value; Invalidate(); }
    }

    /// <summary>Text colour of the choice buttons.</summary>
    public Color ForeColorDropDown
    {
      get { return _foreColorDropDown; }
      set
      {
        _foreColorDropDown = value;
        // The close button is left out and keeps its own colour.
        foreach (var button in new[] { _customButton, _timeModeButton, _monthButton, _yearButton })
        {
          button.ForeColor = value;
        }
      }
    }

    public EllipsisPositions EllipsisPosition
    {
      get { return _ellipsisPosition; }
      set
      {
        _ellipsisPosition = value;
        // Only Clicked turns on AutoEllipsis; None leaves the texts clipped.
        var ellipsis = value == EllipsisPositions.Clicked;
        _mainLabel.AutoEllipsis = ellipsis;
        _detailLabel.AutoEllipsis = ellipsis;
        foreach (var button in new[] { _customButton, _timeModeButton, _monthButton, _yearButton })
        {
          button.AutoEllipsis = ellipsis;
        }
      }
    }

    /// <summary>The 2009 look: large blue-grey title, flat buttons.</summary>
    public void SetLook2009()
    {
      _mainLabel.Font = new Font("Tahoma", 15.75F, FontStyle.Regular);
      _mainLabel.ForeColor = Color.FromArgb(63, 82, 108);
      _detailLabel.Font = new Font("Tahoma", 8.25F, FontStyle.Regular);
      _detailLabel.ForeColor = Color.FromArgb(100, 100, 100);
      _closeButton.ForeColor = Color.FromArgb(63, 82, 108);
      // Relayout after the font change.
      PerformLayout();
    }

    protected override void OnLayout(LayoutEventArgs e)
    {
      base.OnLayout(e);
      // Layout may run before the constructor has assigned the controls; then there is nothing to
      // place yet.
      if (_mainLabel == null) return;

      // For the default 51-pixel height this gives 45; it never drops below zero.
      var height = Math.Max(ClientSize.Height - BottomStrip, 0);
      var buttonsWidth = 0;
      foreach (Control button in _buttonPanel.Controls)
      {
        // Hidden buttons take no space. With only close and year visible and the default margin of
        // 3 on each side: 28+6 + 90+6 = 130, so at width 400 the panel starts at 400-130-4 = 266,
        // 7 pixels down ((45-30)/2).
        if (button.Visible) buttonsWidth += button.Width + button.Margin.Horizontal;
      }
      _buttonPanel.SetBounds(ClientSize.Width - buttonsWidth - 4, Math.Max((height - 30) / 2, 0), buttonsWidth + 4, 30);

      // Labels start at x = 8 and end where the panel begins; in the example above 266-8 = 258.
      var textWidth = Math.Max(_buttonPanel.Left - 8, 0);
      if (_detailLabel.Visible)
      {
        // The main text gets three fifths of the height: 45*3/5 = 27.
        _mainLabel.SetBounds(8, 0, textWidth, height * 3 / 5);
        // The detail label takes the rest, 45-27 = 18, so both add up to the full height despite
        // the integer division.
        _detailLabel.SetBounds(8, height * 3 / 5, textWidth, height - height * 3 / 5);
      }
      else
      {
        _mainLabel.SetBounds(8, 0, textWidth, height);
      }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      using (var brush = new SolidBrush(_dialogColor))
      {
        // Painted after the base so the strip covers the bottom 6 pixels.
        e.Graphics.FillRectangle(brush, 0, ClientSize.Height - BottomStrip, ClientSize.Width, BottomStrip);
      }
    }

    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);
      // The strip's position depends on the height, so the whole control is repainted on every
      // resize.
      Invalidate();
    }

    private Button CreateButton(string element, string text)
    {
      // Flat, borderless, transparent and outside the tab order, so the buttons look like parts of
      // the header.
      var button = new Button { Text = text, FlatStyle = FlatStyle.Flat, Height = 26, Width = 90, BackColor = Color.Transparent, TabStop = false };
      button.FlatAppearance.BorderSize = 0;
      // The lambda keeps the element name, so one handler per button reports which part was
      // clicked, with the header as sender.
      button.Click += (sender, args) => Clicked?.Invoke(this, new ViewHeaderEventArgs(element));
      return button;
    }

    private void UpdateButtonTexts()
    {
      _customButton.Text = ButtonText(_customText, _selectedCustom);
      _timeModeButton.Text = ButtonText(_timeModeText, _selectedTimeMode);
      _monthButton.Text = ButtonText(_monthText, _selectedMonth);
      _yearButton.Text = ButtonText(_yearText, _selectedYear);
    }

    private static string ButtonText(string text, int selected)
    {
      // Caption "Month" with selection 3 gives "Month 3"; with -1 it stays "Month".
      return selected < 0 ? text : text + " " + selected;
    }
  }
}
