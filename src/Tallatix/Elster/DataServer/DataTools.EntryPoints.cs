using System;
using System.Collections.Generic;
using System.Xml;
using Valvavel.Core.Persistence;

namespace Tallatix.Elster.DataServer
{
    /// <summary>The entry points of the data server into DataTools, and the tax-type and state texts.</summary>
    public partial class DataTools
    {
        /// <summary>The tax-type texts of TaxData.TaxType (compared without case).</summary>
        private static readonly Dictionary<string, TaxType> TaxTypeTexts = new Dictionary<string, TaxType>(StringComparer.OrdinalIgnoreCase)
        {
            { "UStVA", TaxType.Ustva },
            { "LStA", TaxType.Lsta },
            { "LStB", TaxType.Lstb },
            { "UStDV", TaxType.Ustdv },
            { "Zm", TaxType.Zm },
            { "Ebilanz", TaxType.Ebilanz },
            { "EueR", TaxType.Euer },
            { "ElstamAn", TaxType.ElstamAn },
            { "ElstamAb", TaxType.ElstamAb },
            { "ElstamUm", TaxType.ElstamUm },
            { "ElstamAenListAbh", TaxType.ElstamAenderungsListenAbhol },
            { "UstE", TaxType.Uste },
            { "ESt", TaxType.AnnualTaxReturnOfIncomeTax },
            { "GewStVZ", TaxType.GewStVZ },
        };

        /// <summary>The tax type of a TaxData.TaxType text; Default for an unknown one.</summary>
        public static TaxType GetTaxTypeFromTaxTypeString(string taxTypeString)
        {
            TaxType taxType;
            return taxTypeString != null && TaxTypeTexts.TryGetValue(taxTypeString.Trim(), out taxType) ? taxType : TaxType.Default;
        }

        /// <summary>The state of a TaxData.Status text (a member name or its number); PreviewOnly for an empty or unknown one.</summary>
        public static StatusIDs GetStatusEnum(string status)
        {
            StatusIDs state;
            return Enum.TryParse((status ?? string.Empty).Trim(), true, out state) && Enum.IsDefined(typeof(StatusIDs), state) ? state : StatusIDs.PreviewOnly;
        }

        /// <summary>The text stored in TaxData.Status for a state.</summary>
        public static string GetStatusText(StatusIDs status)
        {
            switch (status)
            {
                case StatusIDs.Sent:
                    return "Sent";
                case StatusIDs.DataTransferError:
                    return "DataTransferError";
                case StatusIDs.SendError:
                    return "SendError";
                case StatusIDs.Accepted:
                    return "Accepted";
                case StatusIDs.AcceptedWithError:
                    return "AcceptedWithError";
                case StatusIDs.LstbSentNoProtocol:
                    return "LstbSentNoProtocol";
                case StatusIDs.LstbDataTransferError:
                    return "LstbDataTransferError";
                default:
                    return "PreviewOnly";
            }
        }

        /// <summary>The tax type as ELSTER names the kind of data.</summary>
        public static ElsterTaxType GetElsterTaxType(TaxType taxType)
        {
            switch (taxType)
            {
                case TaxType.Ustva:
                    return ElsterTaxType.UStVA;
                case TaxType.Lsta:
                    return ElsterTaxType.LStA;
                case TaxType.Lstb:
                    return ElsterTaxType.LStB;
                case TaxType.Ustdv:
                    return ElsterTaxType.UStDV;
                case TaxType.Zm:
                    return ElsterTaxType.ZM;
                case TaxType.Ebilanz:
                    return ElsterTaxType.Bilanz;
                case TaxType.Euer:
                    return ElsterTaxType.EUER;
                case TaxType.ElstamAn:
                case TaxType.ElstamAb:
                case TaxType.ElstamUm:
                case TaxType.ElstamAenderungsListenAbhol:
                    return ElsterTaxType.ElsterLohn2;
                case TaxType.Uste:
                    return ElsterTaxType.UStE;
                case TaxType.AnnualTaxReturnOfIncomeTax:
                    return ElsterTaxType.ESt;
                case TaxType.GewStVZ:
                    return ElsterTaxType.GewStVZ;
                default:
                    return ElsterTaxType.Unknown;
            }
        }

        /// <summary>Writes every Steuerdaten element of the XML, new or replacing the case of the same GUID; returns the GUIDs.</summary>
        internal string ExecSetTaxData(string xmlDataIn)
        {
            CheckIfObjectIsDisposed();
            var document = new XmlDocument();
            document.LoadXml(xmlDataIn);
            var guids = new List<string>();
            using (new EntityContextScope(SqLiteEntityContext))
            {
                var taxDataStore = new EntityAccessor<TaxDataEntity>();
                using (var transaction = new EntityTransactionScope())
                {
                    foreach (XmlNode node in document.SelectNodes("//Steuerdaten"))
                    {
                        var guid = node.SelectSingleNode(ElsdatGuid)?.InnerText;
                        TaxDataEntity taxDataEntity;
                        if (string.IsNullOrEmpty(guid) || !TryLoadTaxData(guid, out taxDataEntity))
                        {
                            taxDataEntity = taxDataStore.New();
                        }

                        var innerGuid = string.Empty;
                        WriteSingleTaxDataCaseToDb(taxDataEntity, node, ref innerGuid);
                        guids.Add(innerGuid);
                    }

                    transaction.Complete();
                }
            }

            return string.Join(",", guids);
        }

        /// <summary>Stores the central data of a Zentrale element; false on empty input.</summary>
        internal bool ExecSetConfigData(string xmlConfigIn)
        {
            CheckIfObjectIsDisposed();
            return AddChgConfigData(xmlConfigIn);
        }

        /// <summary>Deletes a tax case and the Lohn+Gehalt files it was made from.</summary>
        internal void ExecDeleteTaxCase(string guid)
        {
            CheckIfObjectIsDisposed();
            RemoveReferencedXmlFilesInLogeDatabase(NormalizeGuid(guid));
            using (new EntityContextScope(SqLiteEntityContext))
            {
                TaxDataEntity taxDataEntity;
                if (TryLoadTaxData(guid, out taxDataEntity))
                {
                    new EntityAccessor<TaxDataEntity>().Delete(taxDataEntity);
                }
            }
        }
    }

    /// <summary>The kind of data as ELSTER names it.</summary>
    public enum ElsterTaxType
    {
        Unknown,
        UStVA,
        LStA,
        LStB,
        UStDV,
        ZM,
        Bilanz,
        EUER,
        UStE,
        ESt,
        GewStVZ,
        ElsterLohn2,
    }

    public static class TaxTypeExtensions
    {
        /// <summary>The tax type as ELSTER names the kind of data.</summary>
        public static ElsterTaxType GetElsterTaxType(this TaxType taxType)
        {
            return DataTools.GetElsterTaxType(taxType);
        }
    }
}
