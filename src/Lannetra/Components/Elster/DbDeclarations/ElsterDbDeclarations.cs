using System;
using System.IO;

namespace Lannetra.Components.Elster.DbDeclarations
{
  /// <summary>Enums and paths of the ELSTER databases.</summary>
  public static class ElsterDbDeclarations
  {
    /// <summary>Status of a tax case; the text stored in TaxData.Status is the member's name.</summary>
    public enum StatusIDs
    {
      Delayed,
      Protocol,
    }

    /// <summary>Tax type of a case; the text stored in TaxData.TaxType comes from DataTools.GetTaxTypeAsString.</summary>
    public enum TaxType
    {
      ElsterLohnsteuer,
      ElsterKappKSt1,
      ElsterKappKSt21,
      ElsterKappKSt6,
      ElsterKappKSt8,
    }

    /// <summary>Kind of the period chosen in IF_Vars/IFZeitraumArt.</summary>
    public enum PeriodType
    {
      Month,
      Quarter,
      Year,
      Other,
    }

    public enum DateTimeFormat
    {
      YearMonDay,
      YMDhms,
      YMDhmsf,
    }

    public enum DataProviderActionType
    {
      GetConfig,
      SetConfig,
      TaxData,
    }

    /// <summary>The folder of the program's data files and database templates.</summary>
    public static string ElsterDataPath => AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>The common application data folder of the product.</summary>
    public static string ProAppDataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tallatix", "Elster");
  }
}
