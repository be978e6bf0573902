using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Lannetra.Components.Elster.DbDeclarations;
using Valvavel.Core.Persistence;

namespace Lannetra.Components.Elster.DataServer
{
  /// <summary>The data server on the Magpie database (ELSTER 2.x).</summary>
  [ComVisible(true)]
  public interface IDataServer : IDisposable
  {
    /// <summary>The cases of a status and tax type (companyId empty or "*" for all companies) as a GUID list XML.</summary>
    void GetGuidListWithStatusAndTaxType(ElsterDbDeclarations.StatusIDs status, ElsterDbDeclarations.TaxType taxType, string companyId, out string guidList, out int count);

    /// <summary>The cases of a tax type (companyId empty or "*" for all companies) as a GUID list XML.</summary>
    void GetGuidListWithTaxType(ElsterDbDeclarations.TaxType taxType, string companyId, out string guidList, out int count);

    /// <summary>GetConfig: the configuration (root ElsterDaten); TaxData: the cases of a GUID list ("*" for all).</summary>
    void GetData(ElsterDbDeclarations.DataProviderActionType action, string guidList, out string errorMessage, string dataIn, out string data);

    /// <summary>SetConfig: stores a configuration; TaxData: writes the Steuerdaten of the XML, guidListOut their GUIDs.</summary>
    void SetData(ElsterDbDeclarations.DataProviderActionType action, string guidList, out string guidListOut, string dataIn, string xmlData, out int errorCode, out string errorMessage);

    IEntityContext GetEntityContextScope();

    IList<GeneralEntity> GetGeneralList();
  }
}
