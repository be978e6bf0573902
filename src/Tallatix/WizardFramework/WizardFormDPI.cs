using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Tallatix.WizardFramework40.Buttons;

namespace Tallatix.WizardFramework
{
  /// <summary>
  /// A property sheet: the page list on the left, the active page beside it and the button row
  /// (custom controls left, OK and Cancel right) below. Changing the page raises Selecting first.
  /// </summary>
  public class WizardFormDPI : Form
  {
    private readonly List<WizardItem> _items = new List<WizardItem>();
    private readonly ListBox _pageList;
    private readonly Panel _pageArea;
    private readonly Panel _buttonRow;
    private readonly FlowLayoutPanel _customButtons;
    private readonly FlowLayoutPanel _standardButtons;
    private readonly Dictionary<Buttons, Button> _buttons = new Dictionary<Buttons, Button>();
    private bool _listUpdating;

    public WizardFormDPI()
    {
      SuspendLayout();

      _pageArea = new Panel { Dock = DockStyle.Fill, Padding = new Padding(8) };
      _pageList = new ListBox { Dock = DockStyle.Left, Width = 180, IntegralHeight = false, TabStop = false };
      _pageList.SelectedIndexChanged += PageListSelectedIndexChanged;

      _standardButtons = new FlowLayoutPanel
      {
        Dock = DockStyle.Right,
        AutoSize = true,
        AutoSizeMode = AutoSizeMode.GrowAndShrink,
        FlowDirection = FlowDirection.RightToLeft,
        WrapContents = false
      };
      _customButtons = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
      _buttonRow = new Panel { Dock = DockStyle.Bottom, Height = 40, Padding = new Padding(4, 6, 4, 0) };
      _buttonRow.Controls.Add(_customButtons);
      _buttonRow.Controls.Add(_standardButtons);

      // Cancel is added first so that the right-to-left row shows OK left of Cancel.
      AddStandardButton(Buttons.Cancel, "Abbrechen", DialogResult.Cancel);
      AddStandardButton(Buttons.OK, "OK", DialogResult.OK);

      // Docking runs from the last added control to the first, so the page area fills the rest.
      Controls.Add(_pageArea);
      Controls.Add(_pageList);
      Controls.Add(_buttonRow);

      StartPosition = FormStartPosition.CenterScreen;
      ResumeLayout(false);
    }

    /// <summary>Raised before another page becomes active; setting Cancel keeps the current page.</summary>
    public event WizardCancelEventHandler Selecting;

    public Mode Mode { get; set; }

    /// <summary>The active page with its title; null until the first page is selected.</summary>
    public WizardItem ActiveWizardItem { get; private set; }

    public Control SelectedPage => ActiveWizardItem?.Page;

    public WizardItem Add(string title, Control page)
    {
      var item = new WizardItem(title, page);
      _items.Add(item);
      page.Visible = false;
      page.Dock = DockStyle.Fill;
      _pageArea.Controls.Add(page);
      _pageList.Items.Add(title);
      return item;
    }

    /// <summary>Makes the page at index active unless a Selecting handler cancels the change.</summary>
    public void Select(int index)
    {
      var item = _items[index];
      if (item == ActiveWizardItem)
      {
        return;
      }

      var args = new WizardCancelEventArgs();
      Selecting?.Invoke(this, args);
      if (args.Cancel)
      {
        SetListSelection(ActiveWizardItem == null ? -1 : _items.IndexOf(ActiveWizardItem));
        return;
      }

      var previous = ActiveWizardItem;
      ActiveWizardItem = item;
      item.Page.Visible = true;
      if (previous != null)
      {
        previous.Page.Visible = false;
      }

      SetListSelection(index);
    }

    public Button GetButton(Buttons which)
    {
      return _buttons[which];
    }

    /// <summary>Adds a control (e.g. a label) to the left part of the button row, keeping its Margin.</summary>
    public void AddCustomButton(Control control)
    {
      _customButtons.Controls.Add(control);
    }

    /// <summary>
    /// Scales the page list, the button row and the pages that do not scale themselves
    /// (AutoScaleMode Inherit or None) from 96 dpi to the screen's dpi.
    /// </summary>
    public void PerformDPIAdaption()
    {
      float dpi;
      using (var graphics = CreateGraphics())
      {
        dpi = graphics.DpiX;
      }

      var factor = dpi / 96F;
      if (Math.Abs(factor - 1F) < 0.01F)
      {
        return;
      }

      var scale = new SizeF(factor, factor);
      _pageList.Width = (int)(_pageList.Width * factor);
      _buttonRow.Height = (int)(_buttonRow.Height * factor);
      foreach (var button in _buttons.Values)
      {
        button.Scale(scale);
      }

      foreach (var item in _items)
      {
        var container = item.Page as ContainerControl;
        if (container == null || container.AutoScaleMode == AutoScaleMode.Inherit || container.AutoScaleMode == AutoScaleMode.None)
        {
          item.Page.Scale(scale);
        }
      }

      ClientSize = new Size((int)(ClientSize.Width * factor), (int)(ClientSize.Height * factor));
    }

    /// <summary>F1 asks the sheet for help (OnHelpRequested), wherever the focus is.</summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
      if (keyData == Keys.F1)
      {
        OnHelpRequested(new HelpEventArgs(MousePosition));
        return true;
      }

      return base.ProcessCmdKey(ref msg, keyData);
    }

    private void AddStandardButton(Buttons which, string text, DialogResult result)
    {
      var button = new WizardButton
      {
        Text = text,
        DialogResult = result,
        Size = new Size(88, 26),
        Margin = new Padding(4, 0, 4, 0)
      };
      _buttons.Add(which, button);
      _standardButtons.Controls.Add(button);
    }

    private void PageListSelectedIndexChanged(object sender, EventArgs e)
    {
      if (_listUpdating || _pageList.SelectedIndex < 0)
      {
        return;
      }

      Select(_pageList.SelectedIndex);
    }

    private void SetListSelection(int index)
    {
      _listUpdating = true;
      try
      {
        _pageList.SelectedIndex = index;
      }
      finally
      {
        _listUpdating = false;
      }
    }
  }
}
