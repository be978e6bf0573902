using System;
using System.Xml;
using Lannetra.Components.ElsterInternals.TaxDataAccess.Lstb;

namespace Tallatix.Elster.DataServer.LstbStateError
{
  /// <summary>
  /// Reads the protocol of an LStB case and puts a state into the database that the protocol
  /// contradicts. A protocol that cannot be read is corrupted; an empty one or one without a
  /// return code is not given yet.
  /// </summary>
  public class LstbProtocolStateRepairer
  {
    private LstbProtocolStateRepairer()
    {
    }

    public LstbProtocol Protocol { get; private set; }

    public bool ProtocolIsCorrupted { get; private set; }

    public bool ProtocolIsGivenAndValid => Protocol != null;

    public static LstbProtocolStateRepairer Create(string protocolXml)
    {
      var repairer = new LstbProtocolStateRepairer();
      if (string.IsNullOrWhiteSpace(protocolXml)) return repairer;
      try
      {
        repairer.Protocol = LstbProtocol.Parse(protocolXml);
      }
      catch (XmlException)
      {
        repairer.ProtocolIsCorrupted = true;
      }
      return repairer;
    }

    /// <summary>Writes the state to the case, keeping its delivery date.</summary>
    public void RepairDatabaseState(IElsterDataServer dataServer, Guid guid, StatusIDs state)
    {
      ErrorCode errorCode;
      string errorMessage;
      dataServer.SetSingleTaxDataField(guid.ToString(), "Status", DataTools.GetStatusText(state), out errorCode, out errorMessage);
    }
  }
}
