using System;
using System.Globalization;
using Lannetra.Components.ElsterBsObjectLibrary.PdfGenerator;
using Tallatix.Elster.DataServer;
using Tallatix.Elster.DataServer.Provider;

namespace Valvavel.Components.ElsterControl20
{
    /// <summary>
    /// The print preview the containers offer their host: of LStB data the host passes, or of a
    /// stored tax case. PrintManager shows it.
    /// </summary>
    public class CPrintPreview : IElsterContext
    {
        public string AppId { get; set; }

        public string DataPath { get; set; }

        /// <summary>Preview of the LStB XML of the host (a wage tax certificate not stored yet).</summary>
        public void PrintPreviewLstB(string xmlData, IntPtr parent)
        {
            // The year of the certificate's Dauer (yyyyMMdd-yyyyMMdd); the current year if it has none.
            var dauer = new PrintManager(this).GetTagFromRoot(xmlData, "//*[local-name()='Lohnsteuerbescheinigung']//*[local-name()='Dauer']");
            var year = dauer.Length >= 4 ? int.Parse(dauer.Substring(0, 4), CultureInfo.InvariantCulture) : DateTime.Now.Year;
            using (var dataServer = DataServerProvider.GetInitializedDataServer(DataPath, AppId))
            {
                new PrintManager(this).ExecPrintFunction(xmlData, string.Empty,
                    PdfGenerator.GetPrintForm(TaxType.BdW, year, 0, PrintActionType.PrintPreview), TaxType.BdW, year, 0,
                    PrintActionType.PrintPreview, DateTime.Now.ToString("dd.MM.yyyy", CultureInfo.CurrentCulture), dataServer, parent);
            }
        }

        /// <summary>
        /// The form of the stored case with its protocol: a case not sent yet is checked by ERiC
        /// first (preview before sending), a sent one is shown as sent.
        /// </summary>
        public void PrintPreview(string guid, IntPtr parent)
        {
            var id = new Guid(guid);
            using (var dataServer = DataServerProvider.GetInitializedDataServer(DataPath, AppId))
            {
                string supplied, xmlData;
                dataServer.GetData(DataProviderActionType.DataProviderGetDEI, id.ToString(), out supplied, string.Empty, out xmlData);

                var taxType = DataServerProvider.GetTaxType(dataServer, id);
                var year = DataServerProvider.GetYear(dataServer, id);
                var code = DataServerProvider.GetCode(dataServer, id);
                var state = DataServerProvider.GetStatus(dataServer, id);
                var actionType = state == StatusIDs.PreviewOnly || state == StatusIDs.DataTransferError
                    ? PrintActionType.PreviewSend
                    : PrintActionType.Original;
                var date = DataServerProvider.GetDateDelivered(dataServer, id);
                var displayDate = date.HasValue ? date.Value.ToString("dd.MM.yyyy HH:mm", CultureInfo.CurrentCulture) : string.Empty;

                new PrintManager(this).ExecPrintFunction(xmlData, DataServerProvider.GetProtocol(dataServer, id),
                    PdfGenerator.GetPrintForm(taxType, year, code, actionType), taxType, year, code, actionType,
                    displayDate, dataServer, parent);
            }
        }
    }
}
