namespace Lannetra.Components.ElsterBsObjectLibrary.PdfGenerator
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using Lannetra.Components.ElsterBsObjectLibrary;
    using Tallatix.Elster.DataServer;
    using Tallatix.Elster.DataServer.Provider;

    /// <summary>
    /// The print form of a kind of case, and the PDF export of a stored case.
    /// </summary>
    public partial class PdfGenerator
    {
        /// <summary>
        /// Writes the PDF of a stored tax case: its kind, dates and every filled-in field, then
        /// its protocol. False when the GUID is invalid or the case has no data.
        /// </summary>
        public bool ExportPdf(string guid, string fileName, TaxType taxType, PrintActionType actionType, IElsterDataServer dataServer)
        {
            Guid id;
            if (!Guid.TryParse(guid, out id))
            {
                return false;
            }

            var data = DataServerProvider.GetTaxCaseData(dataServer, id);
            if (string.IsNullOrEmpty(data))
            {
                return false;
            }

            var date = DataServerProvider.GetDateDeliveredAsString(dataServer, id);
            var lines = new List<string>
            {
                "Vorgang: " + id.ToString("D"),
                string.IsNullOrEmpty(date) ? "Erstellt am: " + FormatDate(DataServerProvider.GetDateSuppliedAsString(dataServer, id)) : "Übermittelt am: " + FormatDate(date),
                "Ausdruck: " + GetActionCaption(actionType),
                string.Empty
            };
            lines.AddRange(GetFieldLines(PreviewObject.Create(data)));

            var protocol = DataServerProvider.GetProtocol(dataServer, id);
            if (!string.IsNullOrEmpty(protocol))
            {
                lines.Add(string.Empty);
                lines.Add("Protokoll");
                lines.AddRange(GetFieldLines(PreviewObject.Create(protocol)));
            }

            WriteTextPdf(fileName, GetTaxTypeCaption(taxType), lines);
            return true;
        }

        /// <summary>
        /// The print form of a kind of case for a year and period: a text file whose first line is
        /// the form's title; further lines would name the only fields to print. It is written to
        /// the temporary forms folder the first time it is asked for.
        /// </summary>
        public static string GetPrintForm(TaxType taxType, int year, int code, PrintActionType actionType)
        {
            var folder = Path.Combine(Path.GetTempPath(), "ElsterFormulare");
            Directory.CreateDirectory(folder);
            var form = Path.Combine(folder, string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}_{3}.txt", (int)taxType, year, code, actionType));
            if (!File.Exists(form))
            {
                File.WriteAllText(form, string.Format(CultureInfo.InvariantCulture, "{0} {1}{2}", GetTaxTypeCaption(taxType), year, Environment.NewLine));
            }

            return form;
        }

        /// <summary>A date of the data server (yyyyMMddHHmmss) as dd.MM.yyyy HH:mm; other text as it is.</summary>
        internal static string FormatDate(string date)
        {
            DateTime parsed;
            return DateTime.TryParseExact(date, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed)
                ? parsed.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture)
                : date;
        }

        internal static string GetActionCaption(PrintActionType actionType)
        {
            return actionType == PrintActionType.Original ? "Original" : "Vorschau";
        }

        internal static string GetTaxTypeCaption(TaxType taxType)
        {
            switch (taxType)
            {
                case TaxType.Ustva:
                    return "Umsatzsteuervoranmeldung";
                case TaxType.Lsta:
                    return "Lohnsteueranmeldung";
                case TaxType.Lstb:
                    return "Lohnsteuerbescheinigung";
                case TaxType.Ustdv:
                    return "Dauerfristverlängerung";
                case TaxType.Zm:
                    return "Zusammenfassende Meldung";
                case TaxType.Ebilanz:
                    return "E-Bilanz";
                case TaxType.Euer:
                    return "Einnahmen-Überschuss-Rechnung";
                case TaxType.Uste:
                    return "Umsatzsteuererklärung";
                case TaxType.GewStVZ:
                    return "Gewerbesteuer-Vorauszahlung";
                default:
                    return taxType.ToString();
            }
        }
    }
}
