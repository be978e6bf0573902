/*
 * Turns tax-case records from an ELSTER data server into display items for an outbox view and a
 * history view, and fills dataset rows from them. Loading goes through CreateItem: it copies the
 * entity's fields, may re-derive an LStB state from the stored protocol and write it back, and
 * only then computes the company label, the period and the outbox/history flags, all of which read
 * that state. Periods come from the numeric code and year, or, for ELStAM cases, from dates in the
 * stored XML payload or protocol. For large histories, task dialogs ask the user which years to
 * load. UpdateItem later refreshes state, date and visibility, and UpdateViewModel copies them
 * into an existing row.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Lannetra.Components.Elster.TransmissionInterfaces;
using Lannetra.Components.ElsterInternals.TaxDataAccess.Lstb;
using Lannetra.Components.ElsterUiLibrary;
using Lannetra.Components.ElsterUtilities;
using VALVAVEL.Core.Diagnostics;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Tallatix.Elster.DataServer;
using Tallatix.Elster.DataServer.LstbStateError;
using Tallatix.Elster.DataServer.Provider;

namespace Valvavel.Components.ElsterControl20
{
    public class ElsterControlItem
    {
        /// <summary>
        /// Receives the warnings logged when a period cannot be parsed; the method still returns a
        /// fallback period.
        /// </summary>
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        public const string LstbProtokollabholung = "Protokollabholung LStB";
        private const string ColTextCompanyComprehensive = "firmenübergreifend";

        private const string ActionPreview = "Vorschau";
        private const string ActionProtocol = "Anzeigen";
        private const string ActionDetails = "Details";

        private const string TaxTypeUndefined = "unbestimmt";
        private const string TaxTypeUstva = "Umsatzsteuervoranmeldung";
        private const string TaxTypeLsta = "Lohnsteueranmeldung";
        private const string TaxTypeLstb = "Lohnsteuerbescheinigung";
        private const string TaxTypeUstDv = "Dauerfristverlängerung";
        private const string TaxTypeZm = "Zusammenfassende Meldung";
        private const string TaxTypeEbilanz = "Elektronische Bilanz";
        private const string TaxTypeEuer = "Einnahmen-Überschussrechnung";
        private const string TaxTypeElstamAn = "ELStAM Arbeitnehmer-Anmeldung";
        private const string TaxTypeElstamAb = "ELStAM Arbeitnehmer-Abmeldung";
        private const string TaxTypeElstamUm = "ELStAM Datenübermittler-Wechsel";
        private const string TaxTypeElstamAenListAbh = "ELStAM Änderungslisten-Abholung";
        private const string TaxTypeUste = "Umsatzsteuererklärung";

        private const string StateDefault = "unbestimmt";
        /// <summary>
        /// Quarter labels indexed by code minus 41, so codes 41 to 44 map to "I" through "IV"; any
        /// other index would be out of range.
        /// </summary>
        private static readonly string[] Roemisch = { "I", "II", "III", "IV" };
        /// <summary>
        /// Read only for accepted LStB cases, where it keeps an item out of the outbox; refreshed
        /// by UpdateItem.
        /// </summary>
        private bool _isMarkedAsHidden;
        /// <summary>
        /// Parsed from ReserveText1 and set to Guid.Empty when that text is not a GUID;
        /// CompanyGuidIsKnown checks it against the filter set.
        /// </summary>
        private Guid _companyGuid;
        /// <summary>
        /// Raw XML payload decoded as ASCII, so bytes above 0x7F come out as '?'; only
        /// GetElstamZeitraum parses it.
        /// </summary>
        private string _payload;
        /// <summary>
        /// Marks a case created only for preview; DeleteIfPreview deletes only such cases.
        /// </summary>
        private bool _isPreview;

        /// <summary>
        /// Select is lazy, so CreateItem runs again on each enumeration, with its possible database
        /// write-backs and message boxes; elements are null where creation failed.
        /// </summary>
        public static IEnumerable<ElsterControlItem> LoadItemsForOutbox(IElsterDataServer dataServer)
        {
            return dataServer.GetProminentTaxDataOutboxFieldList().Select(e => CreateItem(dataServer, e));
        }

        public static IEnumerable<ElsterControlItem> LoadItemsForHistory(IElsterDataServer dataServer)
        {
            // Total count of stored tax cases; it decides whether the whole history is loaded or
            // the user picks a year range.
            long count;
            dataServer.GetTaxDataCount(out count);

            // Fewer than 4000 cases, or running inside the process named ElsterConfig, loads the
            // full history with no dialog.
            if (count < 4000 || Process.GetCurrentProcess().ProcessName == "ElsterConfig")
            {
                return dataServer.GetProminentTaxDataHistoryFieldList().Select(e => CreateItem(dataServer, e));
            }

            // January to March counts as the first quarter, where the previous year's cases are
            // still offered together with the current year.
            var firstQuarter = DateTime.Now.Month < 4;

            if (CurrentYearForDisplayInElsterCentralChosen(firstQuarter))
            {
                // Only the Year parts of the interval are passed on, so the end point "now" only
                // supplies the current year.
                var time = GetCurrentYearsInterval(firstQuarter);

                return
                    dataServer.GetProminentTaxDataHistoryFieldListForYearSpan(time.Item1.Year, time.Item2.Year)
                        .Select(e => CreateItem(dataServer, e));
            }
            else
            {
                // Shows a modal year picker; both ends of the returned interval lie in the chosen
                // year, so exactly one year is loaded.
                var time = GetFormerYearsInterval(firstQuarter, dataServer);

                return
                    dataServer.GetProminentTaxDataHistoryFieldListForYearSpan(time.Item1.Year, time.Item2.Year)
                        .Select(e => CreateItem(dataServer, e));
            }
        }

        /// <summary>
        /// Copies the entity into a new item, then completes the derived values in a fixed order;
        /// returns null after showing an error box if any field conversion throws.
        /// </summary>
        public static ElsterControlItem CreateItem(IElsterDataServer dataServer, ProminentTaxDataFieldsQueryEntity entity)
        {
            Guid id;
            // A missing or malformed GUID becomes Guid.Empty, and DeleteIfPreview refuses to act
            // on such an item.
            if (!Guid.TryParse(entity.Guid, out id)) id = Guid.Empty;
            Guid companyGuid;
            if (!Guid.TryParse(entity.ReserveText1, out companyGuid)) companyGuid = Guid.Empty;
            ElsterControlItem it = null;
            // Any exception from the conversions below, such as an unknown tax type or status
            // string, ends in the message box and a null item.
            try {
                it = new ElsterControlItem
                {
                    Id = id,
                    Type = DataTools.GetTaxTypeFromTaxTypeString(entity.TaxType),
                    State = DataTools.GetStatusEnum(entity.Status),
                    _companyGuid = companyGuid,
                    CompanyId = entity.FirmaId,
                    User = GetUser(entity.UserIdAuthor),
                    DateDelivered = GetDateDelivered(entity),
                    Year = (int)(entity.Year),
                    Code = entity.Code,
                    _isPreview = entity.Preview,
                    _payload = new ASCIIEncoding().GetString(entity.Data),
                    _isMarkedAsHidden = entity.HiddenFlag
                };
            }
            catch (Exception e) {
                MessageBox.Show("Beim Laden der ELSTER-Daten ist ein Fehler aufgetreten." + "\r\n" + "Der Fehler lautet: " + e.Message
                    + "\r\n\r\n" + "Die Daten können daher nicht in der ELSTER-Zentrale / ELSTER-Historie angezeigt werden.");
                return null;
            }
            // Must run before the lines below: Period (for ELStAM change lists) and both
            // visibility flags read State, so the corrected state has to be in place first.
            it.AdjustState(dataServer);
            it.Company = GetCompanyIdentifier(it.Type, entity.Firma1);
            it.Period = it.GetTransmissionPeriod(dataServer);
            // The two calls differ only for accepted LStB cases: there the outbox flag is
            // !_isMarkedAsHidden and the history flag is !false, i.e. true, so such a case can
            // appear in both lists.
            it.ShowInOutbox = GetShowInOutbox(it, true);
            it.ShowInHistory = !GetShowInOutbox(it, false);
            return it;
        }

        /// <summary>
        /// Builds the display period from a tax case code and year string; codes outside the known
        /// ranges yield Text "unbestimmt" with Code -1.
        /// </summary>
        public static CPeriod GetZeitraum(TaxType taxCaseType, string strCode, string strJahr)
        {
            if (taxCaseType == TaxType.Lstb)
            {
                // LStB codes are 8 digits after padding; e.g. code 1013103 becomes "01013103",
                // whose last two digits "03" are the month.
                strCode = strCode.PadLeft(8, '0');
                // This code marks a whole-year certificate; Code 100 with Month 12 is also used
                // for the annual code 19 below.
                if (strCode == "01013112")
                {
                    return new CPeriod() { Text = strJahr, Code = 100, Year = Int32.Parse(strJahr), Month = 12 };
                }

                var strMonat = strCode.Substring(6);
                var intMonat = Int32.Parse(strMonat);
                // Month names come from the current culture, so month 3 reads "März 2024" under a
                // German culture; an LStB month outside 1 to 12 drops to the final "unbestimmt"
                // return.
                if (1 <= intMonat && intMonat <= 12)
                {
                    var dtFormat = DateTimeFormatInfo.GetInstance(CultureInfo.CurrentCulture);
                    return new CPeriod() { Text = (dtFormat.MonthNames[intMonat - 1]) + " " + strJahr, Code = Int32.Parse(strMonat), Year = Int32.Parse(strJahr), Month = Int32.Parse(strMonat) };
                }
            }
            else
            {
                Int32 intCode;
                // A non-numeric code is logged and gives an empty period with Code 0, which
                // differs from the -1 used for unknown codes.
                try
                {
                    intCode = Int32.Parse(strCode);
                }
                catch (Exception e)
                {
                    Log.Warn(e, "ElsterControllItem::GetZeitraum");
                    return new CPeriod() { Text = string.Empty, Code = 0 };
                }

                // Codes 1 to 12 are months: code 5 with year "2024" gives the fifth month name
                // followed by " 2024".
                if (1 <= intCode && intCode <= 12)
                {
                    var dtFormat = DateTimeFormatInfo.GetInstance(CultureInfo.CurrentCulture);
                    return new CPeriod() { Text = (dtFormat.MonthNames[intCode - 1]) + " " + strJahr, Code = intCode, Year = Int32.Parse(strJahr), Month = Int32.Parse(strCode) };
                }
                else if (41 <= intCode && intCode <= 44)
                {
                    var strQuartal = Roemisch[intCode - 41];
                    return new CPeriod() { Text = strQuartal + ". Quartal " + strJahr, Code = intCode, Year = Int32.Parse(strJahr), Month = Int32.Parse(strCode) };
                }
                else if (intCode == 19)
                {
                    return new CPeriod() { Text = strJahr, Code = 100, Year = Int32.Parse(strJahr), Month = 12 };
                }
                else if (taxCaseType == Tallatix.Elster.DataServer.TaxType.Zm && 51 <= intCode && intCode <= 54)
                {
                    switch (intCode)
                    {
                        case 51:
                            return new CPeriod() { Text = "Jan-Feb " + strJahr, Code = intCode, Year = Int32.Parse(strJahr), Month = 1 };
                        case 52:
                            return new CPeriod() { Text = "April-Mai " + strJahr, Code = intCode, Year = Int32.Parse(strJahr), Month = 4 };
                        case 53:
                            return new CPeriod() { Text = "Juli-Aug " + strJahr, Code = intCode, Year = Int32.Parse(strJahr), Month = 7 };
                        case 54:
                            return new CPeriod() { Text = "Okt-Nov " + strJahr, Code = intCode, Year = Int32.Parse(strJahr), Month = 10 };
                        default:
                            return new CPeriod() { Text = TaxTypeUndefined, Code = -1 };
                    }
                }
                else
                {
                    return new CPeriod() { Text = TaxTypeUndefined, Code = -1 };
                }
            }
            return new CPeriod() { Text = TaxTypeUndefined, Code = -1 };
        }

        /// <summary>
        /// Scans every ApplicationId value and returns the first whose bridge identifier equals
        /// appId ignoring case; throws ArgumentOutOfRangeException when none matches.
        /// </summary>
        public static ApplicationId GetApplicationId(string appId)
        {
            foreach (var value in Enum.GetValues(typeof(ApplicationId)).Cast<ApplicationId>())
            {
                if (string.Compare(value.GetBridgeIdentifier(), appId, StringComparison.InvariantCultureIgnoreCase) == 0) return value;
            }
            throw new ArgumentOutOfRangeException("appId");
        }

        public Guid Id { get; private set; }

        public TaxType Type { get; private set; }

        public StatusIDs State { get; private set; }

        public string User { get; private set; }

        public long Code { get; private set; }

        public int Year { get; private set; }

        public string CompanyId { get; private set; }

        public string Company { get; private set; }

        public CPeriod Period { get; private set; }

        public DateTime DateDelivered { get; private set; }

        public bool ShowInOutbox { get; private set; }

        public bool ShowInHistory { get; private set; }

        /// <summary>
        /// Re-reads state, delivery date and hidden flag for this Id and recomputes the visibility
        /// flags; Period, Company and the payload are not refreshed.
        /// </summary>
        public void UpdateItem(IElsterDataServer dataServer)
        {
            State = DataServerProvider.GetStatus(dataServer, Id);

            // Runs before DateDelivered is re-read, so a corrected LStB state is written back with
            // the delivery date this item already holds.
            AdjustState(dataServer);

            // A case with no delivery date on the server gets the current time, which also
            // restarts the one-hour LStB error threshold.
            DateDelivered = DataServerProvider.GetDateDelivered(dataServer, Id) ?? DateTime.Now;

            _isMarkedAsHidden = DataServerProvider.GetHiddenFlag(dataServer, Id);
            ShowInOutbox = GetShowInOutbox(this, true);
            ShowInHistory = !GetShowInOutbox(this, false);
        }

        public void DeleteTaxCase(IElsterDataServer dataServer)
        {
            DataServerProvider.DeleteTaxCase(dataServer, Id);
        }

        /// <summary>
        /// Returns true only when a preview case with a real Id was deleted; false means nothing
        /// was touched.
        /// </summary>
        public bool DeleteIfPreview(IElsterDataServer dataServer)
        {
            if (!_isPreview) return false;
            if (Id == Guid.Empty) return false;

            DeleteTaxCase(dataServer);
            return true;
        }

        public void HideTaxCase(IElsterDataServer dataServer)
        {
            DataServerProvider.SetHideTaxCase(dataServer, Id);
        }

        /// <summary>
        /// With no filter only cases from 2011 on count as known; with a filter the company GUID
        /// must be in it, so a Guid.Empty from a failed parse matches only if the filter holds
        /// Guid.Empty.
        /// </summary>
        public bool CompanyGuidIsKnown(ICollection<Guid> filteredCompanyGuids)
        {
            if (filteredCompanyGuids == null) return Year >= 2011;
            return filteredCompanyGuids.Contains(_companyGuid);
        }

        /// <summary>
        /// Fills a new view row from this item; GetActionType must run before GetInfoType because
        /// InfoType is derived from the stored ActionType.
        /// </summary>
        public void FillViewModel(IElsterDataServer dataServer, ElsterDataSet.ElsterDatenRow row, bool isOutbox)
        {
            row.Guid = Id;
            row.TaxType = GetTaxTypeString();
            row.TaxTypeText = GetRowTaxTypeDescription();
            row.StatusID = GetAdjustedStateForViewModel();
            row.DeliverDate = DateDelivered;
            row.CompanyId = CompanyId;
            row.Company = Company;
            row.Year = Year.ToString();
            row.Code = Code.ToString();
            row.User = User;
            row.ActionType = GetActionType(isOutbox);
            row.InfoType = GetInfoType(row.ActionType);
            row.Period = Period;
        }

        /// <summary>
        /// Refreshes only the fields that UpdateItem can change; call it after UpdateItem so the
        /// row sees the new state and date.
        /// </summary>
        public void UpdateViewModel(ElsterDataSet.ElsterDatenRow vm, bool isOutbox)
        {
            vm.StatusID = GetAdjustedStateForViewModel();
            vm.DeliverDate = DateDelivered;
            vm.ActionType = GetActionType(isOutbox);
        }

        /// <summary>
        /// Maps the tax type to its German label; throws for a type not listed, so a new TaxType
        /// member needs a case here and in GetTaxTypeString.
        /// </summary>
        public string GetRowTaxTypeDescription()
        {
            switch (Type)
            {
                case TaxType.Default:
                    return TaxTypeUndefined;
                case TaxType.Ustva:
                    return TaxTypeUstva;
                case TaxType.Lsta:
                    return TaxTypeLsta;
                case TaxType.Lstb:
                    // An LStB transfer error older than one hour is shown as a protocol fetch:
                    // delivered at 10:00 and viewed at 11:30 gives 1.5 hours and the
                    // Protokollabholung label. GetAdjustedStateForViewModel uses the same
                    // threshold.
                    if (State == StatusIDs.DataTransferError)
                    {
                        var hoursSinceDelivery = (DateTime.Now - DateDelivered).TotalHours;
                        if (hoursSinceDelivery > 1.0)
                        {
                            return LstbProtokollabholung;
                        }
                    }
                    return TaxTypeLstb;
                case TaxType.Ustdv:
                    return TaxTypeUstDv;
                case TaxType.Zm:
                    return TaxTypeZm;
                case TaxType.Ebilanz:
                    return TaxTypeEbilanz;
                case TaxType.Euer:
                    return TaxTypeEuer;
                case TaxType.ElstamAn:
                    return TaxTypeElstamAn;
                case TaxType.ElstamAb:
                    return TaxTypeElstamAb;
                case TaxType.ElstamUm:
                    return TaxTypeElstamUm;
                case TaxType.ElstamAenderungsListenAbhol:
                    return TaxTypeElstamAenListAbh;
                case TaxType.Uste:
                    return TaxTypeUste;
                default:
                    throw new ArgumentOutOfRangeException("Type", Type, null);
            }
        }

        /// <summary>
        /// Builds comparison values from the ELSTER tax type and year, plus the certificate values
        /// when a config provider can be created, and passes them with the component name to
        /// EngelHelper, which decides whether this case is blocked.
        /// </summary>
        public bool IsBlockedByEngel(IntPtr? parentWnd, IElsterDataServer dataServer)
        {
            var comparisonValues = new List<EngelHelper.ComparisonValue> { EngelHelper.CreateForTaxType(DataTools.GetElsterTaxType(Type)), EngelHelper.CreateForYear(Year) };

            var dataProvider = ConfigDataProvider.Create(dataServer);
            if (dataProvider != null)
            {
                comparisonValues.AddRange(dataProvider.CertificateComparisonValues);
            }

            return EngelHelper.IsBlockedByEngel(parentWnd, "Lannetra.Components.Elster.Zentrale", comparisonValues);
        }

        /// <summary>
        /// Only LStB cases can change state here; when the protocol yields a different state, the
        /// database is updated first and the in-memory state after.
        /// </summary>
        private void AdjustState(IElsterDataServer dataServer)
        {
            // && binds tighter than ||, so this returns unless the type is LStB and the state is
            // Sent or LstbSentNoProtocol.
            if (Type != TaxType.Lstb || State != StatusIDs.Sent && State != StatusIDs.LstbSentNoProtocol) return;

            var realState = ExtractStateFromProtocol(dataServer, this);

            if (realState == State) return;

            UpdateDateDeliveredAndState(dataServer, Id, DateDelivered, realState);
            State = realState;
        }

        private int GetAdjustedStateForViewModel()
        {
            // bisher wurde im Viewmodel nur ein short für den Status in die View übertragen.
            // der Wert DataTransferError wurde im Viewmodel nun auf 2 gezwungen.
            // wegen den neuen Aktionen ElsterCloud Upload und ELSTERonline Upload
            // muss für diese Typen einen neuer eindeutiger Kennung für den Statuswert vergeben werden
            var adjustedState = State;
            // Returns an int rather than the enum because the two ELStAM cases below yield values
            // beyond the defined StatusIDs members.
            if (adjustedState == StatusIDs.DataTransferError)
            {
                switch (Type)
                {
                    case TaxType.Lstb:
                        // Same one-hour rule as in GetRowTaxTypeDescription, so the status code
                        // and the label switch together.
                        var hoursSinceDelivery = (DateTime.Now - DateDelivered).TotalHours;
                        if (hoursSinceDelivery > 1.0)
                        {
                            adjustedState = StatusIDs.LstbDataTransferError;
                        }
                        break;
                    case TaxType.ElstamAn:
                    case TaxType.ElstamAb:
                    case TaxType.ElstamUm:
                    case TaxType.ElstamAenderungsListenAbhol:
                        // One past the largest defined status value, e.g. 22 if the largest is 21;
                        // adding an enum member shifts this code, so the view's status mapping
                        // must follow.
                        adjustedState = (StatusIDs)(Enum.GetValues(typeof(StatusIDs)).Cast<StatusIDs>().Max() + 1);
                        break;
                }
            }
            else if (adjustedState == StatusIDs.SendError && Type == TaxType.ElstamAenderungsListenAbhol)
            {
                // Two past the largest defined status value, kept apart from the ELStAM
                // transfer-error code above.
                adjustedState = (StatusIDs)(Enum.GetValues(typeof(StatusIDs)).Cast<StatusIDs>().Max() + 2);
            }
            return (int)adjustedState;
        }

        private string GetActionType(bool isOutbox)
        {
            // Accepted LStB cases show Details only when the item is in the outbox and the outbox
            // is being filled; in the history they show the protocol action.
            if (Type == TaxType.Lstb && State == StatusIDs.Accepted)
            {
                // Im Postausgang ist der Haken auf true wenn der "AutomaticCompleteSend"-Parameter auf true steht.
                // Trotzdem sollen im Postausgang die Details angezeigt werden. Deshalb das ShowinOutbox.
                return ShowInOutbox && isOutbox ? ActionDetails : ActionProtocol;
            }

            return GetActionTypeStringFromStatusId(State);
        }

        private string GetInfoType(string actionType)
        {
            // Types outside HasInfo get an empty info column; the others repeat the action type.
            if (!HasInfo(Type)) return string.Empty;
            return actionType;
        }

        /// <summary>
        /// Short type keys written to the row's TaxType column; throws for an unknown type.
        /// </summary>
        private string GetTaxTypeString()
        {
            switch (Type)
            {
                case TaxType.Default:
                    return "Default";
                case TaxType.Ustva:
                    return "UStVA";
                case TaxType.Lsta:
                    return "LStA";
                case TaxType.Lstb:
                    return "LStB";
                case TaxType.Ustdv:
                    return "UStDV";
                case TaxType.Zm:
                    return "Zm";
                case TaxType.Ebilanz:
                    return "Ebilanz";
                case TaxType.Euer:
                    return "EueR";
                case TaxType.ElstamAn:
                    return "ElstamAn";
                case TaxType.ElstamAb:
                    return "ElstamAb";
                case TaxType.ElstamUm:
                    return "ElstamUm";
                case TaxType.ElstamAenderungsListenAbhol:
                    return "ElstamAenListAbh";
                case TaxType.Uste:
                    return "UstE";
                default:
                    throw new ArgumentOutOfRangeException("type", Type, null);
            }
        }

        /// <summary>
        /// ELStAM types take their period from XML dates; all others go through GetZeitraum with
        /// Code and Year turned into strings.
        /// </summary>
        private CPeriod GetTransmissionPeriod(IElsterDataServer dataServer)
        {
            if (Type == TaxType.ElstamAn || Type == TaxType.ElstamAb ||
                Type == TaxType.ElstamUm || Type == TaxType.ElstamAenderungsListenAbhol)
            {
                return GetElstamZeitraum(dataServer);
            }
            return GetZeitraum(Type, Code.ToString(), Year.ToString());
        }

        /// <summary>
        /// Starts from the item's year as text and replaces it with year plus month name from the
        /// newest date found; any parse or XML error is logged and the text computed so far is
        /// kept.
        /// </summary>
        private CPeriod GetElstamZeitraum(IElsterDataServer dataServer)
        {
            var periodYear = Year.ToString();
            var elsterYear = 0;
            var elsterMonth = 0;
            var elsterTimestamp = 0;
            try
            {
                XmlNamespaceManager namespaceManager = null;
                XmlNodeList xmlNodesArbeitnehmer = null;
                var xmlDoc = new XmlDocument();
                // An empty payload leaves the node list null, which skips the employee search
                // entirely.
                if (!string.IsNullOrEmpty(_payload))
                {
                    xmlDoc.LoadXml(_payload);
                    namespaceManager = new XmlNamespaceManager(xmlDoc.NameTable);
                    namespaceManager.AddNamespace("an", "http://www.elster.de/elo2/datenuebermittler/ArbeitnehmerAnmeldenRequest");
                    namespaceManager.AddNamespace("ab", "http://www.elster.de/elo2/datenuebermittler/ArbeitnehmerAbmeldenRequest");
                    namespaceManager.AddNamespace("um", "http://www.elster.de/elo2/datenuebermittler/DatenuebermittlerWechselRequest");
                    xmlNodesArbeitnehmer = xmlDoc.SelectNodes("//an:Arbeitnehmer", namespaceManager);
                }
                // Anmelden, Abmelden and Wechsel namespaces are tried in turn, the first one with
                // employee nodes wins. An empty payload has no employees to look for.
                if (xmlNodesArbeitnehmer != null && xmlNodesArbeitnehmer.Count == 0)
                {
                    xmlNodesArbeitnehmer = xmlDoc.SelectNodes("//ab:Arbeitnehmer", namespaceManager);
                }
                if (xmlNodesArbeitnehmer != null && xmlNodesArbeitnehmer.Count == 0)
                {
                    xmlNodesArbeitnehmer = xmlDoc.SelectNodes("//um:Arbeitnehmer", namespaceManager);
                }
                if (xmlNodesArbeitnehmer != null)
                {
                    foreach (XmlNode itemNode in xmlNodesArbeitnehmer)
                    {
                        if (itemNode.Attributes != null)
                        {
                            foreach (XmlAttribute itemNodeAttribute in itemNode.Attributes)
                            {
                                // refDatumAG and abmeldeDatum are read as yyyyMMdd. The period
                                // shows the year plus month name, e.g. "20240315" gives "2024
                                // März" in a German culture. Across several employees a later
                                // year and month replaces the text.
                                if ((Type == TaxType.ElstamAn || Type == TaxType.ElstamUm) && itemNodeAttribute.Name == "refDatumAG")
                                {
                                    // Anmelde-/Wechelgueltigkeit als Zeitraum interpretieren
                                    var refDatumAGstr = itemNodeAttribute.InnerText; // Format: ggggMMtt
                                    // The first four characters are the year and the next two the
                                    // month; elsterYear is set even when this date is not the
                                    // newest, so the returned Year is the last one read.
                                    elsterYear = int.Parse(refDatumAGstr.Substring(0, 4));
                                    var elsterMonth_temp = int.Parse(refDatumAGstr.Substring(4, 2));
                                    // elsterTimestamp holds the newest year kept so far and
                                    // elsterMonth its month; both start at 0, so the first date
                                    // always wins.
                                    if (elsterYear > elsterTimestamp || (elsterYear == elsterTimestamp && elsterMonth_temp > elsterMonth))
                                    {
                                        var elsterDate = new DateTime(elsterYear, elsterMonth_temp, 1);
                                        periodYear = refDatumAGstr.Substring(0, 4) + elsterDate.ToString(" MMMM");
                                        elsterMonth = elsterMonth_temp;
                                        elsterTimestamp = elsterYear;
                                    }
                                    continue;
                                }
                                else if (Type == TaxType.ElstamAb && itemNodeAttribute.Name == "abmeldeDatum")
                                {
                                    // Abmeldung als Zeitraum interpretieren
                                    var abmeldungsDatumStr = itemNodeAttribute.InnerText; // Format: ggggMMtt
                                    elsterYear = int.Parse(abmeldungsDatumStr.Substring(0, 4));
                                    var elsterMonth_temp = int.Parse(abmeldungsDatumStr.Substring(4, 2));
                                    if (elsterYear > elsterTimestamp || (elsterYear == elsterTimestamp && elsterMonth_temp > elsterMonth))
                                    {
                                        var elsterDate = new DateTime(elsterYear, elsterMonth_temp, 1);
                                        periodYear = abmeldungsDatumStr.Substring(0, 4) + elsterDate.ToString(" MMMM");
                                        elsterMonth = elsterMonth_temp;
                                        elsterTimestamp = elsterYear;
                                    }
                                    continue;
                                }
                            }
                        }
                    }
                }
                // For change-list fetches that are past Sent, the period comes from the protocol's
                // TransferHeader. The protocol is loaded into the same document, replacing the
                // payload.
                if (Type == TaxType.ElstamAenderungsListenAbhol && State != StatusIDs.Sent)
                {
                    XmlNode abmeldeBestaetigungsListeNode = null;
                    var bestaetigungsListe = DataServerProvider.GetProtocol(dataServer, Id);
                    // Only an exactly empty string skips loading; the TransferHeader is looked up
                    // in the datenuebermittler namespace.
                    if (bestaetigungsListe != string.Empty)
                    {
                        xmlDoc.LoadXml(bestaetigungsListe);
                        var protocolNamespaceManager = new XmlNamespaceManager(xmlDoc.NameTable);
                        protocolNamespaceManager.AddNamespace("ab", "http://www.elster.de/elo2/datenuebermittler");
                        abmeldeBestaetigungsListeNode = xmlDoc.SelectSingleNode("//ab:TransferHeader", protocolNamespaceManager);
                    }
                    if (abmeldeBestaetigungsListeNode != null && abmeldeBestaetigungsListeNode.Attributes != null)
                    {
                        var abmeldeBestaetigungsUebertragungsArt = abmeldeBestaetigungsListeNode.Attributes["art"];
                        if (abmeldeBestaetigungsUebertragungsArt != null)
                        {
                            // Only the MONATSLISTE transfer kind sets a period; other kinds keep
                            // the item's year as text.
                            switch (abmeldeBestaetigungsUebertragungsArt.InnerText)
                            {
                                case "MONATSLISTE":
                                    var refDatumLA = abmeldeBestaetigungsListeNode.Attributes["laufendeNummer"];
                                    if (refDatumLA != null)
                                    {
                                        // Monatsliste als Zeitraum interpretieren
                                        var refDatumLAstr = refDatumLA.InnerText;     //Format ggggMMlfd.Nr
                                        // laufendeNummer begins with year and month, e.g.
                                        // "20240501" gives year 2024 and month 5.
                                        elsterYear = int.Parse(refDatumLAstr.Substring(0, 4));
                                        var elsterMonth_temp = int.Parse(refDatumLAstr.Substring(4, 2));
                                        // No employee dates are read for this type, so
                                        // elsterTimestamp and elsterMonth are still 0 and any
                                        // valid month passes; elsterMonth is not set here, so the
                                        // returned Month stays 0.
                                        if (elsterYear >= elsterTimestamp && elsterMonth_temp > elsterMonth)
                                        {
                                            var elsterDate = new DateTime(elsterYear, elsterMonth_temp, 1);
                                            periodYear = refDatumLAstr.Substring(0, 4) + elsterDate.ToString(" MMMM");
                                        }
                                        break;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn(e, "ElsterControllItem::GetElstamZeitraum");
            }
            // Year and Month stay 0 when no date was found; consumers of this period should read
            // Text.
            return new CPeriod() { Text = periodYear, Code = 100, Year = elsterYear, Month = elsterMonth };
        }

        /// <summary>
        /// Prefers the delivery date, then the supply date; DateTime.MinValue marks both as unset
        /// and is returned when neither is set.
        /// </summary>
        private static DateTime GetDateDelivered(ProminentTaxDataFieldsQueryEntity entity)
        {
            var dateDelivered = entity.DateDelivered;
            if (dateDelivered != DateTime.MinValue) return dateDelivered;

            var dateSupplied = entity.DateSupplied;
            if (dateSupplied != DateTime.MinValue) return dateSupplied;

            return DateTime.MinValue;
        }

        /// <summary>
        /// Maps a status to the action column text; statuses not listed, and the Sent and Accepted
        /// states, get Details.
        /// </summary>
        private static string GetActionTypeStringFromStatusId(StatusIDs statusId)
        {
            switch (statusId)
            {
                case StatusIDs.PreviewOnly:
                    return ActionPreview;
                case StatusIDs.DataTransferError:
                    return ActionPreview;
                case StatusIDs.SendError:
                case StatusIDs.AcceptedWithError:
                    return ActionProtocol;
                case StatusIDs.Sent:
                case StatusIDs.LstbSentNoProtocol:
                    return ActionDetails;
                case StatusIDs.LstbDataTransferError:
                    return ActionPreview;
                case StatusIDs.Accepted:
                    return ActionDetails;
                default:
                    return ActionDetails;
            }
        }

        /// <summary>
        /// The checks run in order and the first match decides, so an error state wins over every
        /// type-specific rule below.
        /// </summary>
        private static bool GetShowInOutbox(ElsterControlItem item, bool isOutbox)
        {
            if (item.State == StatusIDs.SendError || item.State == StatusIDs.AcceptedWithError)
            {
                // Error cases stay in the outbox until they are sent again or deleted.
                return true;
            }

            // This is the only case where isOutbox matters: the outbox shows accepted LStB cases
            // unless they are marked hidden.
            if (item.Type == TaxType.Lstb && item.State == StatusIDs.Accepted)
            {
                return isOutbox && !item._isMarkedAsHidden;
            }

            // ELStAM transfer errors go to the history only, unlike transfer errors of other
            // types, which reach the final true.
            if (item.State == StatusIDs.DataTransferError && (item.Type == TaxType.ElstamAn || item.Type == TaxType.ElstamAb ||
                item.Type == TaxType.ElstamUm || item.Type == TaxType.ElstamAenderungsListenAbhol))
            {
                return false;
            }

            // Sent and accepted cases belong to the history.
            if (item.State == StatusIDs.Sent || item.State == StatusIDs.Accepted)
            {
                return false;
            }

            // Everything else, such as preview-only, LstbSentNoProtocol and non-ELStAM transfer
            // errors, stays in the outbox.
            return true;
        }

        private static bool HasInfo(TaxType taxType)
        {
            return taxType == TaxType.Ustva ||
                taxType == TaxType.Lsta ||
                taxType == TaxType.Ustdv ||
                taxType == TaxType.Zm ||
                taxType == TaxType.Uste ||
                taxType == TaxType.Euer ||
                taxType == TaxType.Ebilanz;
        }

        /// <summary>
        /// Returns the current state unless the case has a delivery date on or after the cutoff and
        /// a stored protocol that is either corrupted or valid.
        /// </summary>
        private static StatusIDs ExtractStateFromProtocol(IElsterDataServer dataServer, ElsterControlItem item)
        {
            var dateDelivered = DataServerProvider.GetDateDelivered(dataServer, item.Id);
            if (!dateDelivered.HasValue) return item.State;

            if (IgnoreOldCase(dateDelivered.Value)) return item.State;

            var lstbProtocolParser = LstbProtocolStateRepairer.Create(DataServerProvider.GetProtocol(dataServer, item.Id));
            StatusIDs realState;
            // A corrupted protocol is written back as a transfer error right here, before the
            // caller compares states, so the database changes even when the item's state already
            // matches.
            if (lstbProtocolParser.ProtocolIsCorrupted)
            {
                // protocol is corrupted, fix the state inside the database
                lstbProtocolParser.RepairDatabaseState(dataServer, item.Id, StatusIDs.DataTransferError);
                realState = StatusIDs.DataTransferError;
            }
            else if (lstbProtocolParser.ProtocolIsGivenAndValid)
            {
                // A valid protocol decides the state, e.g. a protocol saying AcceptedWithError
                // becomes Sent.
                realState = TranslateProtocolStateToTaxCaseState(lstbProtocolParser.Protocol.State);
            }
            else
            {
                realState = item.State;
            }
            return realState;
        }

        private static void UpdateDateDeliveredAndState(IElsterDataServer dataServer, Guid guid, DateTime dateDelivered, StatusIDs state)
        {
            DataServerProvider.SetStateAndDateDelivered(dataServer, guid, state, dateDelivered);
        }

        /// <summary>
        /// Maps the four protocol states to tax case states; any other protocol value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static StatusIDs TranslateProtocolStateToTaxCaseState(LstbProtocolState state)
        {
            switch (state)
            {
                case LstbProtocolState.SendError:
                    return StatusIDs.SendError;
                case LstbProtocolState.Accepted:
                    return StatusIDs.Accepted;
                case LstbProtocolState.AcceptedWithError:
                    return StatusIDs.Sent;
                case LstbProtocolState.DataTransferError:
                    return StatusIDs.DataTransferError;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// boolean-flag that decides if this entry was made before the implementation of the new status "LstbSentNoProtocol".
        /// That is the new state has to be set to StatusIDs.Sent after all
        /// </summary>
        /// <param name="dateDelivered"></param>
        /// <returns></returns>
        private static bool IgnoreOldCase(DateTime dateDelivered)
        {
            // Cases delivered before this cutoff keep their stored state and their protocol is not
            // read.
            var newWorkerState = new DateTime(2016, 1, 1);
            return dateDelivered < newWorkerState;
        }

        private static string GetCompanyIdentifier(TaxType type, string company)
        {
            // Change-list fetches are not bound to one company, so they show the cross-company
            // label instead of the entity's company name.
            return type == TaxType.ElstamAenderungsListenAbhol ? ColTextCompanyComprehensive : company;
        }

        private static string GetUser(string user)
        {
            // An empty or null author becomes the text "Nicht bekannt".
            return string.IsNullOrEmpty(user) ? "Nicht bekannt" : user;
        }

        /// <summary>
        /// The button text offers years Y-1 and Y in the first quarter and only year Y otherwise,
        /// where Y is the current year; the return value says whether the user chose that option.
        /// </summary>
        private static bool CurrentYearForDisplayInElsterCentralChosen(bool firstQuarter)
        {
            return
                ElsterTaskDialogs.UserChoosedCurrentYearForDisplayInElsterCentral(
                    firstQuarter
                        ? "Die Jahre " + (DateTime.Now.Year - 1) + " und " + DateTime.Now.Year + " anzeigen"
                        : "Das Jahr " + DateTime.Now.Year + " anzeigen");
        }

        /// <summary>
        /// Starts on January 1 of the previous or current year and ends now; the caller uses only
        /// the years of both ends.
        /// </summary>
        private static Tuple<DateTime, DateTime> GetCurrentYearsInterval(bool firstQuarter)
        {
            if (firstQuarter)
            {
                return Tuple.Create(new DateTime(DateTime.Now.Year - 1, 1, 1), DateTime.Now);
            }
            else
            {
                return Tuple.Create(new DateTime(DateTime.Now.Year, 1, 1), DateTime.Now);
            }
        }

        private static Tuple<DateTime, DateTime> GetFormerYearsInterval(bool firstQuarter, IElsterDataServer dataServer)
        {
            // The newest year offered lies before the years the current-year option covers: Y-2 in
            // the first quarter, Y-1 otherwise.
            var maxYear = firstQuarter ? DateTime.Now.Year - 2 : DateTime.Now.Year - 1;
            // The lower bound searches the last nine years for data, e.g. Y-9 up to but not
            // including maxYear, so the dialog lists only years from the first year with records.
            using var dialog = new YearSelectComboboxDialog(GetMinYearWithNumberOfRecordsNotNull(DateTime.Now.Year - 9, maxYear, dataServer), maxYear);
            dialog.ShowDialog();

            // ChosenYear is read after the modal dialog closes; the result spans January 1 to
            // December 31 of that year.
            return Tuple.Create(new DateTime(dialog.ChosenYear, 1, 1), new DateTime(dialog.ChosenYear, 12, 31));
        }

        /// <summary>
        /// Scans years upward from absoluteMinYear, one history query per year, and returns the
        /// first year with any record, e.g. Y-5 if Y-9 to Y-6 are empty; maxYear itself is never
        /// queried and is returned when no earlier year has data.
        /// </summary>
        private static int GetMinYearWithNumberOfRecordsNotNull(int absoluteMinYear, int maxYear, IElsterDataServer dataServer)
        {
            for (var year = absoluteMinYear; year < maxYear; ++year)
            {
                if (dataServer.GetProminentTaxDataHistoryFieldListForTimeSpan(new DateTime(year, 1, 1), new DateTime(year, 12, 31)).Count() > 0)
                {
                    return year;
                }
            }
            return maxYear;
        }
    }
}
