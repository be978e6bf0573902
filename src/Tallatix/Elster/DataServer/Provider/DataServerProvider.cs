/*
 * Opens the legacy data server on a data path and reads or writes single fields of one tax case,
 * addressed by its GUID. Reads go through the private GetField helper and writes through
 * SetSingleTaxDataField, so every value crosses the boundary as a string. Dates use the
 * yyyyMMddHHmmss pattern, flags are "1" for set, and numeric fields fall back to -1 when they
 * cannot be parsed. Each method takes an already opened server, normally the one
 * GetInitializedDataServer returns.
 */
using System;
using System.Globalization;

namespace Tallatix.Elster.DataServer.Provider
{
    /// <summary>Opens the old data server of a data path, and reads and writes single facts of a tax case.</summary>
    public static class DataServerProvider
    {
        /// <summary>The initialized data server on Elster.sdb of the data path; null when it cannot be opened.</summary>
        public static IElsterDataServer GetInitializedDataServer(string dataPath, string appId)
        {
            // Declared outside the try block so the finally block can dispose a server whose setup
            // failed part way.
            DataServer dataServer = null;
            try
            {
                dataServer = new DataServer();
                ErrorCode errorCode;
                string error;
                // Both parameters are set before Initialize, so the server starts with the data
                // path and the application id.
                dataServer.SetParam(ParamIdentifier.MANDANT_APPLIKATION_IDENTIFIER, dataPath, out errorCode, out error);
                dataServer.SetParam(ParamIdentifier.FACHANWENDUNG_IDENTIFIER, appId, out errorCode, out error);
                dataServer.Initialize();
                // Clearing the local hands ownership of the server to the caller: the finally
                // block sees null and leaves the returned server open, so the caller must dispose
                // it.
                var result = dataServer;
                dataServer = null;
                return result;
            }
            catch (Exception)
            {
                // Any exception during construction, SetParam or Initialize ends here with null,
                // and the finally block disposes the half-built server.
                return null;
            }
            finally
            {
                dataServer?.Dispose();
            }
        }

        public static IElsterDataServer GetInitializedDataServer(string dataPath)
        {
            return GetInitializedDataServer(dataPath, string.Empty);
        }

        public static string GetDefinedDataPath(IElsterDataServer dataServer)
        {
            // The cast needs the concrete DataServer type; any other IElsterDataServer
            // implementation throws InvalidCastException.
            return ((DataServer)dataServer).DataPath;
        }

        public static long GetNumberOfTaxData(IElsterDataServer dataServer)
        {
            long count;
            dataServer.GetTaxDataCount(out count);
            return count;
        }

        public static TaxType GetTaxType(IElsterDataServer dataServer, Guid guid)
        {
            return DataTools.GetTaxTypeFromTaxTypeString(GetField(dataServer, guid, "TaxType"));
        }

        public static StatusIDs GetStatus(IElsterDataServer dataServer, Guid guid)
        {
            return DataTools.GetStatusEnum(GetField(dataServer, guid, "Status"));
        }

        /// <summary>The delivery date; null when the case has none.</summary>
        public static DateTime? GetDateDelivered(IElsterDataServer dataServer, Guid guid)
        {
            var text = GetField(dataServer, guid, "DateDelivered");
            // An empty field means no date. Any other text must be exactly fourteen digits in the
            // yyyyMMddHHmmss pattern, otherwise ParseExact throws FormatException.
            return text == string.Empty ? (DateTime?)null : DateTime.ParseExact(text, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        /// <summary>The delivery date as yyyyMMddHHmmss; "" when the case has none.</summary>
        public static string GetDateDeliveredAsString(IElsterDataServer dataServer, Guid guid)
        {
            return GetField(dataServer, guid, "DateDelivered");
        }

        /// <summary>The supply date as yyyyMMddHHmmss; "" when the case has none.</summary>
        public static string GetDateSuppliedAsString(IElsterDataServer dataServer, Guid guid)
        {
            return GetField(dataServer, guid, "DateSupplied");
        }

        public static bool GetHiddenFlag(IElsterDataServer dataServer, Guid guid)
        {
            // Only the exact text "1" counts as hidden; "", "0" or "true" all read as not hidden.
            return GetField(dataServer, guid, "ReserveFlag1") == "1";
        }

        public static void SetHideTaxCase(IElsterDataServer dataServer, Guid guid)
        {
            ErrorCode errorCode;
            string errorMessage;
            // Writes the same "1" that GetHiddenFlag tests for.
            dataServer.SetSingleTaxDataField(guid.ToString(), "ReserveFlag1", "1", out errorCode, out errorMessage);
        }

        /// <summary>Deletes the tax case and the Lohn+Gehalt files it was made from.</summary>
        public static void DeleteTaxCase(IElsterDataServer dataServer, Guid guid)
        {
            ((DataServer)dataServer).DeleteTaxCase(guid.ToString());
        }

        public static void SetStateAndDateDelivered(IElsterDataServer dataServer, Guid guid, StatusIDs state, DateTime dateDelivered)
        {
            ErrorCode errorCode;
            string errorMessage;
            // Two separate writes: the status text from DataTools first, then the date. The
            // invariant culture keeps the digits in the pattern that GetDateDelivered parses back.
            dataServer.SetSingleTaxDataField(guid.ToString(), "Status", DataTools.GetStatusText(state), out errorCode, out errorMessage);
            dataServer.SetSingleTaxDataField(guid.ToString(), "DateDelivered", dateDelivered.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture), out errorCode, out errorMessage);
        }

        /// <summary>The protocol XML; "" when there is none.</summary>
        public static string GetProtocol(IElsterDataServer dataServer, Guid guid)
        {
            return GetField(dataServer, guid, "Protocol");
        }

        /// <summary>The PDF protocol as Base64; "" when there is none.</summary>
        public static string GetPdfProtocol(IElsterDataServer dataServer, Guid guid)
        {
            return GetField(dataServer, guid, "PdfProtocol");
        }

        /// <summary>The tax data (the content of RealData) of the case.</summary>
        public static string GetTaxCaseData(IElsterDataServer dataServer, Guid guid)
        {
            return GetField(dataServer, guid, "Data");
        }

        public static int GetYear(IElsterDataServer dataServer, Guid guid)
        {
            int year;
            // Returns -1 when the field is empty or not an integer: "" gives -1, and "17" gives
            // 17.
            return int.TryParse(GetField(dataServer, guid, "Year"), out year) ? year : -1;
        }

        public static int GetCode(IElsterDataServer dataServer, Guid guid)
        {
            int code;
            return int.TryParse(GetField(dataServer, guid, "Code"), out code) ? code : -1;
        }

        private static string GetField(IElsterDataServer dataServer, Guid guid, string field)
        {
            string value;
            // The GUID is passed in its default hyphenated string form, the same form the setters
            // use.
            dataServer.GetField(guid.ToString(), field, out value);
            return value;
        }
    }
}
