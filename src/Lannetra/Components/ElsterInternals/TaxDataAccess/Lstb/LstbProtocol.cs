using System;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Lannetra.Components.ElsterInternals.TaxDataAccess.Lstb
{
  /// <summary>What the ELSTER protocol of a wage tax certificate (LStB) says about the sending.</summary>
  public enum LstbProtocolState
  {
    /// <summary>The transfer itself failed (return code of the TransferHeader not 0).</summary>
    DataTransferError,

    /// <summary>Every certificate was rejected.</summary>
    SendError,

    /// <summary>Every certificate was accepted.</summary>
    Accepted,

    /// <summary>Some certificates were accepted, others rejected.</summary>
    AcceptedWithError
  }

  /// <summary>
  /// The protocol (server answer) of an LStB sending: an ELSTER XML document with the return code
  /// TransferHeader/RC/Rueckgabe/Code and, per data block, NutzdatenHeader/RC/Rueckgabe/Code;
  /// rule errors (FehlerRegelpruefung) count as rejected data.
  /// </summary>
  public class LstbProtocol
  {
    private LstbProtocol(LstbProtocolState state)
    {
      State = state;
    }

    public LstbProtocolState State { get; }

    /// <summary>Reads the protocol; null when the document has no TransferHeader return code (no answer yet).</summary>
    /// <exception cref="XmlException">The text is not an ELSTER XML document.</exception>
    public static LstbProtocol Parse(string protocolXml)
    {
      var document = new XmlDocument();
      document.LoadXml(protocolXml);
      if (document.DocumentElement.LocalName != "Elster")
      {
        throw new XmlException("Das Protokoll ist kein ELSTER-Dokument: " + document.DocumentElement.LocalName);
      }

      var transferCode = ReturnCode(document.SelectSingleNode("//*[local-name()='TransferHeader']"));
      if (transferCode == null) return null;
      if (transferCode != 0) return new LstbProtocol(LstbProtocolState.DataTransferError);

      // Without data block headers, rule errors tell a rejected sending from an accepted one.
      var blockCodes = document.SelectNodes("//*[local-name()='NutzdatenHeader']").Cast<XmlNode>().Select(ReturnCode).Where(c => c.HasValue).ToList();
      if (blockCodes.Count == 0)
      {
        blockCodes.Add(document.SelectNodes("//*[local-name()='FehlerRegelpruefung']").Count == 0 ? 0 : 1);
      }

      var accepted = blockCodes.Count(c => c == 0);
      if (accepted == blockCodes.Count) return new LstbProtocol(LstbProtocolState.Accepted);
      return new LstbProtocol(accepted == 0 ? LstbProtocolState.SendError : LstbProtocolState.AcceptedWithError);
    }

    private static long? ReturnCode(XmlNode header)
    {
      var code = header?.SelectSingleNode("*[local-name()='RC']/*[local-name()='Rueckgabe']/*[local-name()='Code']");
      long value;
      if (code == null || !long.TryParse(code.InnerText.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) return null;
      return value;
    }
  }
}
