/*
 * Sends one queued tax case and records the outcome in the database. The constructor reads the
 * case's tax type, supply date, year and period code from the data server by GUID. Run fetches the
 * case data, sends it with the given certificate through an EricAccess session and reports each
 * step to the controller. It then turns the answer into a success or failure result and writes the
 * state, delivery time, transfer ticket and server answer to the case. Next it removes the case's
 * GUID from the send list in the central data, and only then reports the result. ReadSendCaseList
 * and GetCertificate prepare the inputs before any case is sent.
 */
namespace Lannetra.Components.Elster.Transmission.Dialog
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml;
    using Lannetra.Components.ElsterAccess;
    using Lannetra.Components.ElsterInterfaces.V2;
    using Lannetra.Components.Elster.Transmission.Dialog.Model;
    using Lannetra.Components.Elster.Transmission.Result;
    using Lannetra.Components.Elster.TransmissionInterfaces;
    using Lannetra.Components.ElsterUiLibrary;
    using Lannetra.Components.ElsterUtilities;
    using Lannetra.Components.EricWrapper;
    using Tallatix.Elster.DataServer;
    using Tallatix.Elster.DataServer.Provider;

    /// <summary>
    /// Sends one tax case of the send list through ERiC, reports progress and result to the
    /// controller through <see cref="ProgressHandler"/> and <see cref="ResultHandler"/>, writes
    /// the outcome back to the case: state, delivery date, transfer ticket and protocol, and takes
    /// the case off the send list.
    /// </summary>
    internal class SendCaseTransmission
    {
        private readonly IElsterDataServer _dataServer;

        private readonly string _appId;

        private readonly Guid _guid;

        public SendCaseTransmission(IElsterDataServer dataServer, string appId, Guid guid)
        {
            this._dataServer = dataServer;
            this._appId = appId;
            this._guid = guid;
            // A tax type with no SendCaseType mapping makes GetSendCaseType throw, so construction
            // fails for such a case.
            this.SendCaseType = GetSendCaseType(DataServerProvider.GetTaxType(dataServer, guid));
            // An empty stored date becomes DateTime.MinValue; any other text must be 14 digits in
            // yyyyMMddHHmmss form, or ParseDate throws.
            this.DateSupplied = ParseDate(DataServerProvider.GetDateSuppliedAsString(dataServer, guid));
            this.Period = new TaxablePeriodDetails(DataServerProvider.GetYear(dataServer, guid), DataServerProvider.GetCode(dataServer, guid), this.DateSupplied);
        }

        public SendCaseType SendCaseType { get; private set; }

        public ITaxablePeriodDetails Period { get; private set; }

        public DateTime DateSupplied { get; private set; }

        /// <summary>Kind and period of the case as the dialog shows them.</summary>
        public string Caption
        {
            get { return Helper.GetTaxTypeRepresentation(this.SendCaseType) + " " + Helper.GetTaxablePeriodRepresentation(this.Period, this.SendCaseType); }
        }

        /// <summary>The GUIDs of the send list (<c>Zentrale/SendCase/GUID</c>) of the central data.</summary>
        public static IList<Guid> ReadSendCaseList(IElsterDataServer dataServer)
        {
            // Keeps document order. GUID text that Guid.Parse rejects throws a FormatException,
            // and a send list without GUID nodes gives an empty list.
            return ReadCentralData(dataServer).SelectNodes("ElsterDaten/Zentrale/SendCase/GUID").Cast<XmlNode>().Select(n => Guid.Parse(n.InnerText)).ToList();
        }

        /// <summary>
        /// The certificate the signing settings choose, with the saved PIN, else with the PIN that
        /// the PIN dialog asks; null when the dialog is cancelled.
        /// </summary>
        public static Certificate GetCertificate(IConfigDataProvider config)
        {
            var isSoftware = config.ActiveCertificateType == CertificateType.Software;
            // Only null opens the PIN dialog; any other saved value, even an empty one, is used as
            // it is.
            var pin = config.SavedPin;
            if (pin == null)
            {
                // The dialog names a software certificate by its file name and a stick by the
                // stick's name.
                using (var dialog = new PinDialog { CertificateName = isSoftware ? Path.GetFileName(config.FirstSoftwareCertificate) : config.StickName, CertificateType = isSoftware ? "Software-Zertifikat" : "Sicherheitsstick" })
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                    {
                        // Null makes TransmissionProgram stop with -1 before any case is sent.
                        return null;
                    }

                    pin = dialog.Pin;
                }
            }

            return isSoftware ? (Certificate)new SoftwareCertificate(config.FirstSoftwareCertificate, pin) : new StickCertificate(config.StickName, string.Empty, pin);
        }

        /// <summary>Sends the case, signed with the certificate unless it is null, and writes the outcome to it.</summary>
        public void Run(ITransmissionController controller, Certificate certificate)
        {
            var progress = new ProgressHandler(controller, this.SendCaseType);
            var resultHandler = new ResultHandler(controller);

            progress.OnProgress(TransmissionStep.Preparation);
            var data = XmlUtils.SetUtf8Declaration(DataServerProvider.GetTaxCaseData(this._dataServer, this._guid));
            IProcessResult answer;
            // The access object is disposed as soon as the send returns, before the answer is
            // evaluated or written.
            using (var access = new EricAccess())
            {
                progress.OnProgress(TransmissionStep.TransmissionToOutbox);
                answer = new ElsterExecuteOperation(access).ElsterSend(data, certificate);
            }

            progress.OnProgress(TransmissionStep.Completed);

            var result = GetResult(answer);
            // The outcome is stored before the controller hears of the result, so the case has
            // already left the send list when the form shows its end state.
            this.WriteOutcome(result, answer);
            resultHandler.OnResult(new TransmissionModel { AppId = this._appId, TransferTicket = answer.TransferTicket, DateSupplied = this.DateSupplied }, result);
        }

        private void WriteOutcome(ITransmissionResult result, IProcessResult answer)
        {
            StatusIDs state;
            // Success maps to Accepted. A TransmissionFailure, which GetResult makes for codes
            // other than the XML-parse and plausibility codes, maps to DataTransferError. Any
            // other failure maps to SendError.
            if (result.WasSuccessful)
            {
                state = StatusIDs.Accepted;
            }
            else if (result is TransmissionFailure)
            {
                state = StatusIDs.DataTransferError;
            }
            else
            {
                state = StatusIDs.SendError;
            }

            // The delivery time is set to now for every outcome, failures included.
            DataServerProvider.SetStateAndDateDelivered(this._dataServer, this._guid, state, DateTime.Now);

            ErrorCode errorCode = ErrorCode.NO_ERROR;
            string errorMessage = string.Empty;
            this._dataServer.SetSingleTaxDataField(this._guid.ToString(), "TransferTicket", answer.TransferTicket, out errorCode, out errorMessage);
            string scope = string.Empty;
            // The full server answer is stored as the case's protocol.
            this._dataServer.SetData(DataProviderActionType.Protocol, this._guid.ToString(), ref scope, string.Empty, answer.ServerAnswer, ref errorCode, ref errorMessage);

            var sendCase = ReadCentralData(this._dataServer).SelectSingleNode("ElsterDaten/Zentrale/SendCase");
            // ToList takes a snapshot before anything is removed. Every GUID node equal to this
            // case is removed, duplicates included.
            foreach (var node in sendCase.SelectNodes("GUID").Cast<XmlNode>().Where(n => Guid.Parse(n.InnerText) == this._guid).ToList())
            {
                sendCase.RemoveChild(node);
            }

            // Only the SendCase element, wrapped in a Zentrale element, is written back as central
            // data.
            this._dataServer.SetData(DataProviderActionType.CentralData, string.Empty, ref scope, string.Empty, "<Zentrale>" + sendCase.OuterXml + "</Zentrale>", ref errorCode, ref errorMessage);
        }

        /// <summary>
        /// Loads a fresh copy on each call; LoadXml throws when the returned text is not
        /// well-formed XML.
        /// </summary>
        private static XmlDocument ReadCentralData(IElsterDataServer dataServer)
        {
            string scope, xml;
            dataServer.GetData(DataProviderActionType.CentralData, string.Empty, out scope, string.Empty, out xml);
            var document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        /// <summary>The transmission result of ERiC's answer: success, or the failure of its error code.</summary>
        private static ITransmissionResult GetResult(IProcessResult answer)
        {
            // Error code 0 is the only success.
            if (answer.ErrorCode == 0)
            {
                return new TransmissionSuccess();
            }

            FailureResult failure;
            if (answer.ErrorCode == ElsterExecuteOperation.XmlParseError)
            {
                failure = new XmlDataFailure();
            }
            else if (answer.ErrorCode == ElsterExecuteOperation.PlausibilityError)
            {
                failure = new PlausibilityFailure();
            }
            else
            {
                // Only this catch-all kind is marked repeatable.
                failure = new TransmissionFailure { IsRepeatable = true };
            }

            failure.ErrorCode = answer.ErrorCode;
            failure.ErrorMessage = answer.ErrorText;
            var details = answer.ServerResult as IEricBearbeiteVorgang;
            if (details != null)
            {
                // Each rule-check error in the server answer becomes one line of the form "id:
                // text", and other item types are skipped. The explanation stays unset when the
                // result carries no such details.
                failure.Explanation = string.Join(Environment.NewLine, ((object[])details.Items()).OfType<IFehlerRegelpruefungTyp>().Select(f => f.FachlicheFehlerId + ": " + f.Text));
            }

            return failure;
        }

        private static SendCaseType GetSendCaseType(TaxType taxType)
        {
            switch (taxType)
            {
                case TaxType.Ustva:
                    return SendCaseType.Uvax;
                case TaxType.Lsta:
                    return SendCaseType.Lstax;
                case TaxType.Lstb:
                    return SendCaseType.Lstb;
                case TaxType.Ustdv:
                    return SendCaseType.Dfv;
                case TaxType.Zm:
                    return SendCaseType.Zm;
                case TaxType.Ebilanz:
                    return SendCaseType.Bilanz;
                case TaxType.Euer:
                    return SendCaseType.Eür;
                case TaxType.ElstamAn:
                    return SendCaseType.ElsterArbeitnehmerAnmeldung;
                case TaxType.ElstamAb:
                    return SendCaseType.ElsterArbeitnehmerAbmeldung;
                case TaxType.ElstamUm:
                    return SendCaseType.ElsterArbeitnehmerUmmeldung;
                case TaxType.ElstamAenderungsListenAbhol:
                    return SendCaseType.ElsterAbholungAenderungsliste;
                case TaxType.Uste:
                    return SendCaseType.Ust;
                default:
                    throw new ArgumentOutOfRangeException("taxType", taxType, null);
            }
        }

        private static DateTime ParseDate(string text)
        {
            // An exact, culture-independent parse that reads back the format written by
            // GetFormattedDateTimeString in DataToolsBase.
            return text == string.Empty ? DateTime.MinValue : DateTime.ParseExact(text, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }
    }
}
