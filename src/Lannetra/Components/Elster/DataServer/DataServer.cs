/*
 * Adapts DataTools to IDataServer for one database file by forwarding each call and reshaping what
 * comes back. GUID lists arrive from DataTools as comma-separated text and are turned into
 * GuidList XML, and read data is wrapped in an ElsterDaten element. Write errors raised as
 * ElsterException are returned as a code and message instead of propagating. GetEntityContextScope
 * hands out the same context DataTools uses, so callers can run their own entity queries on this
 * database, and Dispose releases the DataTools whose entry points check for disposal before
 * working.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Lannetra.Components.Elster.DbDeclarations;
using Lannetra.Components.ElsterUtilities;
using Valvavel.Core.Persistence;

namespace Lannetra.Components.Elster.DataServer
{
  /// <summary>The data server on one Magpie database file, over DataTools.</summary>
  public sealed class DataServer : IDataServer
  {
    private readonly DataTools _dataTools;

    public DataServer(string databaseFile)
    {
      _dataTools = new DataTools(databaseFile);
    }

    public void GetGuidListWithStatusAndTaxType(ElsterDbDeclarations.StatusIDs status, ElsterDbDeclarations.TaxType taxType, string companyId, out string guidList, out int count)
    {
      // csv starts empty because DataTools receives it by ref; whatever it leaves there becomes
      // the XML list below.
      string csv = string.Empty;
      count = 0;
      _dataTools.ExecGetGuidListWithStatusAndTaxType(status, taxType, companyId, ref csv, ref count);
      guidList = ToGuidListXml(csv);
    }

    public void GetGuidListWithTaxType(ElsterDbDeclarations.TaxType taxType, string companyId, out string guidList, out int count)
    {
      string csv = string.Empty;
      count = 0;
      _dataTools.ExecGetGuidListWithTaxType(taxType, companyId, ref csv, ref count);
      guidList = ToGuidListXml(csv);
    }

    public void GetData(ElsterDbDeclarations.DataProviderActionType action, string guidList, out string errorMessage, string dataIn, out string data)
    {
      errorMessage = string.Empty;
      data = string.Empty;
      // Only GetConfig and TaxData are read actions here; SetConfig or any other value throws.
      switch (action)
      {
        case ElsterDbDeclarations.DataProviderActionType.GetConfig:
          _dataTools.ExecGetConfig(ref data);
          break;
        case ElsterDbDeclarations.DataProviderActionType.TaxData:
          _dataTools.ExecGetTaxData(guidList, ref data);
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(action), action, null);
      }

      // The wrap is applied to every handled action, so a read that yields nothing still returns
      // an empty ElsterDaten element.
      data = $"<ElsterDaten>{data}</ElsterDaten>";
    }

    public void SetData(ElsterDbDeclarations.DataProviderActionType action, string guidList, out string guidListOut, string dataIn, string xmlData, out int errorCode, out string errorMessage)
    {
      guidListOut = string.Empty;
      errorCode = 0;
      errorMessage = string.Empty;
      // The ArgumentOutOfRangeException for an unknown action is not an ElsterException, so it
      // leaves the method; errorCode and errorMessage stay 0 and empty on success.
      try
      {
        switch (action)
        {
          case ElsterDbDeclarations.DataProviderActionType.SetConfig:
            _dataTools.ExecSetConfig(xmlData);
            break;
          case ElsterDbDeclarations.DataProviderActionType.TaxData:
            _dataTools.ExecSetTaxData(xmlData, ref guidListOut);
            break;
          default:
            throw new ArgumentOutOfRangeException(nameof(action), action, null);
        }
      }
      catch (ElsterException exc)
      {
        errorCode = exc.ErrorCode;
        errorMessage = exc.Message;
      }
    }

    public IEntityContext GetEntityContextScope()
    {
      return _dataTools.SqLiteEntityContext;
    }

    public IList<GeneralEntity> GetGeneralList()
    {
      return _dataTools.ExecGetGeneralList();
    }

    public void Dispose()
    {
      _dataTools.Dispose();
    }

    /// <summary>A comma-separated GUID list as the XML the callers read: GuidList with one GUID element each.</summary>
    private static string ToGuidListXml(string csv)
    {
      // Empty pieces are dropped, so "a,,b" gives two GUID elements and null or "" gives an empty
      // GuidList; Escape keeps characters such as & or < from breaking the XML.
      var guids = (csv ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
      return "<GuidList>" + string.Concat(guids.Select(guid => $"<GUID>{SecurityElement.Escape(guid)}</GUID>")) + "</GuidList>";
    }
  }
}
