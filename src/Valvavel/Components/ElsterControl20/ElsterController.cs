/*
 * Loads, caches and filters two lists of tax-case items, one for an outbox and one for a history,
 * and turns them into rows of an ElsterDataSet for display. An asynchronous load opens its own
 * data server from the injected server's data path. It fills the matching list once, keeping only
 * items of known companies and deleting previews, then builds rows from the items flagged for that
 * view. The filter values, item lookups, delete, hide and refresh calls all work on the cached
 * lists, so they expect the matching list to be loaded first. Clear empties the lists but leaves
 * them non-null, so later loads do not read items again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lannetra.Components.ElsterDataServerUtilities;
using Lannetra.Components.ElsterUtilities;
using Tallatix.Elster.DataServer;
using Tallatix.Elster.DataServer.Provider;

namespace Valvavel.Components.ElsterControl20
{
    public class ElsterController
    {
        #region Constructor

        public ElsterController(IElsterDataServer dataServer)
        {
            _dataServer = dataServer;
        }

        #endregion

        #region Private Fields

        private readonly IElsterDataServer _dataServer;
        /// <summary>
        /// Null until the first load; a non-null value makes InitializeDataModels skip loading.
        /// </summary>
        private List<ElsterControlItem> _dataModelsForOutbox;
        private List<ElsterControlItem> _dataModelsForHistory;
        /// <summary>
        /// Last load started for each view; reused while running and read by the
        /// loaded/still-loading properties.
        /// </summary>
        private Task<Tuple<bool, ElsterDataSet>> _loadTaskOutbox;
        private Task<Tuple<bool, ElsterDataSet>> _loadTaskHistory;
        /// <summary>
        /// Comma-separated company Guids that restrict which items are kept; empty leads to the
        /// fallback in FilterEntities.
        /// </summary>
        private string _activeCompanies = string.Empty;
        /// <summary>
        /// Subtracted from the visible rejected count and kept only by the setter and increment
        /// below.
        /// </summary>
        private int _nrOfHiddenPartiallyAcceptedLstbs;

        #endregion

        #region Public Properties

        public int NumberOfRejectedItemsVisible
        {
            get
            {
                if (_dataModelsForOutbox == null) return 0;
                // Counts invalid requests of both kinds plus valid answers still shown in the
                // outbox, minus the hidden number; e.g. 3 invalid, 2 shown answers and 1 hidden
                // give 4.
                return _dataModelsForOutbox.Count(i =>
                                                      i.State == StatusIDs.CsblRequest_Invalid ||
                                                      i.State == StatusIDs.CsbltRequest_Invalid ||
                                                      (i.State == StatusIDs.CsblAnswer_Valid && i.ShowInOutbox)) - _nrOfHiddenPartiallyAcceptedLstbs;
            }
        }

        #endregion

        #region Public Methods

        public Task<Tuple<bool, ElsterDataSet>> CreateViewModelsAsync(bool forOutbox)
        {
            // The path is read on the calling thread so the background load can open its own
            // server instead of sharing _dataServer.
            string dataPath = DataServerProvider.GetDefinedDataPath(_dataServer);
            return CreateViewModelsAsync(forOutbox, dataPath);
        }

        public void InitializeDataModels(bool forOutbox)
        {
            InitializeDataModels(_dataServer, forOutbox);
        }

        public ElsterDataSet CreateViewModels(bool forOutbox)
        {
            return CreateViewModels(_dataServer, forOutbox);
        }

        public void RefreshAfterTransmission(ElsterDataSet viewModelSet, IEnumerable<Guid> itemIdsToRefresh)
        {
            foreach (Guid id in itemIdsToRefresh)
            {
                // Needs the outbox list loaded; SingleOrDefault throws if an id occurs twice in
                // the list or in the table.
                var dataModel = _dataModelsForOutbox.SingleOrDefault(i => i.Id == id);
                var viewModel = viewModelSet.ElsterDaten.SingleOrDefault(i => i.Guid == id);
                if ((dataModel == null) || (viewModel == null)) continue;
                
                // The item is reread from the server before its row is updated, so the row shows
                // the state after transmission.
                dataModel.UpdateItem(_dataServer);
                dataModel.UpdateViewModel(viewModel, true);
                // Inserted at the front so it comes first when history rows are next built; the
                // same object is then held by both lists.
                if (_dataModelsForHistory != null && dataModel.ShowInHistory)
                    _dataModelsForHistory.Insert(0, dataModel);
            }
        }

        public void SetNrOfHiddenPartiallyAcceptedLstbs(int NrOfHiddenPartiallyAcceptedLstbs)
        {
            _nrOfHiddenPartiallyAcceptedLstbs = NrOfHiddenPartiallyAcceptedLstbs;
        }

        public void IncreaseNrOfHiddenPartiallyAcceptedLstbs()
        {
            _nrOfHiddenPartiallyAcceptedLstbs++;
        }

        public void DeleteTaxCaseInOutbox(ElsterDataSet viewModelSet, ElsterDataSet.ElsterDatenRow viewModel)
        {
            // Only the first match receives the delete call, but RemoveAll drops every list entry
            // with that id.
            var i = _dataModelsForOutbox.FindIndex(item => item.Id == viewModel.Guid);
            if (i < 0) return;

            _dataModelsForOutbox[i].DeleteTaxCase(_dataServer);
            _dataModelsForOutbox.RemoveAll(i2 => i2.Id == viewModel.Guid);

            viewModelSet.ElsterDaten.RemoveElsterDatenRow(viewModel);
        }

        public void HideTaxCaseInOutbox(ElsterDataSet viewModelSet, ElsterDataSet.ElsterDatenRow viewModel)
        {
            var i = _dataModelsForOutbox.FindIndex(item => item.Id == viewModel.Guid);
            if (i < 0) return;

            // Unlike delete, the item stays in the cached list, so the filter values below still
            // include it.
            _dataModelsForOutbox[i].HideTaxCase(_dataServer);

            viewModelSet.ElsterDaten.RemoveElsterDatenRow(viewModel);
        }

        public bool ViewModelsForOutboxAlreadyLoaded
        {
            // IsCompleted is also true for a faulted or cancelled load.
            get { return _loadTaskOutbox != null && _loadTaskOutbox.IsCompleted; }
        }

        public bool ViewModelsForHistoryAlreadyLoaded
        {
            get { return _loadTaskHistory != null && _loadTaskHistory.IsCompleted; }
        }

        public bool ViewModelsForOutboxStillLoading
        {
            get { return _loadTaskOutbox != null && !_loadTaskOutbox.IsCompleted; }
        }

        public bool ViewModelsForHistoryStillLoading
        {
            get { return _loadTaskHistory != null && !_loadTaskHistory.IsCompleted; }
        }

        public void SetActiveCompanies(string companies)
        {
            _activeCompanies = companies;
        }

        public IEnumerable<string> GetTaxTypeValues(bool forOutbox)
        {
            // Throws if the list for this view has not been loaded, as do the other value and item
            // lookups below.
            return GetModels(forOutbox).Select(item => item.GetRowTaxTypeDescription()).Distinct().OrderBy(s => s);
        }

        public IEnumerable<string> GetYearValues(bool forOutbox)
        {
            // Years are ordered as numbers before being turned into text, so 2021 comes before
            // 2020 and 999 after both.
            return GetModels(forOutbox).Select(item => item.Year).Distinct().OrderByDescending(i => i).Select(i => i.ToString());
        }

        public IEnumerable<string> GetUserValues(bool forOutbox)
        {
            return GetModels(forOutbox).Select(item => item.User).Distinct().OrderBy(s => s, new LogicalStringComparer());
        }

        public IEnumerable<string> GetCompanyValues(bool forOutbox)
        {
            return GetModels(forOutbox).Select(item => item.Company).Distinct().OrderBy(s => s, new LogicalStringComparer());
        }

        public ElsterControlItem GetItem(Guid guid, bool forOutbox)
        {
            // Single throws when the Guid is missing or appears more than once.
            return GetModels(forOutbox).Single(m => m.Id == guid);
        }

        public IEnumerable<ElsterControlItem> GetItems(IEnumerable<Guid> itemGuids, bool forOutbox)
        {
            // The set makes each lookup constant-time; the result is lazy and reads the list only
            // when enumerated.
            var requestedGuids = new HashSet<Guid>(itemGuids);
            return GetModels(forOutbox).Where(m => requestedGuids.Contains(m.Id));
        }

        /// <summary>
        /// The predicate applies only to the listed tax types; items of any other type always pass.
        /// Runs lazily, item by item.
        /// </summary>
        public static IEnumerable<ElsterControlItem> FilterItems(IEnumerable<ElsterControlItem> items, Func<ElsterControlItem, bool> showItem)
        {
            foreach (var i in items)
            {
                switch (i.Type)
                {
                    case TaxType.SteuerVO:
                    case TaxType.LstVO:
                    case TaxType.Est:
                    case TaxType.Ust:
                    case TaxType.Eum:
                    case TaxType.EmsE:
                    case TaxType.Estbu:
                        if (showItem(i))
                            yield return i;
                        break;
                    default:
                        yield return i;
                        break;
                }
            }
        }

        public void Clear()
        {
            // Lists are emptied, not set to null, so a later load reuses them empty without
            // reloading.
            if (_dataModelsForOutbox != null) _dataModelsForOutbox.Clear();
            if (_dataModelsForHistory != null) _dataModelsForHistory.Clear();
        }

        #endregion Public Methods

        #region Private Methods

        private void InitializeDataModels(IElsterDataServer dataServer, bool forOutbox)
        {
            if (forOutbox)
            {
                // Makes the load happen once per list.
                if (_dataModelsForOutbox != null) return;
                InfoIdMeasurementRecorder.Instance.StartLoadingTimeSdbContentStopwatch();
                var entities = ElsterControlItem.LoadItemsForOutbox(dataServer);
                // ToList runs the lazy filter chain here, so preview deletion happens once, with
                // this server.
                _dataModelsForOutbox = FilterEntities(dataServer, entities).ToList();
                InfoIdMeasurementRecorder.Instance.StopLoadingTimeSdbContentStopwatch(true);
            }
            else
            {
                if (_dataModelsForHistory != null) return;
                InfoIdMeasurementRecorder.Instance.StartLoadingTimeSdbContentStopwatch();
                var entities = ElsterControlItem.LoadItemsForHistory(dataServer);
                _dataModelsForHistory = FilterEntities(dataServer, entities).ToList();
                InfoIdMeasurementRecorder.Instance.StopLoadingTimeSdbContentStopwatch(false);
            }
        }

        private ElsterDataSet CreateViewModels(IElsterDataServer dataServer, bool forOutbox)
        {
            // Only items flagged for this view get a row, even though the list may hold more.
            var items = GetModels(forOutbox).Where(m => forOutbox ? m.ShowInOutbox : m.ShowInHistory);
            var viewModelSet = new ElsterDataSet();
            foreach (var item in items)
            {
                CreateNewDataRow(dataServer, viewModelSet, item, forOutbox);
            }
            return viewModelSet;
        }

        private Task<Tuple<bool, ElsterDataSet>> CreateViewModelsAsync(bool forOutbox, string dataPath)
        {
            Task<Tuple<bool, ElsterDataSet>> task = forOutbox ? _loadTaskOutbox : _loadTaskHistory;
            // A running load is shared; a finished one is replaced, but since the list is already
            // set the new task only rebuilds rows.
            if (task != null && !task.IsCompleted) return task;

            task = Task.Factory.StartNew(() =>
                {
                    ElsterDataSet viewModels;
                    // The server is disposed after the rows are filled, so all reads through it
                    // must happen inside this block.
                    using (IElsterDataServer dataServer = DataServerProvider.GetInitializedDataServer(dataPath))
                    {
                        InitializeDataModels(dataServer, forOutbox);
                        viewModels = CreateViewModels(dataServer, forOutbox);
                    }
                    return Tuple.Create(forOutbox, viewModels);
                }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Current);

            // The field is set after the task starts; the checks above read it only on later
            // calls.
            if (forOutbox)
                _loadTaskOutbox = task;
            else
                _loadTaskHistory = task;

            return task;
        }

        private IEnumerable<ElsterControlItem> GetModels(bool forOutbox)
        {
            return forOutbox ? _dataModelsForOutbox : _dataModelsForHistory;
        }

        private IEnumerable<ElsterControlItem> FilterEntities(IElsterDataServer dataServer, IEnumerable<ElsterControlItem> entities)
        {
            ICollection<Guid> knownCompanyGuids = new List<Guid>();

            using (new ElsterTabContainer())
            {
                if (!String.IsNullOrEmpty(_activeCompanies))
                {
                    foreach (string s in _activeCompanies.Split(','))
                    {
                        Guid guid;
                        // Entries that do not parse are skipped silently; "x,<guid>" yields one
                        // Guid.
                        if (Guid.TryParse(s, out guid))
                        {
                            knownCompanyGuids.Add(guid);
                        }
                    }
                }
            }
            // With no valid Guid, or when forced by option, all companies known to the server are
            // used and the reason is written to EchoPosition.
            if (knownCompanyGuids.Count == 0 || Options.ForceElsterInfoFallbackFunctionality)
            {
                Options.EchoPosition = Options.ForceElsterInfoFallbackFunctionality ? "ElsterInfo Fallback forced" : "ElsterInfo Fallback triggered";
                knownCompanyGuids = DataServerTools.GetKnownCompanyGuids(dataServer);
            }
            entities = FilterItems(entities, item => item.CompanyGuidIsKnown(knownCompanyGuids));
        
            // Evaluated lazily; items deleted as previews are dropped from the result.
            entities = DeletePreviews(dataServer, entities);

            return entities;
        }

        private static IEnumerable<ElsterControlItem> DeletePreviews(IElsterDataServer dataServer, IEnumerable<ElsterControlItem> items)
        {
            // DeleteIfPreview deletes as a side effect and runs again on each enumeration, which
            // is why the caller materialises the result once.
            return items.Where(item => !item.DeleteIfPreview(dataServer));
        }

        private static void CreateNewDataRow(IElsterDataServer dataServer, ElsterDataSet viewModelSet, ElsterControlItem item, bool isOutbox)
        {
            // The row is created from the table, filled, and only then added, so the table never
            // holds a half-filled row.
            var viewModel = viewModelSet.ElsterDaten.NewElsterDatenRow();
            item.FillViewModel(dataServer, viewModel, isOutbox);
            viewModelSet.ElsterDaten.AddElsterDatenRow(viewModel);
        }

        #endregion Private Methods
    }
}
