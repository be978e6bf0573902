/*
 * Reads stored tax cases and configuration from a SQLite-backed entity store and returns them as
 * XML strings. ReadTaxData resolves a request ("*" or a comma-separated GUID list) into pairs of
 * TaxData and BlobData rows. It hands each pair to ReadSingleTaxDataCaseFromDb, which builds one
 * Steuerdaten element with the GetNewChildNode helpers and serializes it. The pieces are
 * concatenated without a common root element. ReadConfigData opens the same kind of context and
 * transaction scope, then delegates to ReadConfigDataFromDb with the first General row.
 */
using Valvavel.Core.Diagnostics;
using Valvavel.Core.Persistence;
using Valvavel.Core.Persistence.SqlQuery;
using Lannetra.Components.Elster.DbDeclarations;
using Lannetra.Components.Elster.DbUtilities;
using Lannetra.Components.ElsterInterfaces.V2;
using Lannetra.Components.ElsterUtilities;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Lannetra.Components.Elster.DataServer
{
  public partial class DataTools
  {
    #region getMs-DataStores methods

    /// <summary>
    /// Creates a namespace-less element with empty text, used as a container that children are
    /// appended to later.
    /// </summary>
    private static XmlNode GetNewChildNode(ref XmlDocument xmlDoc, string name)
    {
      var xmlNode = xmlDoc.CreateNode(XmlNodeType.Element, name, "");
      xmlNode.InnerText = "";
      return xmlNode;
    }

    private static XmlNode GetNewChildNode(ref XmlDocument xmlDoc, string name, string value)
    {
      var xmlNode = xmlDoc.CreateNode(XmlNodeType.Element, name, "");
      xmlNode.InnerText = value;
      return xmlNode;
    }

    /// <summary>
    /// A null value falls into the else branch, so it is written like false: for Preview, null
    /// becomes "N" just as false does.
    /// </summary>
    private static XmlNode GetNewChildNode(ref XmlDocument xmlDoc, string name, bool? value, string trueToken, string falseToken)
    {
      var xmlNode = xmlDoc.CreateNode(XmlNodeType.Element, name, "");
      if (value == true)
      {
        xmlNode.InnerText = trueToken;
      }
      else
      {
        xmlNode.InnerText = falseToken;
      }
      return xmlNode;
    }

    /// <summary>
    /// Null is treated as false and written as "0"; only true yields "1".
    /// </summary>
    private static XmlNode GetNewChildNode(ref XmlDocument xmlDoc, string name, bool? value)
    {
      var xmlNode = xmlDoc.CreateNode(XmlNodeType.Element, name, "");
      if (value == true)
      {
        xmlNode.InnerText = "1";
      }
      else
      {
        xmlNode.InnerText = "0";
      }
      return xmlNode;
    }

    /// <summary>
    /// A null value is written as "-1", so readers cannot tell a missing value from a stored -1.
    /// "{0:d}" prints the plain integer with no group separators.
    /// </summary>
    private static XmlNode GetNewChildNode(ref XmlDocument xmlDoc, string name, int? value)
    {
      var subNode = xmlDoc.CreateNode(XmlNodeType.Element, name, "");
      var val = -1;
      if (value.HasValue)
      {
        val = value.Value;
      }
      subNode.InnerText = string.Format("{0:d}", val);
      return subNode;
    }

    /// <summary>
    /// Formats like the int? overload, then left-pads to the requested width. For example, Code 42
    /// with '0' and length 8 becomes "00000042". Values already at least length characters long are
    /// left unchanged.
    /// </summary>
    private XmlNode GetNewChildNode(ref XmlDocument xmlDoc, string name, int? value, char leadingFillChar, int length)
    {
      var subNode = xmlDoc.CreateNode(XmlNodeType.Element, name, "");
      var val = -1;
      if (value.HasValue)
      {
        val = value.Value;
      }
      var valueString = string.Format("{0:d}", val);
      FillWithLeadingChars(ref valueString, leadingFillChar, length);
      subNode.InnerText = valueString;
      return subNode;
    }

    /// <summary>
    /// Prepends the fill character until the string reaches length, so a length of zero or less
    /// leaves the value untouched.
    /// </summary>
    private static void FillWithLeadingChars(ref string value, char leadingFillChar, int length)
    {
      if (leadingFillChar.ToString().Length != 1) { return; }
      while (value.Length < length)
      {
        value = leadingFillChar + value;
      }
    }

    /// <summary>
    /// Null, DateTime.MinValue, or a format not handled by the switch all leave the element empty
    /// rather than writing a placeholder date. The formats have no separators: YearMonDay gives 8
    /// digits, YMDhms gives 14 and YMDhmsf gives 17.
    /// </summary>
    private static XmlNode GetNewChildNode(ref XmlDocument xmlDoc, string name, DateTime? value, ElsterDbDeclarations.DateTimeFormat dtForm)
    {
      var xmlNode = xmlDoc.CreateNode(XmlNodeType.Element, name, "");
      xmlNode.InnerText = string.Empty;
      if (value.HasValue && value.Value != DateTime.MinValue)
      {
        switch (dtForm)
        {
          case ElsterDbDeclarations.DateTimeFormat.YearMonDay:
            xmlNode.InnerText = string.Format("{0:yyyyMMdd}", value.Value);
            break;
          case ElsterDbDeclarations.DateTimeFormat.YMDhms:
            xmlNode.InnerText = string.Format("{0:yyyyMMddHHmmss}", value.Value);
            break;
          case ElsterDbDeclarations.DateTimeFormat.YMDhmsf:
            xmlNode.InnerText = string.Format("{0:yyyyMMddHHmmssfff}", value.Value);
            break;
        }
      }
      return xmlNode;
    }

    /// <summary>
    /// Parses the decoded bytes as markup inside a throwaway "Dummy" wrapper and returns only its
    /// first child node. Any further top-level nodes in the markup are dropped. If the markup is
    /// empty, FirstChild is null, which the caller checks. Malformed markup makes the InnerXml
    /// assignment throw an XmlException.
    /// </summary>
    private static XmlNode GetNewNode(ref XmlDocument xmlDoc, byte[] value)
    {
      var xmlNode = xmlDoc.CreateNode(XmlNodeType.Element, "Dummy", "");
      xmlNode.InnerXml = StringUtil.ByteArrayToString(value);
      return xmlNode.FirstChild;
    }

    /// <summary>
    /// Unlike GetNewNode, keeps the entire decoded markup, which may contain several nodes, as the
    /// content of the named element.
    /// </summary>
    private static XmlNode GetNewChildNode(ref XmlDocument xmlDoc, string name, byte[] value)
    {
      var xmlNode = xmlDoc.CreateNode(XmlNodeType.Element, name, "");
      xmlNode.InnerXml = StringUtil.ByteArrayToString(value);
      return xmlNode;
    }

    #endregion

    #region read

    /// <summary>
    /// xmlDataOut is reset first, so an empty request, a request with no matching rows, or an
    /// out-of-memory failure all return an empty string.
    /// </summary>
    private void ReadTaxData(string guidList, ref string xmlDataOut)
    {
      xmlDataOut = string.Empty;

      if (string.IsNullOrEmpty(guidList))
      {
        // keine liste mitgegeben ergo auch kein Ergebnis
        return;
      }

      // Only the whole list is trimmed. Individual entries after splitting keep any surrounding
      // spaces and are compared to the Guid field as they stand.
      guidList = guidList.Trim();

      using (new EntityContextScope(SqLiteEntityContext))
      {
        var taxDataStore = new EntityAccessor<TaxDataEntity>();
        var blobDataStore = new EntityAccessor<BlobDataEntity>();

        try
        {
          var xmlBuilder = new StringBuilder();

          using (var tran = new EntityTransactionScope())
          {
            // alle Datensätze anfordern über '*'
            if (guidList == "*")
            {
              // an diese Stelle werden alle Daten benötigt
              foreach (var taxData in taxDataStore.LoadEntities())
              {
                // A TaxData row without a BlobData row whose TaxDataGuid matches is skipped
                // entirely, so the output holds only complete pairs.
                var queryBlob = new EntityQuery();
                queryBlob.WherePhrase.Terms.AddCompare(BlobDataEntity.Fields.TaxDataGuid, CompareOperator.Equal, taxData.Guid);
                BlobDataEntity blobDataEntity;
                if (!blobDataStore.TryLoadEntity(queryBlob, out blobDataEntity)) continue;
                var xml = string.Empty;
                // den neuen Umweg über die Methode nehmen
                ReadSingleTaxDataCaseFromDb(taxData, blobDataEntity, ref xml);
                // Each case is appended as a separate Steuerdaten element with no enclosing root,
                // so the combined string is an XML fragment rather than a document.
                xmlBuilder.Append(xml);
              }
            }
            else
            {
              // Guids gegeben also einzelne Guids holen
              var tmpGuidList = guidList.Split(new[] { ',' });

              // Duplicate GUIDs in the list are not filtered and produce repeated Steuerdaten
              // elements. An empty entry, such as one from a trailing comma, is looked up like any
              // other value.
              foreach (string guid in tmpGuidList)
              {
                // Abgebildet werden nur vollständige Datensätze aus TaxData und das zugehörige BlobData dazu.
                var queryTaxData = new EntityQuery();
                queryTaxData.WherePhrase.Terms.AddCompare(TaxDataEntity.Fields.Guid, CompareOperator.Equal, guid);
                TaxDataEntity taxDataEntity;

                var queryBlob = new EntityQuery();
                queryBlob.WherePhrase.Terms.AddCompare(BlobDataEntity.Fields.TaxDataGuid, CompareOperator.Equal, guid);
                BlobDataEntity blobDataEntity;
                // Both lookups must succeed; a GUID that has no TaxData row or no BlobData row
                // contributes nothing.
                if (!taxDataStore.TryLoadEntity(queryTaxData, out taxDataEntity)) continue;
                if (!blobDataStore.TryLoadEntity(queryBlob, out blobDataEntity)) continue;
                var xml = string.Empty;
                // den neuen Umweg über die Methode nehmen
                ReadSingleTaxDataCaseFromDb(taxDataEntity, blobDataEntity, ref xml);
                xmlBuilder.Append(xml);
              }
            }
            // Complete is reached only when every case has been read without an exception.
            tran.Complete();
          }

          // Assigned only after the transaction scope closes, so a failure partway through never
          // returns a partial result.
          xmlDataOut = xmlBuilder.ToString();
        }
        catch (OutOfMemoryException)
        {
          // Records the failing method's name, cut to at most 30 characters, in the shared
          // EchoPosition option. The exception is swallowed, so the caller just sees the empty
          // output.
          var echoPosition = string.Format("OutOfMem: {0}", System.Reflection.MethodBase.GetCurrentMethod().Name);
          Lannetra.Components.ElsterUtilities.Options.EchoPosition = echoPosition.Substring(0, Math.Min(30, echoPosition.Length));
        }
      }
    }

    /// <summary>
    /// Builds the Steuerdaten element: GUID, then Verwaltung with its groups, then RealData and an
    /// optional result node. All nodes come from one new XmlDocument. The root is never added to
    /// the document; it is only serialized through OuterXml.
    /// </summary>
    private void ReadSingleTaxDataCaseFromDb(TaxDataEntity taxDataEntity, BlobDataEntity blobDataEntity, ref string xmlDataOut)
    {
      var doc = new XmlDocument();
      var steuerdaten = doc.CreateNode(XmlNodeType.Element, "Steuerdaten", "");

      steuerdaten.AppendChild(GetNewChildNode(ref doc, "GUID", taxDataEntity.Guid));

      var admin = GetNewChildNode(ref doc, "Verwaltung");
      // The creator attribute is always set, even when Creator is null or empty.
      var attrCreator = doc.CreateAttribute("", "creator", null);
      attrCreator.InnerText = taxDataEntity.Creator;
      if (admin.Attributes != null)
      {
        admin.Attributes.SetNamedItem(attrCreator);
        if (!string.IsNullOrEmpty(taxDataEntity.NameSpace1))
        {
          // Declared in the xmlns namespace, so it is written as an xmlns:ns1 namespace
          // declaration on Verwaltung. It is added only when NameSpace1 has text.
          var attrNameSpace1 = doc.CreateAttribute("xmlns:ns1", "http://www.w3.org/2000/xmlns/");
          attrNameSpace1.Value = taxDataEntity.NameSpace1;
          admin.Attributes.Append(attrNameSpace1);
        }
      }
      // Child groups are appended to admin after it is already attached, and the final XML follows
      // the order of the AppendChild calls.
      steuerdaten.AppendChild(admin);

      #region Konfiguration

      var configuration = GetNewChildNode(ref doc, "Konfiguration");
      admin.AppendChild(configuration);
      var pgmName = GetNewChildNode(ref doc, "PgmName", taxDataEntity.PgmName);
      configuration.AppendChild(pgmName);
      var pgmId = GetNewChildNode(ref doc, "PgmID", taxDataEntity.PgmId);
      configuration.AppendChild(pgmId);
      var appTitle = GetNewChildNode(ref doc, "AppTitle", taxDataEntity.AppTitle);
      configuration.AppendChild(appTitle);
      var regPath = GetNewChildNode(ref doc, "RegPath", taxDataEntity.RegPath);
      configuration.AppendChild(regPath);

      #endregion

      #region Parameter
      var parameter = GetNewChildNode(ref doc, "Parameter");
      admin.AppendChild(parameter);
      var testMerker = GetNewChildNode(ref doc, "Testmerker", taxDataEntity.Testmerker);
      parameter.AppendChild(testMerker);
      var preview = GetNewChildNode(ref doc, "Preview", taxDataEntity.Preview, "Y", "N");
      parameter.AppendChild(preview);
      var transferTicket = GetNewChildNode(ref doc, "TransferTicket", taxDataEntity.TransferTicket);
      parameter.AppendChild(transferTicket);
      #endregion

      #region LX_Elsa

      var lxElsa = GetNewChildNode(ref doc, "LX_Elsa");
      admin.AppendChild(lxElsa);
      var firmaId = GetNewChildNode(ref doc, "FirmaId", taxDataEntity.FirmaId);
      lxElsa.AppendChild(firmaId);
      // nur wenn Feld gefüllt schreiben
      if (!string.IsNullOrWhiteSpace(taxDataEntity.CompanyGuid))
      {
        var firmaGuid = GetNewChildNode(ref doc, "FirmaGuid", taxDataEntity.CompanyGuid);
        lxElsa.AppendChild(firmaGuid);
      }
      var firma1 = GetNewChildNode(ref doc, "Firma1", taxDataEntity.Firma1);
      lxElsa.AppendChild(firma1);
      var firma2 = GetNewChildNode(ref doc, "Firma2", taxDataEntity.Firma2);
      lxElsa.AppendChild(firma2);
      var strasse = GetNewChildNode(ref doc, "Strasse", taxDataEntity.Strasse);
      lxElsa.AppendChild(strasse);
      var plz = GetNewChildNode(ref doc, "Plz", taxDataEntity.Plz);
      lxElsa.AppendChild(plz);
      var ort = GetNewChildNode(ref doc, "Ort", taxDataEntity.Ort);
      lxElsa.AppendChild(ort);
      var tel = GetNewChildNode(ref doc, "Tel", taxDataEntity.Tel);
      lxElsa.AppendChild(tel);
      var email = GetNewChildNode(ref doc, "Email", taxDataEntity.Email);
      lxElsa.AppendChild(email);
      var web = GetNewChildNode(ref doc, "Web", taxDataEntity.Web);
      lxElsa.AppendChild(web);
      var faName = GetNewChildNode(ref doc, "FaName", taxDataEntity.FaName);
      lxElsa.AppendChild(faName);
      var faStrasse = GetNewChildNode(ref doc, "FaStrasse", taxDataEntity.FaStrasse);
      lxElsa.AppendChild(faStrasse);
      var faPlz = GetNewChildNode(ref doc, "FaPlz", taxDataEntity.FaPlz);
      lxElsa.AppendChild(faPlz);
      var faOrt = GetNewChildNode(ref doc, "FaOrt", taxDataEntity.FaOrt);
      lxElsa.AppendChild(faOrt);
      var steuerNr = GetNewChildNode(ref doc, "SteuerNr", taxDataEntity.SteuerNr);
      lxElsa.AppendChild(steuerNr);
      // BundesLand, VonMonat, BisMonat, Year and Code are read through .Value. A row with any of
      // them null makes .Value throw InvalidOperationException, which ReadTaxData does not catch.
      var bundesLand = GetNewChildNode(ref doc, "BundesLand", (int)taxDataEntity.BundesLand.Value);
      lxElsa.AppendChild(bundesLand);
      var datWVonJahr = GetNewChildNode(ref doc, "DatWVonJahr", taxDataEntity.DatWVonJahr, ElsterDbDeclarations.DateTimeFormat.YearMonDay);
      lxElsa.AppendChild(datWVonJahr);
      var datWBisJahr = GetNewChildNode(ref doc, "DatWBisJahr", taxDataEntity.DatWBisJahr, ElsterDbDeclarations.DateTimeFormat.YearMonDay);
      lxElsa.AppendChild(datWBisJahr);
      // The element name DatEndElsA is filled from the DatEndElsSend property.
      var datEndElsA = GetNewChildNode(ref doc, "DatEndElsA", taxDataEntity.DatEndElsSend, ElsterDbDeclarations.DateTimeFormat.YearMonDay);
      lxElsa.AppendChild(datEndElsA);
      var vonMonat = GetNewChildNode(ref doc, "VonMonat", (int)taxDataEntity.VonMonat.Value);
      lxElsa.AppendChild(vonMonat);
      var bisMonat = GetNewChildNode(ref doc, "BisMonat", (int)taxDataEntity.BisMonat.Value);
      lxElsa.AppendChild(bisMonat);
      var dateAbrech = GetNewChildNode(ref doc, "DateAbrech", taxDataEntity.DateAbrech, ElsterDbDeclarations.DateTimeFormat.YMDhms);
      lxElsa.AppendChild(dateAbrech);
      var isKorrektur = GetNewChildNode(ref doc, "IsKorrektur", taxDataEntity.IsKorrektur);
      lxElsa.AppendChild(isKorrektur);
      var getKz39 = GetNewChildNode(ref doc, "GetKz39", taxDataEntity.IsKennz39ToSend);
      lxElsa.AppendChild(getKz39);
      #endregion

      #region IF_Vars

      var ifVars = GetNewChildNode(ref doc, "IF_Vars");
      admin.AppendChild(ifVars);
      var datenLiefTH = GetNewChildNode(ref doc, "DatenLiefTH", taxDataEntity.DatLiefTransfHead);
      ifVars.AppendChild(datenLiefTH);
      var datenLiefNDH = GetNewChildNode(ref doc, "DatenLiefNDH", taxDataEntity.DatLiefNuDaHead);
      ifVars.AppendChild(datenLiefNDH);
      var ifSenderName = GetNewChildNode(ref doc, "IFSenderName", taxDataEntity.DatLiefName);
      ifVars.AppendChild(ifSenderName);
      var ifSenderStrasse = GetNewChildNode(ref doc, "IFSenderStrasse", taxDataEntity.DatLiefStrasse);
      ifVars.AppendChild(ifSenderStrasse);
      var ifSenderPlz = GetNewChildNode(ref doc, "IFSenderPlz", taxDataEntity.DatLiefPlz);
      ifVars.AppendChild(ifSenderPlz);
      var ifSenderOrt = GetNewChildNode(ref doc, "IFSenderOrt", taxDataEntity.DatLiefOrt);
      ifVars.AppendChild(ifSenderOrt);
      var ifSenderTel = GetNewChildNode(ref doc, "IFSenderTel", taxDataEntity.DatLiefTel);
      ifVars.AppendChild(ifSenderTel);
      var ifSenderEmail = GetNewChildNode(ref doc, "IFSenderEmail", taxDataEntity.DatLiefEmail);
      ifVars.AppendChild(ifSenderEmail);

      // Both values default to -1 when Zeitraum is null. For a value in none of the ranges, the
      // choice is written as stored while the kind stays -1.
      var ifZeitRaumArt = -1;
      var ifZeitaRaumWahl = -1;
      if (taxDataEntity.Zeitraum.HasValue)
      {
        ifZeitaRaumWahl = (int)taxDataEntity.Zeitraum.Value;
        // The checks run in sequence. 1 to 12 means a month, 41 to 44 means a quarter, and 19
        // means a year; 0 also means a year but only for TaxType "UStDV". For example, Zeitraum 42
        // gives the Quarter kind and choice 42. Zeitraum 0 with another tax type gives kind -1 and
        // choice 0.
        if ((1 <= ifZeitaRaumWahl) && (ifZeitaRaumWahl <= 12))
        {
          ifZeitRaumArt = (int)ElsterDbDeclarations.PeriodType.Month;
        }
        if ((41 <= ifZeitaRaumWahl) && (ifZeitaRaumWahl <= 44))
        {
          ifZeitRaumArt = (int)ElsterDbDeclarations.PeriodType.Quarter; // Kalendervierteljahr
        }
        if (ifZeitaRaumWahl == 19 || (ifZeitaRaumWahl == 0 && taxDataEntity.TaxType == "UStDV"))
        {
          ifZeitRaumArt = (int)ElsterDbDeclarations.PeriodType.Year; // Jahr
        }
      }
      var ifZeitRaumARtnew = GetNewChildNode(ref doc, "IFZeitraumArt", ifZeitRaumArt);
      ifVars.AppendChild(ifZeitRaumARtnew);
      var ifZeitRaumWahlnew = GetNewChildNode(ref doc, "IFZeitraumWahl", ifZeitaRaumWahl);
      ifVars.AppendChild(ifZeitRaumWahlnew);
      #endregion

      #region korbinfo

      var korbinfo = GetNewChildNode(ref doc, "KorbInfo");
      admin.AppendChild(korbinfo);

      var ident = GetNewChildNode(ref doc, "Ident", taxDataEntity.Ident);
      korbinfo.AppendChild(ident);
      var status = GetNewChildNode(ref doc, "Status", taxDataEntity.Status);
      korbinfo.AppendChild(status);
      var sendAfter = GetNewChildNode(ref doc, "SendAfter", taxDataEntity.SendAfterGuid);
      korbinfo.AppendChild(sendAfter);
      var dateSupplied = GetNewChildNode(ref doc, "DateSupplied", taxDataEntity.DateSupplied, ElsterDbDeclarations.DateTimeFormat.YMDhms);
      korbinfo.AppendChild(dateSupplied);
      var dateDelivered = GetNewChildNode(ref doc, "DateDelivered", taxDataEntity.DateDelivered, ElsterDbDeclarations.DateTimeFormat.YMDhms);
      korbinfo.AppendChild(dateDelivered);
      var userIdAuthor = GetNewChildNode(ref doc, "UserIDAuthor", taxDataEntity.UserIdAuthor);
      korbinfo.AppendChild(userIdAuthor);
      var userIdSender = GetNewChildNode(ref doc, "UserIDSender", taxDataEntity.UserIdSender);
      korbinfo.AppendChild(userIdSender);
      var materialnummer = GetNewChildNode(ref doc, "Materialnummer", taxDataEntity.Materialnummer);
      // Materialnummer is appended to the Konfiguration group created earlier, not to KorbInfo, so
      // it appears after RegPath in the output.
      configuration.AppendChild(materialnummer);
      var producerTest = GetNewChildNode(ref doc, "ProducerTest", taxDataEntity.IsProducerTest);
      korbinfo.AppendChild(producerTest);
      var test = GetNewChildNode(ref doc, "Test", taxDataEntity.IsTest);
      korbinfo.AppendChild(test);
      var repetition = GetNewChildNode(ref doc, "Repetition", taxDataEntity.IsRepetition);
      korbinfo.AppendChild(repetition);
      var correction = GetNewChildNode(ref doc, "Correction", taxDataEntity.IsCorrection);
      korbinfo.AppendChild(correction);
      var indicateAsSended = GetNewChildNode(ref doc, "IndicateAsSended", taxDataEntity.IsToAssignAsSended);
      korbinfo.AppendChild(indicateAsSended);
      var transferRefund = GetNewChildNode(ref doc, "TransferRefund", taxDataEntity.IsTransferRefund);
      korbinfo.AppendChild(transferRefund);
      var recallDirectoryDebitAuth = GetNewChildNode(ref doc, "RecallDirectoryDebitAuth", taxDataEntity.IsRecallDebtOrder);
      korbinfo.AppendChild(recallDirectoryDebitAuth);
      var taxType = GetNewChildNode(ref doc, "TaxType", taxDataEntity.TaxType);
      korbinfo.AppendChild(taxType);
      var year = GetNewChildNode(ref doc, "Year", (int)taxDataEntity.Year.Value);
      korbinfo.AppendChild(year);
      // Padded to eight characters with leading zeros, for example 12345 becomes "00012345".
      var code = GetNewChildNode(ref doc, "Code", (int)taxDataEntity.Code.Value, '0', 8);
      korbinfo.AppendChild(code);

      #endregion

      #region SendungsLieferant
      // The child names Strasse, Plz, Ort, Tel, Email and Web repeat names used under LX_Elsa.
      // Their parent element is the only thing that tells them apart.
      var sendungsLieferant = GetNewChildNode(ref doc, "SendungsLieferant");
      admin.AppendChild(sendungsLieferant);
      var name = GetNewChildNode(ref doc, "Name", taxDataEntity.DatSendName);
      sendungsLieferant.AppendChild(name);
      var datSendStrasse = GetNewChildNode(ref doc, "Strasse", taxDataEntity.DatSendStrasse);
      sendungsLieferant.AppendChild(datSendStrasse);
      var datSendPlz = GetNewChildNode(ref doc, "Plz", taxDataEntity.DatSendPlz);
      sendungsLieferant.AppendChild(datSendPlz);
      var datSendOrt = GetNewChildNode(ref doc, "Ort", taxDataEntity.DatSendOrt);
      sendungsLieferant.AppendChild(datSendOrt);
      var datSendTel = GetNewChildNode(ref doc, "Tel", taxDataEntity.DatSendTel);
      sendungsLieferant.AppendChild(datSendTel);
      var datSendEmail = GetNewChildNode(ref doc, "Email", taxDataEntity.DatSendEmail);
      sendungsLieferant.AppendChild(datSendEmail);
      var datSendWeb = GetNewChildNode(ref doc, "Web", taxDataEntity.DatSendWeb);
      sendungsLieferant.AppendChild(datSendWeb);

      #endregion

      // The blob's Data bytes are inserted as markup, not as escaped text, so they must decode to
      // well-formed XML content.
      var data = GetNewChildNode(ref doc, "RealData", blobDataEntity.Data);
      steuerdaten.AppendChild(data);

      // Only the first top-level node of Result is kept. AppendChild moves it out of the temporary
      // Dummy wrapper into Steuerdaten, and an empty Result adds nothing.
      var result = GetNewNode(ref doc, blobDataEntity.Result);
      if (result != null)
      {
        steuerdaten.AppendChild(result);
      }

      xmlDataOut = steuerdaten.OuterXml;
    }

    /// <summary>
    /// Reads the config data from the database.
    /// </summary>
    private void ReadConfigData(ref string xmlDataOut)
    {
      // All entity accessors below work inside this context scope, so they must be created within
      // the using block.
      using (new EntityContextScope(SqLiteEntityContext))
      {
        var generalStore = new EntityAccessor<GeneralEntity>();
        var generalEntities = generalStore.LoadEntities();

        var sendCasesStore = new EntityAccessor<SendCasesEntity>();

        var certificatesStore = new EntityAccessor<CertificatesEntity>();

        using (var tran = new EntityTransactionScope())
        {
          // Only the first General row is used when several exist. With none, an entity from New()
          // is passed instead, which assumes New() does not save it, so the XML is built from its
          // initial values.
          if (generalEntities.Count >= 1)
          {
            ReadConfigDataFromDb(generalEntities[0], sendCasesStore, certificatesStore, ref xmlDataOut);
          }
          else
          {
            ReadConfigDataFromDb(generalStore.New(), sendCasesStore, certificatesStore, ref xmlDataOut);
          }
          tran.Complete();
        }
        // The loaded list is cleared after the transaction scope has ended, so
        // ReadConfigDataFromDb must not keep it for later use.
        generalEntities.Clear();
      }
    }

    #endregion

  }
}
