namespace Valvavel.Components.ElsterControl20
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Security;
    using Lannetra.Components.Elster.Transmission.Dialog;
    using Tallatix.Components.ElsterControl;
    using Tallatix.Elster.DataServer;
    using Tallatix.Elster.DataServer.LstbStateError;

    public partial class ElsterControl
    {
        private ElsterController _controller;
        private IElsterTabContainer _rightsHost;

        /// <summary>The LStB state checker of this list's data server (set by Initialize).</summary>
        public LstbStateChecker LstbStateChecker { get; private set; }

        /// <summary>Keeps the controller and checks the LStB states of the data server; DataPath and AppId stay as set before.</summary>
        public void Initialize(ElsterController controller, IElsterDataServer dataServer)
        {
            _controller = controller;
            LstbStateChecker = new LstbStateChecker(dataServer);
        }

        /// <summary>As Initialize, with the Tallatix host that answers the rights checks.</summary>
        public void Initialize(IElsterTabContainer rightsHost, ElsterController controller, IElsterDataServer dataServer)
        {
            _rightsHost = rightsHost;
            Initialize(controller, dataServer);
        }

        /// <summary>Shows the rows of dataSet, with the filter values the controller gives for this list.</summary>
        public void UpdateDataSet(ElsterDataSet dataSet)
        {
            InfoIdMeasurementRecorder.Instance.StartLoadingTimeUiStopwatch();
            BindDataSet(dataSet,
                        _controller.GetTaxTypeValues(_isOutbox),
                        _controller.GetYearValues(_isOutbox),
                        _controller.GetUserValues(_isOutbox),
                        _controller.GetCompanyValues(_isOutbox));
            InfoIdMeasurementRecorder.Instance.StopLoadingTimeUiStopwatch(_isOutbox);
        }

        /// <summary>The tax cases of the selected rows.</summary>
        public IEnumerable<ElsterControlItem> SelectedItems
        {
            get { return _controller.GetItems(SelectedGuids, _isOutbox).ToList(); }
        }

        public int NumberOfRejectedItemsVisible
        {
            get { return _controller.NumberOfRejectedItemsVisible; }
        }

        /// <summary>
        /// Whether the user may send or delete the case. Under a Tallatix host the host
        /// answers a rights request; the other hosts have no rights of their own, so all is allowed.
        /// </summary>
        public bool GetElsterRights(Guid guid, out ErrorCode errorCode, out string errorMessage)
        {
            errorCode = default(ErrorCode);
            errorMessage = string.Empty;
            if (_rightsHost == null) return true;

            var item = _controller.GetItems(new[] { guid }, _isOutbox).FirstOrDefault();
            if (item == null) return false;

            var request = string.Format(CultureInfo.InvariantCulture,
                "<RightsRequest><TaxType>{0}</TaxType><CompanyId>{1}</CompanyId><Year>{2}</Year></RightsRequest>",
                (int)item.Type, SecurityElement.Escape(item.CompanyId ?? string.Empty), item.Year);
            return _rightsHost.GetElsterRights(request);
        }

        /// <summary>Re-reads the given cases after a transmission and updates their rows.</summary>
        public void RefreshAfterTransmission(List<Guid> itemIdsToRefresh)
        {
            _controller.RefreshAfterTransmission(_dataSet, itemIdsToRefresh);
        }

        /// <summary>The shown rows with that status, as a copy the caller may delete from.</summary>
        public IEnumerable<ElsterDataSet.ElsterDatenRow> GetStatusGuids(StatusIDs status)
        {
            return VisibleRows.Where(r => r.StatusID == (int)status).ToList();
        }

        /// <summary>
        /// hide true: the case gets its hidden flag and leaves the list (partially accepted LStB);
        /// hide false: the case is deleted from the database.
        /// </summary>
        public void DeleteOrHideTaxCaseInOutbox(ElsterDataSet.ElsterDatenRow row, bool hide)
        {
            if (hide)
            {
                _controller.HideTaxCaseInOutbox(_dataSet, row);
                _controller.IncreaseNrOfHiddenPartiallyAcceptedLstbs();
            }
            else
            {
                _controller.DeleteTaxCaseInOutbox(_dataSet, row);
            }
        }

        public static CPeriod GetZeitraum(TaxType taxCaseType, string strCode, string strJahr)
        {
            return ElsterControlItem.GetZeitraum(taxCaseType, strCode, strJahr);
        }

        /// <summary>
        /// "Vorschau": the print preview of the case; otherwise its error protocol (erroneous cases)
        /// or transmission protocol, whose errors ProtocolViewProvider leaves to this caller: their
        /// message is shown and the list goes on.
        /// </summary>
        partial void OnRowAction(ElsterDataSet.ElsterDatenRow row, string action)
        {
            try
            {
                if (action == "Vorschau")
                    new CPrintPreview { AppId = AppId, DataPath = DataPath }.PrintPreview(row.Guid.ToString(), Handle);
                else if (row.StatusID == (int)StatusIDs.SendError || row.StatusID == (int)StatusIDs.AcceptedWithError)
                    ProtocolViewProvider.ShowErrorProtocol(this, DataPath, AppId, row.Guid);
                else
                    ProtocolViewProvider.ShowTransmissionProtocol(this, DataPath, AppId, row.Guid);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        partial void FormatStatus(int statusId, ref string text, ref Color color)
        {
            var max = Enum.GetValues(typeof(StatusIDs)).Cast<StatusIDs>().Max();
            if (statusId == (int)max + 1)
            {
                text = "ELStAM Übertragungsfehler";
                color = Color.Firebrick;
                return;
            }
            if (statusId == (int)max + 2)
            {
                text = "ELStAM Sendefehler";
                color = Color.Firebrick;
                return;
            }

            switch ((StatusIDs)statusId)
            {
                case StatusIDs.PreviewOnly:
                    text = "Vorschau";
                    color = Color.DimGray;
                    break;
                case StatusIDs.DataTransferError:
                    text = "Übertragungsfehler";
                    color = Color.Firebrick;
                    break;
                case StatusIDs.SendError:
                    text = "fehlerhaft";
                    color = Color.Firebrick;
                    break;
                case StatusIDs.AcceptedWithError:
                    text = "mit Fehlern angenommen";
                    color = Color.DarkOrange;
                    break;
                case StatusIDs.Sent:
                    text = "gesendet";
                    color = Color.SteelBlue;
                    break;
                case StatusIDs.LstbSentNoProtocol:
                    text = "gesendet, Protokoll ausstehend";
                    color = Color.SteelBlue;
                    break;
                case StatusIDs.LstbDataTransferError:
                    text = "Protokollabholung ausstehend";
                    color = Color.DarkOrange;
                    break;
                case StatusIDs.Accepted:
                    text = "angenommen";
                    color = Color.ForestGreen;
                    break;
            }
        }
    }
}
