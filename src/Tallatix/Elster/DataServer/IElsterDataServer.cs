using System;
using System.Collections.Generic;

namespace Tallatix.Elster.DataServer
{
    /// <summary>The old (1.x) data server on Elster.sdb.</summary>
    public interface IElsterDataServer : IDisposable
    {
        IEnumerable<ProminentTaxDataFieldsQueryEntity> GetProminentTaxDataOutboxFieldList();

        IEnumerable<ProminentTaxDataFieldsQueryEntity> GetProminentTaxDataHistoryFieldList();

        /// <summary>The history of the tax years fromYear to toYear, both included.</summary>
        IEnumerable<ProminentTaxDataFieldsQueryEntity> GetProminentTaxDataHistoryFieldListForYearSpan(int fromYear, int toYear);

        /// <summary>The history delivered from fromDate to toDate, both included.</summary>
        IEnumerable<ProminentTaxDataFieldsQueryEntity> GetProminentTaxDataHistoryFieldListForTimeSpan(DateTime fromDate, DateTime toDate);

        void GetTaxDataCount(out long count);

        /// <summary>The number of tax cases that were supplied more than a year ago.</summary>
        long GetTaxDataCountOneYearAgo();

        /// <summary>Deletes the cases supplied more than ten years ago (of the application, when appId is given).</summary>
        void CleanOldTaxCases(string appId);

        /// <summary>
        /// Reads data: CentralData gives the central data in data; DataProviderGetDEI the tax cases of
        /// the GUID list in data and the supply date of the first in scope; Protocol the protocol of
        /// the case in scope and its print form in data.
        /// </summary>
        void GetData(DataProviderActionType action, string guid, out string scope, string dataIn, out string data);

        void GetData(DataProviderActionType action, string guid, out string scope, string dataIn, out string data, ElsterNamespaceVersion version);

        /// <summary>
        /// Writes data: CentralData a Zentrale element, DataProviderSetDEI the Steuerdaten elements
        /// (their GUIDs come back in scope), Protocol the protocol of the case.
        /// </summary>
        void SetData(DataProviderActionType action, string guid, ref string scope, string dataIn, string xmlData, ref ErrorCode errorCode, ref string errorMessage);

        /// <summary>One TaxData column of the case as text (dates as yyyyMMddHHmmss).</summary>
        void GetField(string guid, string field, out string value);

        void SetSingleTaxDataField(string guid, string field, string value, out ErrorCode errorCode, out string errorMessage);

        void GetTaxType(string guid, ref TaxType taxType, ref string code);

        /// <summary>
        /// The company GUIDs (comma-separated) registered in the program's info file of the data
        /// path; success only when the info file and its flag file are there.
        /// </summary>
        void GetAndCheckCompanyGuidListWithTaxType(TaxType taxType, string infoXmlFile, string flagFile, out bool success, out string guidList, out int count);

        IList<CertificatesEntity> GetCertificateList();

        IList<GeneralEntity> GetGeneralList();

        IList<SendCasesEntity> GetSendCasesList();

        IList<TaxDataEntity> GetTaxDataList();
    }
}
