/*
 * Shows the tax-case rows of an ElsterDataSet in a grid below four filter combo boxes. BindDataSet
 * fills the boxes and restores each kept choice through RegUtil. It then builds a DataView sorted
 * by newest DeliverDate and filters it before the grid binds to it. Later choices in a box are
 * stored and refilter the view. The _bindingFilters flag silences those change events while the
 * code itself fills or clears the boxes. Cell formatting and link clicks pass status texts and row
 * actions to the partial methods FormatStatus and OnRowAction.
 */
namespace Valvavel.Components.ElsterControl20
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Forms;
    using Lannetra.Components.ElsterUtilities;

    /// <summary>
    /// The list of the ELSTER-Zentrale (outbox or history): filter lists for tax type, year, user
    /// and company above a grid of the ElsterDaten rows with status, tax type, period, company,
    /// user, delivery date and the row actions "Vorschau/Anzeigen/Details". The members that work
    /// with the controller and the data server are in ElsterControl.TaxCases.cs.
    /// </summary>
    public partial class ElsterControl : UserControl
    {
        /// <summary>
        /// The first entry of every filter list; choosing or storing it leaves that column
        /// unfiltered in BuildRowFilter.
        /// </summary>
        private const string AllEntries = "Alle";
        private const string SettingsKeyRoot = Options.OptionsKey + @"\ElsterZentrale\";

        /// <summary>
        /// Selects the controller's values for outbox or history and the header of the date column.
        /// </summary>
        private readonly bool _isOutbox;
        private ElsterDataSet _dataSet;
        /// <summary>
        /// Null before BindDataSet and after Clear; ApplyFilter and VisibleRows treat null as no
        /// rows.
        /// </summary>
        private DataView _view;
        /// <summary>
        /// True while the code itself fills or clears the combo boxes, so FilterChanged neither
        /// stores the passing selections nor refilters.
        /// </summary>
        private bool _bindingFilters;

        internal readonly ComboBox comboTaxType;
        internal readonly ComboBox comboYear;
        internal readonly ComboBox comboUser;
        internal readonly ComboBox comboCompany;
        internal readonly DataGridView grid;

        public ElsterControl(bool isOutbox)
        {
            _isOutbox = isOutbox;

            // Widths are in pixels, and each box already has FilterChanged attached.
            comboTaxType = CreateFilterComboBox(180);
            comboYear = CreateFilterComboBox(70);
            comboUser = CreateFilterComboBox(120);
            comboCompany = CreateFilterComboBox(180);

            var filterPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, AutoScroll = true, Margin = new Padding(0) };
            AddFilter(filterPanel, "Steuerart:", comboTaxType);
            AddFilter(filterPanel, "Jahr:", comboYear);
            AddFilter(filterPanel, "Benutzer:", comboUser);
            AddFilter(filterPanel, "Firma:", comboCompany);

            grid = CreateGrid();

            // Row 0 holds the filter bar at a fixed 30 pixels; row 1 gives the grid the remaining
            // height.
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 2, Margin = new Padding(0) };
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            layout.Controls.Add(filterPanel, 0, 0);
            layout.Controls.Add(grid, 0, 1);
            Controls.Add(layout);
        }

        /// <summary>Key under which the filter choices of this list are kept ("History", "AusgangsKorb").</summary>
        public string UserSettingsKey { get; set; }

        public string DataPath { get; set; }

        [Obsolete("Only still needed for the NLA XML data (MTBA-2846).")]
        public string AppId { get; set; }

        /// <summary>Sets the year filter back to all years, also in the kept settings.</summary>
        public void ResetYearComboBox()
        {
            // Stored first because setting SelectedIndex to 0 raises no change event when "Alle"
            // is already selected; otherwise FilterChanged stores it again and refilters.
            SaveSetting(comboYear, AllEntries);
            // A list that was never bound has no items, and index 0 would throw.
            if (comboYear.Items.Count > 0)
            {
                comboYear.SelectedIndex = 0;
            }
        }

        /// <summary>Drops the bound rows and the filter values.</summary>
        public void Clear()
        {
            grid.DataSource = null;
            _view = null;
            _dataSet = null;
            // Clearing the items drops the selection, which can raise SelectedIndexChanged; the
            // flag stops FilterChanged from overwriting the kept choices with a null selection.
            _bindingFilters = true;
            foreach (var combo in FilterComboBoxes)
            {
                combo.Items.Clear();
            }
            _bindingFilters = false;
        }

        /// <summary>The rows that pass the filters, in the order shown.</summary>
        internal IEnumerable<ElsterDataSet.ElsterDatenRow> VisibleRows
        {
            get
            {
                // ToList copies the rows, so callers can delete rows from the data set while going
                // through the result.
                return _view == null
                    ? Enumerable.Empty<ElsterDataSet.ElsterDatenRow>()
                    : _view.Cast<DataRowView>().Select(v => (ElsterDataSet.ElsterDatenRow)v.Row).ToList();
            }
        }

        /// <summary>The ids of the selected rows, in the order shown.</summary>
        internal IEnumerable<Guid> SelectedGuids
        {
            get
            {
                // Sorting by Index gives the shown order, whatever order the user selected the
                // rows in; grid rows without a DataRowView are skipped.
                return grid.SelectedRows.Cast<DataGridViewRow>()
                    .OrderBy(r => r.Index)
                    .Select(r => r.DataBoundItem as DataRowView)
                    .Where(v => v != null)
                    .Select(v => ((ElsterDataSet.ElsterDatenRow)v.Row).Guid)
                    .ToList();
            }
        }

        /// <summary>
        /// Shows the rows of dataSet, offers the given values in the filter lists and takes the kept
        /// filter choices again where the list still offers them.
        /// </summary>
        internal void BindDataSet(ElsterDataSet dataSet, IEnumerable<string> taxTypes, IEnumerable<string> years,
                                  IEnumerable<string> users, IEnumerable<string> companies)
        {
            _dataSet = dataSet;
            // The flag spans all four fills, so none of their selection changes refilters the
            // previous view or stores a choice.
            _bindingFilters = true;
            FillComboBox(comboTaxType, taxTypes);
            FillComboBox(comboYear, years);
            FillComboBox(comboUser, users);
            FillComboBox(comboCompany, companies);
            _bindingFilters = false;

            // The new view is sorted newest first and filtered by the restored choices before the
            // grid binds to it, so the grid never shows the unfiltered rows.
            _view = new DataView(dataSet.ElsterDaten) { Sort = "DeliverDate DESC" };
            ApplyFilter();
            grid.DataSource = _view;
        }

        /// <summary>Runs the action of a row's link ("Vorschau", "Anzeigen", "Details").</summary>
        partial void OnRowAction(ElsterDataSet.ElsterDatenRow row, string action);

        /// <summary>Gives the text and colour of a status id.</summary>
        partial void FormatStatus(int statusId, ref string text, ref Color color);

        /// <summary>
        /// The row filter for the chosen values; "Alle" or no choice leaves a column unfiltered.
        /// </summary>
        internal static string BuildRowFilter(string taxTypeText, string year, string user, string company)
        {
            // For "Alle", "2023", null and "A'B" this gives "[Year] = '2023' AND [Company] =
            // 'A''B'"; with all four unfiltered it returns an empty string, which DataView takes
            // as no filter.
            var parts = new List<string>();
            AddCondition(parts, "TaxTypeText", taxTypeText);
            AddCondition(parts, "Year", year);
            AddCondition(parts, "User", user);
            AddCondition(parts, "Company", company);
            return string.Join(" AND ", parts);
        }

        private static void AddCondition(ICollection<string> parts, string column, string value)
        {
            if (string.IsNullOrEmpty(value) || value == AllEntries) return;
            // Doubling single quotes keeps a value containing one inside the string literal of the
            // DataView expression; the brackets accept any column name.
            parts.Add($"[{column}] = '{value.Replace("'", "''")}'");
        }

        private IEnumerable<ComboBox> FilterComboBoxes
        {
            get { return new[] { comboTaxType, comboYear, comboUser, comboCompany }; }
        }

        private void ApplyFilter()
        {
            // FilterChanged can call this before any data is bound.
            if (_view == null) return;
            _view.RowFilter = BuildRowFilter(comboTaxType.SelectedItem as string, comboYear.SelectedItem as string,
                                             comboUser.SelectedItem as string, comboCompany.SelectedItem as string);
        }

        private void FillComboBox(ComboBox combo, IEnumerable<string> values)
        {
            // "Alle" always comes first, so index 0 is the unfiltered choice; empty and duplicate
            // values are dropped.
            combo.Items.Clear();
            combo.Items.Add(AllEntries);
            foreach (var value in values ?? Enumerable.Empty<string>())
            {
                if (!string.IsNullOrEmpty(value) && !combo.Items.Contains(value))
                {
                    combo.Items.Add(value);
                }
            }

            // A kept choice that the new values no longer offer, such as a year whose rows are
            // gone, gives IndexOf -1 and falls back to "Alle".
            var kept = LoadSetting(combo);
            var index = string.IsNullOrEmpty(kept) ? 0 : combo.Items.IndexOf(kept);
            combo.SelectedIndex = index < 0 ? 0 : index;
        }

        private void FilterChanged(object sender, EventArgs e)
        {
            if (_bindingFilters) return;
            // Stores the new choice under this list's settings key before refiltering.
            SaveSetting((ComboBox)sender, ((ComboBox)sender).SelectedItem as string);
            ApplyFilter();
        }

        private string SettingPath(ComboBox combo)
        {
            // Without UserSettingsKey, choices are neither loaded nor stored.
            if (string.IsNullOrEmpty(UserSettingsKey)) return null;
            // Any box other than the first three maps to Company; for UserSettingsKey "History"
            // the year box uses SettingsKeyRoot + "History\Year".
            string name = combo == comboTaxType ? "TaxType" : combo == comboYear ? "Year" : combo == comboUser ? "User" : "Company";
            return SettingsKeyRoot + UserSettingsKey + @"\" + name;
        }

        private string LoadSetting(ComboBox combo)
        {
            var path = SettingPath(combo);
            return path == null ? null : RegUtil.GetRegString(path);
        }

        private void SaveSetting(ComboBox combo, string value)
        {
            var path = SettingPath(combo);
            if (path != null)
            {
                RegUtil.SetRegString(path, value);
            }
        }

        private ComboBox CreateFilterComboBox(int width)
        {
            // DropDownList allows only the offered entries, so SelectedItem is one of the list's
            // strings or null.
            var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = width, Margin = new Padding(2, 3, 10, 2) };
            combo.SelectedIndexChanged += FilterChanged;
            return combo;
        }

        private static void AddFilter(FlowLayoutPanel panel, string caption, ComboBox combo)
        {
            panel.Controls.Add(new Label { Text = caption, AutoSize = true, Margin = new Padding(2, 7, 0, 2) });
            panel.Controls.Add(combo);
        }

        private DataGridView CreateGrid()
        {
            // AutoGenerateColumns is off, so only the columns added below appear; in Fill mode
            // their FillWeight values share the width, e.g. status 150 against info 70.
            var dataGrid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AutoGenerateColumns = false,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                ReadOnly = true,
                MultiSelect = true,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                RowHeadersVisible = false,
                BackgroundColor = SystemColors.Window,
                BorderStyle = BorderStyle.FixedSingle,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };

            dataGrid.Columns.Add(TextColumn("StatusID", "Status", 150));
            dataGrid.Columns.Add(TextColumn("TaxTypeText", "Steuerart", 160));
            dataGrid.Columns.Add(TextColumn("Period", "Zeitraum", 100));
            dataGrid.Columns.Add(TextColumn("Company", "Firma", 140));
            dataGrid.Columns.Add(TextColumn("User", "Benutzer", 90));
            // The outbox holds created and sent cases, so its date header differs from the
            // history's.
            var dateColumn = TextColumn("DeliverDate", _isOutbox ? "Erstellt/gesendet am" : "Gesendet am", 120);
            dateColumn.DefaultCellStyle.Format = "dd.MM.yyyy HH:mm";
            dataGrid.Columns.Add(dateColumn);
            dataGrid.Columns.Add(LinkColumn("ActionType", "Protokoll", 70));
            dataGrid.Columns.Add(LinkColumn("InfoType", "Info", 70));

            // Rows to send or delete are picked by the user; none is preselected.
            dataGrid.DataBindingComplete += (sender, e) => dataGrid.ClearSelection();
            dataGrid.CellFormatting += GridCellFormatting;
            dataGrid.CellContentClick += GridCellContentClick;
            return dataGrid;
        }

        private static DataGridViewTextBoxColumn TextColumn(string property, string header, int weight)
        {
            return new DataGridViewTextBoxColumn
            {
                DataPropertyName = property,
                Name = property,
                HeaderText = header,
                FillWeight = weight,
                SortMode = DataGridViewColumnSortMode.Automatic
            };
        }

        private static DataGridViewLinkColumn LinkColumn(string property, string header, int weight)
        {
            return new DataGridViewLinkColumn
            {
                DataPropertyName = property,
                Name = property,
                HeaderText = header,
                FillWeight = weight,
                SortMode = DataGridViewColumnSortMode.Automatic
            };
        }

        private void GridCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            var column = grid.Columns[e.ColumnIndex].Name;
            // FormatStatus only overwrites the ids it knows, so an unknown id keeps its invariant
            // number as text and the grid's fore colour, e.g. 42 shows as "42".
            if (column == "StatusID" && e.Value is int)
            {
                var text = ((int)e.Value).ToString(CultureInfo.InvariantCulture);
                var color = grid.DefaultCellStyle.ForeColor;
                FormatStatus((int)e.Value, ref text, ref color);
                e.Value = text;
                e.CellStyle.ForeColor = color;
                e.FormattingApplied = true;
            }
            else if (column == "DeliverDate" && e.Value is DateTime && (DateTime)e.Value == DateTime.MinValue)
            {
                // DateTime.MinValue shows as an empty cell rather than as 01.01.0001 00:00.
                e.Value = string.Empty;
                e.FormattingApplied = true;
            }
        }

        private void GridCellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // RowIndex -1 is the header row, and only link columns carry an action.
            if (e.RowIndex < 0 || !(grid.Columns[e.ColumnIndex] is DataGridViewLinkColumn)) return;
            var view = grid.Rows[e.RowIndex].DataBoundItem as DataRowView;
            // The cell's value is the action name, e.g. "Vorschau"; an empty cell or a row without
            // a DataRowView does nothing.
            var action = grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value as string;
            if (view == null || string.IsNullOrEmpty(action)) return;
            OnRowAction((ElsterDataSet.ElsterDatenRow)view.Row, action);
        }
    }
}
