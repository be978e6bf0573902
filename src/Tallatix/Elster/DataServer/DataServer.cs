/*
 * Serves the tax-case database of one data path through the IElsterDataServer calls. When SetParam
 * is called before Initialize it chooses the data path; otherwise DataPath falls back to
 * ElsterDbDeclarations.ProAppDataPath. Initialize finds or creates Elster.sdb and builds the
 * DataTools instance that every database member reaches through Tools, so those members throw
 * InvalidOperationException until it has run. Query methods wrap each static entity load in an
 * EntityContextScope on that instance's SQLite context. The GetData, SetData and field methods
 * hand their work to DataTools, and the write side turns ElsterException into error codes. Dispose
 * releases the DataTools and puts the server back in its uninitialized state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Lannetra.Components.Elster.DbDeclarations;
using Lannetra.Components.ElsterUtilities;
using Valvavel.Core.Persistence;

namespace Tallatix.Elster.DataServer
{
    /// <summary>
    /// The data server on Elster.sdb of a data path: SetParam names the data path (the application
    /// it is also given is not needed), Initialize opens the database (made from ElsTemplate.sdb when missing).
    /// </summary>
    public class DataServer : IElsterDataServer
    {
        public const string DatabaseFileName = "Elster.sdb";
        public const string TemplateFileName = "ElsTemplate.sdb";

        /// <summary>
        /// Empty means "not set", which makes DataPath fall back to ProAppDataPath; SetParam stores
        /// null as empty so that fallback still applies.
        /// </summary>
        private string _dataPath = string.Empty;
        /// <summary>
        /// Null before Initialize and again after Dispose; members reach it only through Tools,
        /// which throws while it is null.
        /// </summary>
        private DataTools _dataTools;

        /// <summary>The data path the database lies in.</summary>
        public string DataPath => string.IsNullOrEmpty(_dataPath) ? ElsterDbDeclarations.ProAppDataPath : _dataPath;

        private DataTools Tools => _dataTools ?? throw new InvalidOperationException("The data server is not initialized.");

        public void SetParam(ParamIdentifier paramId, string value, out ErrorCode errorcode, out string error)
        {
            errorcode = ErrorCode.NO_ERROR;
            error = string.Empty;
            switch (paramId)
            {
                case ParamIdentifier.MANDANT_APPLIKATION_IDENTIFIER:
                    // The new path takes effect only at the next Initialize; a database that is
                    // already open stays on the old path.
                    _dataPath = value ?? string.Empty;
                    break;
                // Accepted without effect, so it reports NO_ERROR.
                case ParamIdentifier.FACHANWENDUNG_IDENTIFIER:
                    break;
                default:
                    // Unknown identifiers do not throw; the caller learns of them only through
                    // errorcode and error.
                    errorcode = ErrorCode.INVALID_PARAMETER;
                    error = $"Unbekannter Parameter {paramId}";
                    break;
            }
        }

        /// <summary>Opens Elster.sdb of the data path (or its Elster subfolder), copying the template when it is missing.</summary>
        public void Initialize()
        {
            // The top-level Elster.sdb is preferred; the Elster subfolder is used only when the
            // top-level file is missing and the subfolder file exists. When neither exists,
            // databaseFile stays the top-level path, so a new database is created there.
            var databaseFile = Path.Combine(DataPath, DatabaseFileName);
            if (!File.Exists(databaseFile) && File.Exists(Path.Combine(DataPath, "Elster", DatabaseFileName)))
            {
                databaseFile = Path.Combine(DataPath, "Elster", DatabaseFileName);
            }

            if (!File.Exists(databaseFile))
            {
                // The template lies under ElsterDataPath rather than DataPath, so it is built from
                // the schema once and reused for every data path.
                var templateFile = Path.Combine(ElsterDbDeclarations.ElsterDataPath, TemplateFileName);
                if (!File.Exists(templateFile))
                {
                    DataTools.CreateDatabase(templateFile);
                }

                // Makes sure the target folder exists before the copy; an existing folder is left
                // as it is.
                Directory.CreateDirectory(DataPath);
                File.Copy(templateFile, databaseFile);
                // Clears any read-only flag the copy took over from the template, so the new
                // database can be written.
                File.SetAttributes(databaseFile, File.GetAttributes(databaseFile) & ~FileAttributes.ReadOnly);
            }

            // A repeated Initialize, for example after SetParam changed the path, closes the
            // previous database before opening the new one.
            _dataTools?.Dispose();
            _dataTools = new DataTools(databaseFile);
        }

        /// <summary>Deletes the completed ELStAM cases supplied more than a year ago.</summary>
        public void CleanupElstamRecords()
        {
            using (new EntityContextScope(Tools.SqLiteEntityContext))
            {
                // The cutoff is exactly one year before the current local time.
                ElsterDbActions.CleanupElstamRecords(DateTime.Now.AddYears(-1));
            }
        }

        public IEnumerable<ProminentTaxDataFieldsQueryEntity> GetProminentTaxDataOutboxFieldList()
        {
            using (new EntityContextScope(Tools.SqLiteEntityContext))
            {
                return ProminentTaxDataFieldsQueryEntity.LoadEntitiesSelectProminentTaxDataOutboxFields();
            }
        }

        public IEnumerable<ProminentTaxDataFieldsQueryEntity> GetProminentTaxDataHistoryFieldList()
        {
            using (new EntityContextScope(Tools.SqLiteEntityContext))
            {
                return ProminentTaxDataFieldsQueryEntity.LoadEntitiesSelectProminentTaxDataHistoryFields();
            }
        }

        public IEnumerable<ProminentTaxDataFieldsQueryEntity> GetProminentTaxDataHistoryFieldListForYearSpan(int fromYear, int toYear)
        {
            using (new EntityContextScope(Tools.SqLiteEntityContext))
            {
                return ProminentTaxDataFieldsQueryEntity.LoadEntitiesSelectProminentTaxDataHistoryFieldsForYearSpan(fromYear, toYear);
            }
        }

        public IEnumerable<ProminentTaxDataFieldsQueryEntity> GetProminentTaxDataHistoryFieldListForTimeSpan(DateTime fromDate, DateTime toDate)
        {
            using (new EntityContextScope(Tools.SqLiteEntityContext))
            {
                return ProminentTaxDataFieldsQueryEntity.LoadEntitiesSelectProminentTaxDataHistoryFieldsForTimeSpan(fromDate, toDate);
            }
        }

        public void GetTaxDataCount(out long count)
        {
            using (new EntityContextScope(Tools.SqLiteEntityContext))
            {
                // Single() throws unless the count query yields exactly one row.
                count = TaxDataCountQueryEntity.LoadEntitiesSelectTaxDataCount().Single().Count;
            }
        }

        public long GetTaxDataCountOneYearAgo()
        {
            using (new EntityContextScope(Tools.SqLiteEntityContext))
            {
                return TaxDataCountQueryEntity.LoadEntitiesSelectTaxDataCountSuppliedBefore(DateTime.Now.AddYears(-1)).Single().Count;
            }
        }

        public void CleanOldTaxCases(string appId)
        {
            using (new EntityContextScope(Tools.SqLiteEntityContext))
            {
                // The cutoff is ten years back, and a null appId is passed on as empty.
                ElsterDbActions.CleanOldTaxCases(DateTime.Now.AddYears(-10), appId ?? string.Empty);
            }
        }

        public void GetData(DataProviderActionType action, string guid, out string scope, string dataIn, out string data)
        {
            GetData(action, guid, out scope, dataIn, out data, ElsterNamespaceVersion.Version10);
        }

        public void GetData(DataProviderActionType action, string guid, out string scope, string dataIn, out string data, ElsterNamespaceVersion version)
        {
            // Both outputs start empty, so a branch that does not fill one leaves it empty; for
            // example, scope stays empty when all cases are requested.
            scope = string.Empty;
            data = string.Empty;
            switch (action)
            {
                case DataProviderActionType.CentralData:
                    data = Tools.ReadConfigData();
                    break;
                case DataProviderActionType.DataProviderGetDEI:
                    data = Tools.ReadTaxData(guid);
                    // Only the first GUID of the list gets its DateSupplied into scope; "a, b|c"
                    // gives "a", while "*" or an empty list leaves scope empty.
                    var first = (guid ?? string.Empty).Split(',', '|').First().Trim();
                    if (first != string.Empty && first != "*")
                    {
                        Tools.ExecGetField(first, "DateSupplied", ref scope);
                    }

                    break;
                case DataProviderActionType.Protocol:
                    // Protocol goes into scope and Printform into data; an unknown case gives ""
                    // for both.
                    Tools.ExecGetField(guid, "Protocol", ref scope);
                    Tools.ExecGetField(guid, "Printform", ref data);
                    break;
                default:
                    // Unknown actions throw instead of returning an error code.
                    throw new ArgumentOutOfRangeException(nameof(action), action, null);
            }
        }

        public void SetData(DataProviderActionType action, string guid, ref string scope, string dataIn, string xmlData, ref ErrorCode errorCode, ref string errorMessage)
        {
            errorCode = ErrorCode.NO_ERROR;
            errorMessage = string.Empty;
            try
            {
                switch (action)
                {
                    case DataProviderActionType.CentralData:
                        Tools.ExecSetConfigData(xmlData);
                        break;
                    case DataProviderActionType.DataProviderSetDEI:
                        // scope is replaced by whatever ExecSetTaxData returns.
                        scope = Tools.ExecSetTaxData(xmlData);
                        break;
                    case DataProviderActionType.Protocol:
                        Tools.ExecSetField(guid, "Protocol", xmlData);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(action), action, null);
                }
            }
            catch (ElsterException exc)
            {
                errorCode = ErrorCode.DATABASE_ERROR;
                errorMessage = exc.Message;
            }
        }

        public void GetField(string guid, string field, out string value)
        {
            value = string.Empty;
            // An unknown or read-only field name throws ElsterException here, because nothing
            // catches it; an unknown case gives "".
            Tools.ExecGetField(guid, field, ref value);
        }

        public void SetSingleTaxDataField(string guid, string field, string value, out ErrorCode errorCode, out string errorMessage)
        {
            errorCode = ErrorCode.NO_ERROR;
            errorMessage = string.Empty;
            try
            {
                // A false result means no case has that GUID. An unknown field name throws
                // ElsterException, which the handler below also reports as INVALID_PARAMETER.
                if (!Tools.ExecSetField(guid, field, value))
                {
                    errorCode = ErrorCode.INVALID_PARAMETER;
                    errorMessage = $"Kein Steuerfall {guid}";
                }
            }
            catch (ElsterException exc)
            {
                errorCode = ErrorCode.INVALID_PARAMETER;
                errorMessage = exc.Message;
            }
        }

        public void GetTaxType(string guid, ref TaxType taxType, ref string code)
        {
            var text = string.Empty;
            Tools.ExecGetField(guid, "TaxType", ref text);
            taxType = DataTools.GetTaxTypeFromTaxTypeString(text);
            // For an unknown case, code is set to "".
            Tools.ExecGetField(guid, "Code", ref code);
        }

        public void GetAndCheckCompanyGuidListWithTaxType(TaxType taxType, string infoXmlFile, string flagFile, out bool success, out string guidList, out int count)
        {
            // Both file names are taken relative to DataPath. If either file is missing, success
            // is false and the result is an empty list with count 0.
            var infoPath = Path.Combine(DataPath, infoXmlFile);
            success = File.Exists(infoPath) && File.Exists(Path.Combine(DataPath, flagFile));
            var guids = new List<string>();
            if (success)
            {
                var document = new XmlDocument();
                document.Load(infoPath);
                // FirmaGuid elements are matched at any depth. Text that does not parse as a GUID
                // is skipped, and duplicates are compared in canonical form, so "{ABC…}" and
                // "abc…" are counted once.
                foreach (XmlNode node in document.SelectNodes("//FirmaGuid"))
                {
                    Guid guid;
                    if (Guid.TryParse(node.InnerText.Trim(), out guid) && !guids.Contains(guid.ToString()))
                    {
                        guids.Add(guid.ToString());
                    }
                }
            }

            // For example, two distinct GUIDs give "g1,g2" with count 2, and none gives "" with
            // count 0.
            guidList = string.Join(",", guids);
            count = guids.Count;
        }

        public IList<CertificatesEntity> GetCertificateList()
        {
            // Returns null when the table cannot be read, including when the server is not
            // initialized.
            return LoadAll<CertificatesEntity>();
        }

        public IList<GeneralEntity> GetGeneralList()
        {
            return LoadAll<GeneralEntity>();
        }

        public IList<SendCasesEntity> GetSendCasesList()
        {
            return LoadAll<SendCasesEntity>();
        }

        public IList<TaxDataEntity> GetTaxDataList()
        {
            return LoadAll<TaxDataEntity>();
        }

        /// <summary>Deletes a tax case and the Lohn+Gehalt files it was made from.</summary>
        internal void DeleteTaxCase(string guid)
        {
            Tools.ExecDeleteTaxCase(guid);
        }

        public void Dispose()
        {
            // Calling Dispose again does no harm; afterwards Tools throws until Initialize runs
            // again.
            _dataTools?.Dispose();
            _dataTools = null;
        }

        /// <summary>All rows of a table; null when they cannot be read.</summary>
        private IList<T> LoadAll<T>() where T : class, IEntity
        {
            try
            {
                using (new EntityContextScope(Tools.SqLiteEntityContext))
                {
                    return new EntityAccessor<T>().LoadEntities();
                }
            }
            catch (Exception)
            {
                // Every failure becomes null, including the InvalidOperationException Tools throws
                // before Initialize.
                return null;
            }
        }
    }
}
