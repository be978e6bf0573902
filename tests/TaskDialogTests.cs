/*
 * ELSTER task dialogs are shown modally and clicked through by Drive. Drive starts a WinForms
 * timer before calling show. Because the timer's ticks arrive through the modal dialog's message
 * loop, each tick can inspect the dialog and perform the next step. Each dialog test records the
 * texts each tick sees and checks the return value, and most also check what got stored in the
 * registry. Registry values are deleted first so a dialog actually appears. External programs are
 * replaced by recorder scripts, and WaitForFile reads back the arguments those scripts logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Lannetra.Common.UI.TaskDialog;
using Lannetra.Components.ElsterUiLibrary;
using Lannetra.Components.ElsterUtilities;
using Microsoft.Win32;
using Xunit;

namespace Elster.Tests
{
  /// <summary>
  /// The ELSTER task dialogs on the WinForms task dialog: each test shows the modal
  /// dialog on the Xvfb display and clicks it through from a timer of the dialog's message loop.
  /// </summary>
  [Collection("WinForms")]
  public class TaskDialogTests
  {
    private const string OptionsSubKey = @"SOFTWARE\Tallatix\Elektronische Steueranmeldung\Optionen";

    /// <summary>Runs show while the steps act on the dialog one by one; returns the dialogs' texts.</summary>
    private static List<string> Drive(Action show, params Action<Form>[] steps)
    {
      // One entry per tick that finds a form, so one dialog can appear several times; seen[0] is
      // the first dialog as first seen.
      var seen = new List<string>();
      var step = 0;
      var ticks = 0;
      // The timer belongs to the calling thread, so its ticks fire while show's modal loop runs.
      // It is disposed once show returns.
      using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
      {
        timer.Tick += (s, e) =>
        {
          // The last visible form is the most recently opened dialog. A tick that finds no form is
          // skipped without using up a step.
          var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
          if (form == null)
          {
            return;
          }

          // The snapshot is taken before the step acts, so it shows the dialog as the step found
          // it.
          seen.Add(string.Join("\n", All(form).Select(c => c.Text)));
          // Only one step runs per tick, so after a step closes a dialog the next step acts on the
          // next dialog. Once the steps are used up, more than 20 further ticks (over 2 seconds at
          // 100 ms) must pass before the fallback click.
          if (step < steps.Length)
          {
            steps[step++](form);
          }
          else if (++ticks > 20)
          {
            // A dialog the steps left open: press its last enabled button so that the test ends.
            All(form).OfType<Button>().LastOrDefault(b => b.Enabled)?.PerformClick();
          }
        };
        timer.Start();
        show();
      }

      // This is empty when show returned without any dialog; tests use that to prove a stored
      // answer was reused.
      return seen;
    }

    private static IEnumerable<Control> All(Control parent)
    {
      // Depth first, each parent before its children, produced lazily.
      foreach (Control c in parent.Controls)
      {
        yield return c;
        foreach (var child in All(c))
        {
          yield return child;
        }
      }
    }

    private static T Find<T>(Form form, string text) where T : Control
    {
      // This matches by substring, so "OK" or "Nein" also match texts with a mnemonic ampersand.
      // First throws if nothing matches.
      return All(form).OfType<T>().First(c => c.Text.Contains(text));
    }

    private static void Click(Form form, string text)
    {
      Find<Button>(form, text).PerformClick();
    }

    /// <summary>Writes an executable script that records its arguments in log.</summary>
    private static void WriteRecorder(string path, string log)
    {
      // Each run overwrites log with the script's arguments, and chmod makes the file executable
      // before it is used.
      File.WriteAllText(path, "#!/bin/sh\necho \"$@\" > '" + log + "'\n");
      System.Diagnostics.Process.Start("chmod", "+x '" + path + "'").WaitForExit();
    }

    private static string WaitForFile(string path)
    {
      // Polls up to 50 times at 100 ms, about 5 seconds, and returns null if the file never
      // appears.
      for (var i = 0; i < 50 && !File.Exists(path); i++)
      {
        Thread.Sleep(100);
      }

      return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
    }

    [Fact]
    public void U1_ConsentNeedsTheTick_IsStored_AndTheCommandLinkOpensTheNote()
    {
      RegUtil.DeleteValue(Registry.CurrentUser, OptionsSubKey, "UserDidReadEricDataProtection");
      var bin = Path.Combine(Path.GetTempPath(), "td-open-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(bin);
      var log = Path.Combine(bin, "opened.txt");
      // A recorder named xdg-open is put first on PATH. The test then expects the note's PDF path
      // as the recorded argument. PATH is restored in finally even if Drive throws.
      WriteRecorder(Path.Combine(bin, "xdg-open"), log);
      var path = Environment.GetEnvironmentVariable("PATH");
      Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
      var okEnabled = new List<bool>();
      var result = false;
      try
      {
        // OK starts disabled, the command link is clicked, and ticking the box enables OK before
        // it is pressed; okEnabled therefore expects false, then true.
        Drive(() => result = ElsterTaskDialogs.UserDidReadEricDataProtectionNote(null),
          f => okEnabled.Add(Find<Button>(f, "OK").Enabled),
          f => Click(f, "Informationen zur Datenschutzgrundverordnung"),
          f => Find<CheckBox>(f, "zur Kenntnis genommen").Checked = true,
          f => okEnabled.Add(Find<Button>(f, "OK").Enabled),
          f => Click(f, "OK"));
      }
      finally
      {
        Environment.SetEnvironmentVariable("PATH", path);
      }

      Assert.Equal(new[] { false, true }, okEnabled);
      Assert.True(result);
      Assert.True(Options.UserDidReadEricDataProtection);
      Assert.Equal(Path.Combine(Options.ElsterDataDir, "EricDataProtectionNote.pdf"), WaitForFile(log));
      // With the consent stored, a second call returns true without showing a dialog.
      Assert.Empty(Drive(() => Assert.True(ElsterTaskDialogs.UserDidReadEricDataProtectionNote(null))));
    }

    [Fact]
    public void U1_UntickingDisablesOkAgain_AndCancelStoresNothing()
    {
      RegUtil.DeleteValue(Registry.CurrentUser, OptionsSubKey, "UserDidReadEricDataProtection");
      var okEnabled = false;
      var result = true;
      // Ticking and then unticking must disable OK again, and Abbrechen returns false without
      // storing consent.
      Drive(() => result = ElsterTaskDialogs.UserDidReadEricDataProtectionNote(null),
        f => Find<CheckBox>(f, "zur Kenntnis genommen").Checked = true,
        f => Find<CheckBox>(f, "zur Kenntnis genommen").Checked = false,
        f => okEnabled = Find<Button>(f, "OK").Enabled,
        f => Click(f, "Abbrechen"));

      Assert.False(okEnabled);
      Assert.False(result);
      Assert.False(Options.UserDidReadEricDataProtection);
    }

    [Fact]
    public void U2_YesAndNoAreStoredAndReadBackWithoutAsking()
    {
      foreach (var answer in new[] { "Nein", "Ja" })
      {
        RegUtil.DeleteValue(Registry.CurrentUser, OptionsSubKey, "UserDidReadTemporaryCertificateStoringNote");
        // result starts at the opposite of the expected answer ("Nein" starts true, "Ja" starts
        // false), so the assertion proves the dialog set it.
        var result = answer == "Nein";
        var accept = string.Empty;
        Drive(() => result = ElsterTaskDialogs.UserDidReadTemporaryCertificateStoringNote(null),
          f => accept = ((Button) f.AcceptButton).Text,
          f => Click(f, answer));

        // In both rounds the default button is Nein.
        Assert.Equal("&Nein", accept);
        Assert.Equal(answer == "Ja", result);
        Assert.Equal(answer == "Ja" ? "1" : "0",
          RegUtil.GetRegString(Options.OptionsKey + @"\UserDidReadTemporaryCertificateStoringNote"));
        // The second call shows nothing and returns the stored answer.
        Assert.Empty(Drive(() => result = ElsterTaskDialogs.UserDidReadTemporaryCertificateStoringNote(null)));
        Assert.Equal(answer == "Ja", result);
      }
    }

    [Fact]
    public void U3_LockedDataNoticeNamesTheYear()
    {
      var seen = Drive(() => ElsterTaskDialogs.ShowDataProtectionDialogForLoge(null, 2019), f => Click(f, "OK"));

      Assert.Contains("Vorgänge des Jahres 2019 zunächst in Lohn + Gehalt entsperrt", seen[0]);
      Assert.Contains("Hier mehr erfahren", seen[0]);
    }

    [Fact]
    public void U4_TimeSpanChoiceReturnsTheClickedRadioButton()
    {
      // current starts true, so false can only come from clicking the other radio button.
      var current = true;
      var seen = Drive(() => current = ElsterTaskDialogs.UserChoosedCurrentYearForDisplayInElsterCentral("Das Jahr 2025 anzeigen"),
        f => Find<RadioButton>(f, "Frühere Jahre anzeigen").PerformClick(),
        f => Click(f, "OK"));

      Assert.False(current);
      Assert.Contains("Das Jahr 2025 anzeigen", seen[0]);
    }

    [Fact]
    public void U5_MessageDialogReturnsTheClickedButton()
    {
      var result = DialogResult.None;
      Drive(() => result = ElsterTaskDialogs.ShowElsterTaskDialog(null, "ELSTER", "Senden?", "Text", "Mehr",
          MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation),
        f => Click(f, "Nein"));

      Assert.Equal(DialogResult.No, result);
    }

    [Fact]
    public void U5_SendCheckDefaultsToNo()
    {
      var accept = string.Empty;
      var result = DialogResult.None;
      Drive(() => result = ElsterTaskDialogs.ShowTaxCaseSendCheckTaskDialogYesNo(IntPtr.Zero, "Trotzdem senden?", details: "Zeile 3"),
        f => accept = ((Button) f.AcceptButton).Text,
        f => Click(f, "Ja"));

      Assert.Equal("&Nein", accept);
      Assert.Equal(DialogResult.Yes, result);
    }

    [Fact]
    public void U6_MissingConfigurationStartsTheConfigurationProgram()
    {
      // The real ElsterConfig.exe, if present, is moved aside and a recorder is put in its place.
      // finally removes the recorder and puts the original back.
      var exe = Path.Combine(Helper.GetElsterProgPath(), "ElsterConfig.exe");
      var kept = exe + ".kept";
      var log = Path.Combine(Path.GetTempPath(), "td-config-" + Guid.NewGuid().ToString("N") + ".txt");
      if (File.Exists(exe))
      {
        File.Move(exe, kept);
      }

      try
      {
        WriteRecorder(exe, log);
        Drive(() => ElsterTaskDialogs.ShowMissingConfigurationTaskDialogAndStartConfig("LG", "/tmp/daten"), f => Click(f, "Ja"));
      }
      finally
      {
        File.Delete(exe);
        if (File.Exists(kept))
        {
          File.Move(kept, exe);
        }
      }

      // The arguments carry the app id and data path that were passed to the dialog.
      Assert.Equal("/appid:LG /datapath:/tmp/daten", WaitForFile(log));
    }

    [Fact]
    public void U7_NoCertificateNoticeShowsTheResourceTexts()
    {
      var result = DialogResult.None;
      var seen = Drive(() => result = ElsterTaskDialogs.ShowNoCertificateDialog(), f => Click(f, "OK"));

      Assert.Equal(DialogResult.OK, result);
      Assert.Contains("Kein Zugriff auf das Zertifikat", seen[0]);
      // The resource text keeps its "\r\n" line breaks.
      Assert.Contains("Zertifikat wurde nicht gefunden.\r\n\r\nBitte prüfen Sie", seen[0]);
    }

    [Fact]
    public void U8_NoRightDialogsCloseWithOk()
    {
      var results = new List<int>();
      var seen = Drive(() =>
        {
          // The three dialogs open one after another in a single show call, and each OK step
          // closes one of them; seen[2] is expected to be the third dialog.
          results.Add(new SendungDeleteNoRightTaskDialog().Show());
          results.Add(new SendungenNoRightTaskDialog().Show());
          results.Add(new VersandNoRightTaskDialog("LStB", "Muster GmbH").Show());
        },
        f => Click(f, "OK"), f => Click(f, "OK"), f => Click(f, "OK"));

      Assert.Equal(new[] { 1, 1, 1 }, results);
      Assert.Contains("Die LStB der Firma Muster GmbH kann nicht versendet werden", seen[2]);
    }

    [Fact]
    public void CloseBoxCancelsOnlyWhereCancellationIsAllowed()
    {
      var result = DialogResult.None;
      // The close box does not end the send check, so the second step still clicks Ja and the
      // result is Yes. The command box closed the same way returns -1.
      Drive(() => result = ElsterTaskDialogs.ShowTaxCaseSendCheckTaskDialogYesNo(IntPtr.Zero, "Senden?"),
        f => f.Close(), f => Click(f, "Ja"));
      var answer = 0;
      Drive(() => answer = LxTaskDialog.ShowCommandBox("ELSTER", "Wechseln?", "", "", "", "", "A|B"), f => f.Close());

      Assert.Equal(DialogResult.Yes, result);
      Assert.Equal(-1, answer);
    }
  }
}
