/*
 * Opens a modal dialog for a stored transmission. A saved PDF protocol is shown directly when that
 * is allowed; otherwise the tax data goes through a PlausibilityRepairer with fixed provider
 * details and is shown as a preview beside the stored protocol XML. The method returns false only
 * for an unparsable guid, or for missing tax data once the PDF path has been skipped.
 */
namespace Lannetra.Components.Elster.Transmission.Dialog
{
    using System;
    using System.Collections.ObjectModel;
    using Lannetra.Components.Elster.TransmissionInterfaces;
    using Lannetra.Components.ElsterBsObjectLibrary;
    using Lannetra.Components.ElsterUiLibrary;
    using Lannetra.Components.ElsterUtilities;
    using Tallatix.Elster.DataServer;
    using Tallatix.Elster.DataServer.Provider;

    public class ElsterPdfPrinter
    {
        public static bool ShowPdfBasedPrint(
            IElsterDataServer dataServer,
            string guidTxt,
            string taxData,
            TaxType taxType,
            IntPtr Handle)
        {
            Guid guid;
            // An unparsable guid ends the call before any data server lookup.
            if (!Guid.TryParse(guidTxt, out guid))
            {
                return false;
            }

            string pdfProtocol;
            string dateDelivered;
            pdfProtocol = DataServerProvider.GetPdfProtocol(dataServer, guid);
            dateDelivered = DataServerProvider.GetDateDeliveredAsString(dataServer, guid);

            if (!string.IsNullOrEmpty(pdfProtocol))
            {
                // Annual wage tax (LST_JAHR) shows the PDF only once a delivery date exists; a
                // LST_JAHR case with a PDF but a blank delivery date falls through to the preview.
                // Other tax types show any nonempty PDF.
                if (taxType != TaxType.LST_JAHR || !string.IsNullOrWhiteSpace(dateDelivered))
                {
                    // Only other tax types can get here without a delivery date, and for them the
                    // supplied date is shown instead.
                    if (string.IsNullOrEmpty(dateDelivered))
                    {
                        dateDelivered = DataServerProvider.GetDateSuppliedAsString(dataServer, guid);
                    }

                    ContentDialog protocolDlg = new ContentDialog { AppId = string.Empty, DataPath = string.Empty };
                    protocolDlg.ShowModalPdf(Handle, dateDelivered, taxData, pdfProtocol, dataServer, guid);

                    return true;
                }
            }

            if (taxData == null)
            {
                return false;
            }

            PlausibilityRepairer transmissionRepairer = PlausibilityRepairer.Create(taxData, taxType.GetElsterTaxType());
            transmissionRepairer.RepairDataTransmitter(new ProviderInfo
            {
                Name = "Name",
                City = "Stadt",
                Street = "Straße 1",
                ZipCode = "12345",
                Email = "max.muster@post.example"
            });

            // The preview is built from the repaired XML text, not from the original taxData.
            PreviewObject preview = PreviewObject.Create(transmissionRepairer.ToString());

            if (string.IsNullOrEmpty(dateDelivered))
            {
                dateDelivered = DataServerProvider.GetDateSuppliedAsString(dataServer, guid);
            }

            ContentDialog previewDlg = new ContentDialog { AppId = string.Empty, DataPath = string.Empty, ProtocolXml = DataServerProvider.GetProtocol(dataServer, guid) };
            Collection<PreviewObject> previews = new Collection<PreviewObject>() { preview };
            previewDlg.ShowModalPreview(Handle, previews, dateDelivered, guid);

            return true;
        }
    }
}
