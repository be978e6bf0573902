/*
 * A Windows Forms control for entering an IPv4 address in four three-character boxes with dot
 * labels between them. Typing in a box raises IpChanged through OctetTextChanged. The Ip setter
 * fills all four boxes while _settingIp is set, so the event is raised once and focus stays where
 * it is. The key handlers move focus between boxes through MoveTo, and ArrangeBoxes lays the
 * children out left to right whenever the control is resized.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Lannetra.Components.Elster.UI.IpControl
{
  /// <summary>
  /// An IPv4 address entry: four octet boxes separated by dots. <see cref="Ip"/> joins the boxes
  /// with dots, so an empty address reads "...". Digits only; three digits or a dot move on to the
  /// next box, Backspace in an empty box goes back.
  /// </summary>
  public class IPControl : UserControl
  {
    private readonly TextBox[] _octets = new TextBox[4];
    /// <summary>
    /// True while the Ip setter writes the boxes, so their TextChanged handlers neither move focus
    /// nor raise IpChanged once per box.
    /// </summary>
    private bool _settingIp;

    public IPControl()
    {
      SuspendLayout();
      BorderStyle = BorderStyle.Fixed3D;
      BackColor = SystemColors.Window;
      for (var i = 0; i < _octets.Length; i++)
      {
        var box = new TextBox
        {
          BorderStyle = BorderStyle.None,
          MaxLength = 3,
          TextAlign = HorizontalAlignment.Center,
          Tag = i,
          TabIndex = i
        };
        box.KeyPress += OctetKeyPress;
        box.KeyDown += OctetKeyDown;
        box.TextChanged += OctetTextChanged;
        _octets[i] = box;
        Controls.Add(box);
        // Dots go only between boxes, so Controls holds box, dot, box, dot, box, dot, box;
        // ArrangeBoxes relies on this order when it places them.
        if (i < _octets.Length - 1)
        {
          Controls.Add(new Label { Text = ".", AutoSize = false, TextAlign = ContentAlignment.MiddleCenter, Tag = "dot" });
        }
      }

      ResumeLayout(false);
      ArrangeBoxes();
    }

    /// <summary>Raised when the address changes; data binding uses it to write Ip back.</summary>
    public event EventHandler IpChanged;

    [Bindable(true)]
    public string Ip
    {
      get { return string.Join(".", Array.ConvertAll(_octets, o => o.Text)); }
      set
      {
        var parts = (value ?? string.Empty).Split('.');
        _settingIp = true;
        try
        {
          for (var i = 0; i < _octets.Length; i++)
          {
            // Missing parts clear the remaining boxes and extra parts are ignored. For example,
            // "10.0" gives 10, 0, empty, empty, and null clears all four.
            _octets[i].Text = i < parts.Length ? parts[i].Trim() : string.Empty;
          }
        }
        finally
        {
          _settingIp = false;
        }

        OnIpChanged(EventArgs.Empty);
      }
    }

    public override Color BackColor
    {
      get { return base.BackColor; }
      set
      {
        base.BackColor = value;
        foreach (Control control in Controls)
        {
          control.BackColor = value;
        }
      }
    }

    protected virtual void OnIpChanged(EventArgs e)
    {
      IpChanged?.Invoke(this, e);
    }

    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);
      ArrangeBoxes();
    }

    protected override void OnEnabledChanged(EventArgs e)
    {
      base.OnEnabledChanged(e);
      foreach (var box in _octets)
      {
        box.Enabled = Enabled;
      }
    }

    private void ArrangeBoxes()
    {
      if (_octets[3] == null)
      {
        return;
      }

      const int dotWidth = 8;
      var width = ClientSize.Width;
      // Example: a client width of 100 gives (100 − 24) / 4 = 19 px per box, and a box is never
      // narrower than 10 px.
      var boxWidth = Math.Max(10, (width - 3 * dotWidth) / 4);
      var boxHeight = _octets[0].PreferredHeight;
      var top = Math.Max(0, (ClientSize.Height - boxHeight) / 2);
      var x = 0;
      foreach (Control control in Controls)
      {
        var isDot = control is Label;
        var controlWidth = isDot ? dotWidth : boxWidth;
        control.SetBounds(x, isDot ? 0 : top, controlWidth, isDot ? ClientSize.Height : boxHeight);
        x += controlWidth;
      }
    }

    private void OctetKeyPress(object sender, KeyPressEventArgs e)
    {
      var box = (TextBox)sender;
      // A dot or a space is never typed into a box. It moves on only from a box that already holds
      // digits.
      if (e.KeyChar == '.' || e.KeyChar == ' ')
      {
        e.Handled = true;
        if (box.TextLength > 0)
        {
          MoveTo((int)box.Tag + 1);
        }

        return;
      }

      // Control characters such as Backspace pass through; letters and other symbols are dropped.
      e.Handled = !char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar);
    }

    private void OctetKeyDown(object sender, KeyEventArgs e)
    {
      var box = (TextBox)sender;
      if (e.KeyCode == Keys.Back && box.TextLength == 0)
      {
        MoveTo((int)box.Tag - 1);
      }
    }

    private void OctetTextChanged(object sender, EventArgs e)
    {
      if (_settingIp)
      {
        return;
      }

      var box = (TextBox)sender;
      // Only the focused box advances on its third character. In the last box, MoveTo(4) is out of
      // range and does nothing.
      if (box.TextLength == box.MaxLength && box.Focused)
      {
        MoveTo((int)box.Tag + 1);
      }

      OnIpChanged(EventArgs.Empty);
    }

    private void MoveTo(int index)
    {
      if (index < 0 || index >= _octets.Length)
      {
        return;
      }

      _octets[index].Focus();
      _octets[index].SelectAll();
    }
  }
}
