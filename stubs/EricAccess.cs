// Stand-in for ERiC, the tax authority's native library, and the ELSTER server behind it:
// plausibility check and sending of ELSTER XML (Lannetra.Components.ElsterAccess). The answers
// are computed from the XML it gets: well-formedness, the elements the tax office needs, and a
// transfer ticket derived from the data. A signed sending first opens its certificate with the PIN.
namespace Lannetra.Components.ElsterAccess
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml;
    using Lannetra.Components.Elster.TransmissionInterfaces.Exceptions;
    using Lannetra.Components.ElsterInterfaces.V2;
    using Lannetra.Components.EricWrapper;

    /// <summary>An opened ERiC instance.</summary>
    public sealed class EricAccess : IDisposable
    {
        internal bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    /// <summary>The operations ERiC carries out on ELSTER XML.</summary>
    public class ElsterExecuteOperation
    {
        /// <summary>The data is no well-formed XML.</summary>
        public const int XmlParseError = 610101200;

        /// <summary>The data breaks one or more rules of the plausibility check.</summary>
        public const int PlausibilityError = 610001002;

        /// <summary>The certificate cannot sign: no file, a wrong PIN, expired, or its stick is not connected.</summary>
        public const int CertificateError = 610201200;

        private const string SchemeElsterV11 = "http://www.elster.de/elsterxml/schema/v11";

        private readonly EricAccess _access;

        public ElsterExecuteOperation(EricAccess access)
        {
            _access = access ?? throw new ArgumentNullException(nameof(access));
        }

        /// <summary>Checks the ELSTER XML as the tax office would, sending nothing.</summary>
        public IProcessResult ElsterValidate(string data)
        {
            CheckOpen();
            return Check(data);
        }

        /// <summary>
        /// Signs with the certificate and its PIN (none: unsigned), checks and sends the ELSTER XML.
        /// Accepted data gets a transfer ticket derived from the data; the server's answer lists the
        /// ticket or the failed rules. A certificate that cannot sign sends nothing.
        /// </summary>
        public IProcessResult ElsterSend(string data, Certificate certificate)
        {
            CheckOpen();
            var signingError = certificate == null ? null : SigningError(certificate);
            var result = signingError == null ? Check(data) : new ProcessResult { ServerResult = new EricBearbeiteVorgang(), ErrorCode = CertificateError, ErrorText = signingError };
            if (result.ErrorCode == 0)
            {
                using (var sha = SHA256.Create())
                {
                    var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(data));
                    // In this stub the ticket is "et" followed by the first 8 bytes of the data's
                    // SHA-256 as 16 hex digits, so the same data always gets the same ticket. The
                    // ELSTER server issues its own ticket for each transfer.
                    result.TransferTicket = "et" + string.Concat(hash.Take(8).Select(b => b.ToString("x2", CultureInfo.InvariantCulture)));
                }
            }

            result.ServerAnswer = Answer(result);
            return result;
        }

        private void CheckOpen()
        {
            if (_access.IsDisposed)
            {
                throw new ObjectDisposedException(nameof(EricAccess));
            }
        }

        /// <summary>Why the certificate cannot sign; null when it can.</summary>
        private static string SigningError(Certificate certificate)
        {
            try
            {
                using (var keyStore = new KeyStoreHandler(certificate))
                {
                    if (!keyStore.Credentials.PinIsValid)
                    {
                        return "PIN falsch.";
                    }

                    var validTo = keyStore.Credentials.Properties.ValidTo;
                    return validTo < DateTime.Now ? string.Format(CultureInfo.CurrentCulture, "Das Zertifikat ist am {0:d} abgelaufen.", validTo) : null;
                }
            }
            catch (TransmissionException ex)
            {
                return ex.Message;
            }
        }

        private static ProcessResult Check(string data)
        {
            var details = new EricBearbeiteVorgang();
            var result = new ProcessResult { ServerResult = details };
            var doc = new XmlDocument();
            try
            {
                doc.LoadXml(data ?? string.Empty);
            }
            catch (XmlException ex)
            {
                result.ErrorCode = XmlParseError;
                result.ErrorText = "Die Daten sind kein wohlgeformtes XML: " + ex.Message;
                details.Add(new FehlerRegelpruefung("XML", ex.Message));
                return result;
            }

            foreach (var error in Rules(doc.DocumentElement))
            {
                details.Add(error);
            }

            if (details.Count > 0)
            {
                result.ErrorCode = PlausibilityError;
                result.ErrorText = string.Format(CultureInfo.InvariantCulture, "Die Plausibilitätsprüfung hat {0} Fehler gefunden.", details.Count);
            }

            return result;
        }

        /// <summary>The rules of the check: required elements and the form of key values.</summary>
        private static IEnumerable<FehlerRegelpruefung> Rules(XmlElement root)
        {
            if (root.LocalName != "Elster")
            {
                yield return Missing("Elster");
                yield break;
            }

            var header = Child(root, "TransferHeader");
            var verfahren = Text(header, "Verfahren");
            var datenArt = Text(header, "DatenArt");
            if (verfahren == null)
            {
                yield return Missing("TransferHeader/Verfahren");
            }

            if (datenArt == null)
            {
                yield return Missing("TransferHeader/DatenArt");
            }

            if (Text(header, "DatenLieferant") == null)
            {
                yield return Missing("TransferHeader/DatenLieferant");
            }

            var block = Child(Child(root, "DatenTeil"), "Nutzdatenblock");
            var empfaenger = Text(Child(block, "NutzdatenHeader"), "Empfaenger");
            if (empfaenger == null)
            {
                yield return Missing("NutzdatenHeader/Empfaenger");
            }
            else if (!IsDigits(empfaenger, 4))
            {
                yield return new FehlerRegelpruefung("Empfaenger", "Der Empfänger muss die vierstellige Finanzamtsnummer sein: '" + empfaenger + "'.");
            }

            var nutzdaten = Child(block, "Nutzdaten");
            if (nutzdaten == null || !nutzdaten.HasChildNodes)
            {
                yield return Missing("Nutzdaten");
                yield break;
            }

            // In this stub only UStVA, LStA and UStDV get checks of their payload; any other
            // DatenArt passes those checks once Nutzdaten has child nodes. ERiC checks every kind
            // of data against its schemas and rules.
            if (datenArt == "UStVA" || datenArt == "LStA" || datenArt == "UStDV")
            {
                foreach (var error in AnmeldungssteuernRules(nutzdaten, datenArt))
                {
                    yield return error;
                }
            }
        }

        private static IEnumerable<FehlerRegelpruefung> AnmeldungssteuernRules(XmlElement nutzdaten, string datenArt)
        {
            var anmeldung = Child(nutzdaten, "Anmeldungssteuern");
            if (anmeldung == null)
            {
                yield return Missing("Anmeldungssteuern");
                yield break;
            }

            var lieferant = Child(anmeldung, "DatenLieferant");
            foreach (var name in new[] { "Name", "Strasse", "PLZ", "Ort" })
            {
                if (Text(lieferant, name) == null)
                {
                    yield return Missing("DatenLieferant/" + name);
                }
            }

            var plz = Text(lieferant, "PLZ");
            if (plz != null && !IsDigits(plz, 5))
            {
                yield return new FehlerRegelpruefung("DatenLieferant/PLZ", "Die Postleitzahl muss fünfstellig sein: '" + plz + "'.");
            }

            if (Text(anmeldung, "Erstellungsdatum") == null)
            {
                yield return Missing("Erstellungsdatum");
            }

            var fall = Child(anmeldung, "Steuerfall")?.ChildNodes.OfType<XmlElement>().FirstOrDefault();
            if (fall == null)
            {
                yield return Missing("Steuerfall");
                yield break;
            }

            var jahr = Text(fall, "Jahr");
            if (jahr == null)
            {
                yield return Missing(fall.LocalName + "/Jahr");
            }
            else if (!IsDigits(jahr, 4))
            {
                yield return new FehlerRegelpruefung(fall.LocalName + "/Jahr", "Das Jahr muss vierstellig sein: '" + jahr + "'.");
            }

            if (datenArt != "UStDV")
            {
                var zeitraum = Text(fall, "Zeitraum");
                int value;
                if (zeitraum == null)
                {
                    yield return Missing(fall.LocalName + "/Zeitraum");
                }
                else if (!int.TryParse(zeitraum, NumberStyles.None, CultureInfo.InvariantCulture, out value)
                         || !((value >= 1 && value <= 12) || (value >= 41 && value <= 44)))
                {
                    yield return new FehlerRegelpruefung(fall.LocalName + "/Zeitraum", "Der Zeitraum muss ein Monat (01-12) oder ein Quartal (41-44) sein: '" + zeitraum + "'.");
                }
            }

            var steuernummer = Text(fall, "Steuernummer");
            if (steuernummer == null)
            {
                yield return Missing(fall.LocalName + "/Steuernummer");
            }
            else if (!IsDigits(steuernummer, 13))
            {
                yield return new FehlerRegelpruefung(fall.LocalName + "/Steuernummer", "Die Steuernummer muss 13 Ziffern im ELSTER-Format haben: '" + steuernummer + "'.");
            }
        }

        private static FehlerRegelpruefung Missing(string path)
        {
            return new FehlerRegelpruefung(path, "Das Element '" + path + "' fehlt oder ist leer.");
        }

        private static XmlElement Child(XmlElement parent, string localName)
        {
            return parent?.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == localName);
        }

        /// <summary>The trimmed text of a child element; null when it is missing or empty.</summary>
        private static string Text(XmlElement parent, string localName)
        {
            var text = Child(parent, localName)?.InnerText.Trim();
            return string.IsNullOrEmpty(text) ? null : text;
        }

        private static bool IsDigits(string text, int length)
        {
            return text.Length == length && text.All(c => c >= '0' && c <= '9');
        }

        /// <summary>The ELSTER server's answer to a sending.</summary>
        private static string Answer(ProcessResult result)
        {
            var doc = new XmlDocument();
            var elster = doc.AppendChild(doc.CreateElement("Elster", SchemeElsterV11));
            var header = elster.AppendChild(doc.CreateElement("TransferHeader", SchemeElsterV11));
            header.AppendChild(doc.CreateElement("TransferTicket", SchemeElsterV11)).InnerText = result.TransferTicket;
            var rueckgabe = header.AppendChild(doc.CreateElement("RC", SchemeElsterV11)).AppendChild(doc.CreateElement("Rueckgabe", SchemeElsterV11));
            rueckgabe.AppendChild(doc.CreateElement("Code", SchemeElsterV11)).InnerText = result.ErrorCode.ToString(CultureInfo.InvariantCulture);
            rueckgabe.AppendChild(doc.CreateElement("Text", SchemeElsterV11)).InnerText =
                result.ErrorCode == 0 ? "Die Daten wurden erfolgreich angenommen." : result.ErrorText;
            var details = (EricBearbeiteVorgang)result.ServerResult;
            foreach (IFehlerRegelpruefungTyp item in (object[])details.Items())
            {
                var fehler = elster.AppendChild(doc.CreateElement("FehlerRegelpruefung", SchemeElsterV11));
                fehler.AppendChild(doc.CreateElement("FachlicheFehlerId", SchemeElsterV11)).InnerText = item.FachlicheFehlerId;
                fehler.AppendChild(doc.CreateElement("Text", SchemeElsterV11)).InnerText = item.Text;
            }

            return doc.OuterXml;
        }
    }
}
