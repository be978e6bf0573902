using System;
using System.Windows.Forms;

namespace Tallatix.WizardFramework40.Buttons
{
  /// <summary>
  /// A button of the wizard's button row. A button with a DialogResult also closes a modeless form
  /// after its Click handlers ran, so Closing sees the result; a modal form closes by itself.
  /// </summary>
  public class WizardButton : Button
  {
    protected override void OnClick(EventArgs e)
    {
      var form = FindForm();
      if (form != null && DialogResult != DialogResult.None)
      {
        form.DialogResult = DialogResult;
      }

      base.OnClick(e);

      if (form == null || DialogResult == DialogResult.None || form.Modal || form.IsDisposed)
      {
        return;
      }

      form.Close();
      if (!form.IsDisposed && form.Visible)
      {
        // The close was cancelled: a later close by the window frame must not see this result.
        form.DialogResult = DialogResult.None;
      }
    }
  }
}
