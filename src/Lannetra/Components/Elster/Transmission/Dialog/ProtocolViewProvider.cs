namespace Lannetra.Components.Elster.Transmission.Dialog
{
    using System;
    using System.Collections.ObjectModel;
    using VALVAVEL.Core.Diagnostics.LoggingV4;
    using Lannetra.Components.ElsterBsObjectLibrary.PdfGenerator;
    using Lannetra.Components.ElsterDataServerUtilities;
    using Lannetra.Components.ElsterUiLibrary;
    using Tallatix.Elster.DataServer;
    using Tallatix.Elster.DataServer.Provider;

    /// <summary>
    /// This class provides methods for showing protocols of transmission/error results (independent of the dialog).
    /// </summary>
    internal static class ProtocolViewProvider
    {
        /// <summary>
        /// The logger
        /// </summary>
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shows the transmission protocol with the given transmission guid
        /// </summary>
        /// <param name="parentWindow">The parent window</param>
        /// <param name="dataPath">The data path directory</param>
        /// <param name="appId">The application identifier.</param>
        /// <param name="transmissionGuid">The transmission GUID.</param>
        public static void ShowTransmissionProtocol(System.Windows.Forms.IWin32Window parentWindow, string dataPath, string appId, Guid transmissionGuid)
        {
            // The data server is disposed when the protocol view closes, because both views run
            // modally inside this using block.
            using (var dataServer = DataServerProvider.GetInitializedDataServer(dataPath, appId))
            {
                try
                {
                    var taxType = DataServerProvider.GetTaxType(dataServer, transmissionGuid);

                    // Annual payroll tax certificates get their own protocol dialog; every other
                    // tax type goes through the PDF or preview print.
                    if (taxType == TaxType.LST_JAHR)
                    {
                        ShowTransmissionProtocolLstb(parentWindow, dataPath, appId, transmissionGuid, dataServer);
                    }
                    else
                    {
                        // The Boolean result is discarded, so an unparsable GUID or missing data
                        // shows nothing without raising an error.
                        ElsterPdfPrinter.ShowPdfBasedPrint(
                            dataServer,
                            transmissionGuid.ToString(),
                            DataServerTools.GetElsterTaxDataXmlString(dataServer, transmissionGuid),
                            taxType,
                            parentWindow.Handle);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and rethrown unchanged, leaving the message to the caller.
                    ProtocolViewProvider.Log.Error(ex.ToString());
                    throw;
                }
            }
        }

        /// <summary>
        /// Shows the error protocol with the information from the given transmission guid
        /// </summary>
        /// <param name="parentWindow">The parent window</param>
        /// <param name="dataPath">The data path.</param>
        /// <param name="appId">The application identifier.</param>
        /// <param name="transmissionGuid">The transmission GUID.</param>
        public static void ShowErrorProtocol(System.Windows.Forms.IWin32Window parentWindow, string dataPath, string appId, Guid transmissionGuid)
        {
            using (var dataServer = DataServerProvider.GetInitializedDataServer(dataPath, appId))
            {
                string protocol, printFormName, dateDelivered;
                string code = null;
                // taxType stays at its default if GetTaxType does not fill it before the dialog shows it.
                TaxType taxType = default(TaxType);

                try
                {
                    dataServer.GetData(
                        DataProviderActionType.Protocol,
                        transmissionGuid.ToString(),
                        out protocol,
                        string.Empty,
                        out printFormName,
                        ElsterNamespaceVersion.ElsterInternetErklaerungValidierungV11);
                    dataServer.GetField(transmissionGuid.ToString(), "DateDelivered", out dateDelivered);
                    dataServer.GetTaxType(transmissionGuid.ToString(), ref taxType, ref code);

                    ContentDialog protocolDlg = new ContentDialog { DataPath = dataPath, AppId = appId, ProtocolXml = protocol };
                    // The dialog shows the case's data on the print form returned alongside the
                    // protocol, with the protocol below it.
                    protocolDlg.ShowModalEx(parentWindow.Handle, DataServerProvider.GetTaxCaseData(dataServer, transmissionGuid), printFormName, taxType.ToString().ToLower(), dateDelivered, PrintActionType.Original, string.Empty, dataServer);
                }
                catch (Exception ex)
                {
                    ProtocolViewProvider.Log.Error(ex.ToString());
                    throw;
                }
            }
        }

        /// <summary>
        /// Shows the transmission protocol.
        /// </summary>
        /// <param name="parentWindow">The parent window.</param>
        /// <param name="transmissionGuid">The transmission GUID.</param>
        /// <param name="dataServer">The data server.</param>
        private static void ShowTransmissionProtocol(System.Windows.Forms.IWin32Window parentWindow, Guid transmissionGuid, IElsterDataServer dataServer)
        {
            ContentDialog protocolDlg = new ContentDialog();
            protocolDlg.ShowModal(parentWindow.Handle, new Collection<Guid> { transmissionGuid }, dataServer);
        }

        /// <summary>
        /// Shows the LSTB transmission protocol.
        /// </summary>
        /// <param name="parentWindow">The parent window.</param>
        /// <param name="dataPath">The data path directory</param>
        /// <param name="appId">The application identifier.</param>
        /// <param name="transmissionGuid">The transmission GUID.</param>
        /// <param name="dataServer">The data server.</param>
        private static void ShowTransmissionProtocolLstb(System.Windows.Forms.IWin32Window parentWindow, string dataPath, string appId, Guid transmissionGuid, IElsterDataServer dataServer)
        {
            var dateDelivered = DataServerProvider.GetDateDeliveredAsString(dataServer, transmissionGuid);
            var data = DataServerProvider.GetTaxCaseData(dataServer, transmissionGuid);
            var protocol = DataServerProvider.GetProtocol(dataServer, transmissionGuid);
            var year = DataServerProvider.GetYear(dataServer, transmissionGuid);
            var code = DataServerProvider.GetCode(dataServer, transmissionGuid);
            // The print form depends on year and code, so both must be read from the data server
            // before this call.
            var printFormName = Lannetra.Components.ElsterBsObjectLibrary.PdfGenerator.PdfGenerator.GetPrintForm(TaxType.LST_JAHR, year, code, PrintActionType.Original);

            ContentDialog protocolDlg = new ContentDialog { AppId = appId, DataPath = dataPath, ProtocolXml = protocol };
            // The tax type is passed as its lowercase enum name.
            protocolDlg.ShowModal(parentWindow.Handle, data, printFormName, TaxType.LST_JAHR.ToString().ToLower(), dateDelivered, PrintActionType.Original, dataServer);
        }
    }
}
