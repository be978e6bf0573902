using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Lannetra.Components.Elster.DbUpdate.Assistant
{
  /// <summary>
  /// The window that updates the old ELSTER database (Elster.sdb) to the new one (Magpie.sdb) with a
  /// progress bar, when the data path holds an old database and no new one yet.
  /// </summary>
  public class ElsterDbUpdateAssistant
  {
    public string DataPath { get; set; }

    /// <summary>True when Magpie.sdb can be used: updated now, or nothing to update.</summary>
    public bool StartElsterDbUpdate(IntPtr ownerHandle)
    {
      if (!IsUpdateNeeded())
      {
        return true;
      }

      var update = new ElsterDbUpdate { DataPath = DataPath };
      using (var window = new Form())
      using (var progressBar = new ProgressBar { Dock = DockStyle.Bottom, Height = 24 })
      {
        window.Text = "ELSTER-Datenbank";
        window.FormBorderStyle = FormBorderStyle.FixedDialog;
        window.StartPosition = ownerHandle == IntPtr.Zero ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
        window.ControlBox = false;
        window.ClientSize = new Size(420, 90);
        window.Padding = new Padding(12);
        window.Controls.Add(new Label { Dock = DockStyle.Fill, Text = "Die ELSTER-Datenbank wird auf die neue Version aktualisiert. Bitte warten Sie einen Moment." });
        window.Controls.Add(progressBar);

        var updated = false;
        window.Shown += (sender, e) =>
        {
          window.Refresh();
          updated = update.StartDbUpdateToMagpie(progressBar);
          window.Close();
        };
        window.ShowDialog(ownerHandle == IntPtr.Zero ? null : new OwnerWindow(ownerHandle));
        return updated;
      }
    }

    private bool IsUpdateNeeded()
    {
      foreach (var folder in new[] { DataPath, Path.Combine(DataPath, "Elster") })
      {
        if (File.Exists(Path.Combine(folder, "Magpie.sdb")))
        {
          return false;
        }
      }

      return File.Exists(Path.Combine(DataPath, "Elster.sdb")) || File.Exists(Path.Combine(DataPath, "Elster", "Elster.sdb"));
    }

    private sealed class OwnerWindow : IWin32Window
    {
      public OwnerWindow(IntPtr handle)
      {
        Handle = handle;
      }

      public IntPtr Handle { get; }
    }
  }
}
