/*
 * Asks for one year for the ELSTER history in a fixed-size modal form. The constructor fills a
 * drop-down list, and a SelectedIndexChanged handler copies each new pick into ChosenYear. The
 * only button closes the form with OK.
 */
namespace Lannetra.Components.ElsterUiLibrary
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Asks for one year between minYear and maxYear (newest first). ChosenYear is maxYear until
    /// the user picks another, so it holds a year of the span however the dialog is closed.
    /// </summary>
    public class YearSelectComboboxDialog : Form
    {
        private readonly ComboBox _comboYears;

        public YearSelectComboboxDialog(int minYear, int maxYear)
        {
            ChosenYear = maxYear;

            Text = "ELSTER-Historie Zeitraumauswahl";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(330, 110);
            Font = new Font("Tahoma", 8.25F);

            var label = new Label
            {
                Text = "Bitte wählen Sie das Jahr, dessen Vorgänge angezeigt werden sollen:",
                Location = new Point(12, 12),
                Size = new Size(306, 30)
            };
            _comboYears = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(12, 45),
                Width = 100
            };
            // The loop counts down, so the newest year comes first; with maxYear three above
            // minYear there are four entries.
            for (var year = maxYear; year >= minYear; year--)
            {
                _comboYears.Items.Add(year);
            }
            // When minYear is above maxYear, the list stays empty, nothing is selected, and
            // ChosenYear keeps maxYear.
            if (_comboYears.Items.Count > 0)
            {
                _comboYears.SelectedIndex = 0;
            }
            // The handler is attached after the first selection, so the preselection does not fire
            // it; ChosenYear already equals that year.
            _comboYears.SelectedIndexChanged += (sender, e) => ChosenYear = (int)_comboYears.SelectedItem;

            var buttonOk = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Location = new Point(243, 75),
                Size = new Size(75, 23)
            };
            // There is no cancel button; closing by the window's close box still leaves ChosenYear
            // set.
            AcceptButton = buttonOk;
            Controls.AddRange(new Control[] { label, _comboYears, buttonOk });
        }

        public int ChosenYear { get; private set; }
    }
}
