using System.Collections.Generic;
using System.IO;
using System.Xml;
using Lannetra.Components.Elster.DbDeclarations;
using Lannetra.Components.Elster.TransmissionInterfaces;
using Lannetra.Components.ElsterUtilities;

namespace Tallatix.Elster.DataServer.Provider
{
    /// <summary>The signing settings of the central data.</summary>
    public interface IConfigDataProvider
    {
        /// <summary>The kind of the chosen certificate (SendungsLieferant/SignaturType).</summary>
        CertificateType ActiveCertificateType { get; }

        /// <summary>The path of the software certificate (the first of the history); null when there is none.</summary>
        string FirstSoftwareCertificate { get; }

        /// <summary>Whether the transmissions are signed (SendungsLieferant/Signatur).</summary>
        bool IsCertificateUsed { get; }

        /// <summary>The name of the chosen security stick (SendungsLieferant/StickName).</summary>
        string StickName { get; }

        /// <summary>The saved PIN of the certificate; null when no PIN is saved (SendungsLieferant/SignaturSavePin).</summary>
        string SavedPin { get; }

        /// <summary>The chosen certificate as the Engel service compares it.</summary>
        IEnumerable<EngelHelper.ComparisonValue> CertificateComparisonValues { get; }
    }

    /// <summary>Reads the signing settings from the central data of a data server.</summary>
    public sealed class ConfigDataProvider : IConfigDataProvider
    {
        private ConfigDataProvider(XmlNode sendungsLieferant)
        {
            int type;
            int.TryParse(sendungsLieferant?.SelectSingleNode("SignaturType")?.InnerText, out type);
            ActiveCertificateType = (CertificateType)type;
            StickName = sendungsLieferant?.SelectSingleNode("StickName")?.InnerText ?? string.Empty;
            IsCertificateUsed = sendungsLieferant?.SelectSingleNode("Signatur")?.InnerText == "1";
            SavedPin = sendungsLieferant?.SelectSingleNode("SignaturSavePin")?.InnerText == "1" ? ElsterEncryption.DecryptString(sendungsLieferant.SelectSingleNode("SignaturPin")?.InnerText) : null;
            var history = sendungsLieferant?.SelectSingleNode("HistoryItemList/*")?.InnerText;
            FirstSoftwareCertificate = string.IsNullOrEmpty(history) ? null : history;
        }

        public CertificateType ActiveCertificateType { get; }

        public string FirstSoftwareCertificate { get; }

        public bool IsCertificateUsed { get; }

        public string StickName { get; }

        public string SavedPin { get; }

        public IEnumerable<EngelHelper.ComparisonValue> CertificateComparisonValues
        {
            get
            {
                var name = ActiveCertificateType == CertificateType.Software ? Path.GetFileName(FirstSoftwareCertificate ?? string.Empty) : StickName;
                return string.IsNullOrEmpty(name) ? new EngelHelper.ComparisonValue[0] : new[] { new EngelHelper.ComparisonValue("Certificate", name) };
            }
        }

        /// <summary>
        /// The settings where the configuration program saves them: the configuration of Magpie.sdb
        /// when the data server's data path holds one, else the data server's central data. Null
        /// when they cannot be read.
        /// </summary>
        public static IConfigDataProvider Create(IElsterDataServer dataServer)
        {
            try
            {
                string scope, xml;
                var dataPath = DataServerProvider.GetDefinedDataPath(dataServer);
                if (File.Exists(Path.Combine(dataPath, Lannetra.Components.Elster.DataProvider.DataServerProvider.DatabaseFileName)))
                {
                    using (var configServer = Lannetra.Components.Elster.DataProvider.DataServerProvider.GetInitializedDataServer(dataPath, string.Empty))
                    {
                        configServer.GetData(ElsterDbDeclarations.DataProviderActionType.GetConfig, string.Empty, out scope, string.Empty, out xml);
                    }
                }
                else
                {
                    dataServer.GetData(DataProviderActionType.CentralData, string.Empty, out scope, string.Empty, out xml);
                }

                var document = new XmlDocument();
                document.LoadXml(xml);
                return new ConfigDataProvider(document.SelectSingleNode("ElsterDaten/Zentrale/SendungsLieferant"));
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
