/*
 * Answers whether the data server has ElsterLohnsteuer cases in Delayed or Protocol status,
 * optionally only those whose send case carries given certificate properties. The GUIDs of both
 * statuses are queried once, Delayed first, then materialised into a list and cached in the
 * instance. Every later call reuses that list, whichever data server is passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lannetra.Components.Elster.DataProvider;
using Lannetra.Components.Elster.DataServer;
using Lannetra.Components.Elster.DbDeclarations;
using Lannetra.Components.Elster.TransmissionInterfaces;
using Lannetra.Components.ElsterInternals;

namespace Valvavel.Components.ElsterConfig.Provider
{
    class LstbCaseHelper
    {
        /// <summary>
        /// Null until the first query; afterwards the cached GUIDs. An empty list is still
        /// non-null, so the data server is not asked again.
        /// </summary>
        private ICollection<Guid> _pendingLstbs;

        public bool PendingLstbExists(IDataServer dataServer)
        {
            return GetPendingLstbs(dataServer).Any();
        }

        public bool PendingLstbMatchingCertainCertificateExists(IDataServer dataServer, CertificateProperties certificateProperties)
        {
	        // Null certificate properties return false without any query. Otherwise properties are
	        // loaded per pending GUID, one data server call each, stopping at the first equal
	        // match.
	        return (certificateProperties != null) && GetPendingLstbs(dataServer).Any(guid => CertificateProperties.AreEqual(certificateProperties, GetCertificateProperties(dataServer, guid)));
        }

        private IEnumerable<Guid> GetPendingLstbs(IDataServer dataServer)
        {
            // ToList forces both queries once, so the lazy concatenation is not run again on each
            // enumeration.
            return _pendingLstbs ?? (_pendingLstbs = GetPendingLstbProtocolGuids(dataServer).ToList());
        }

        private static IEnumerable<Guid> GetPendingLstbProtocolGuids(IDataServer dataServer)
        {
            return GetLstbsWithStatusDelayed(dataServer) //erst Zwangsgeld
                .Concat(GetLstbsWithStatusProtocol(dataServer)); //dann Prüfreporte
        }

        private static ICertificateProperties GetCertificateProperties(IDataServer dataServer, Guid guid)
        {
            return DataServerProvider.GetCertificatePropertiesFromSendCase(dataServer, guid);
        }

        private static IEnumerable<Guid> GetLstbsWithStatusDelayed(IDataServer dataServer)
        {
            string guidString;
            int itemCount;

            dataServer.GetGuidListWithStatusAndTaxType(ElsterDbDeclarations.StatusIDs.Delayed,
                                                       ElsterDbDeclarations.TaxType.ElsterLohnsteuer,
                                                       string.Empty,
                                                       out guidString,
                                                       out itemCount);

            // With a count of zero the returned string is not parsed, and an empty sequence is
            // returned instead.
            return itemCount > 0 ? SplitGuidString(guidString) : Enumerable.Empty<Guid>();
        }

        private static IEnumerable<Guid> GetLstbsWithStatusProtocol(IDataServer dataServer)
        {
            string guidString;
            int itemCount;

            dataServer.GetGuidListWithStatusAndTaxType(ElsterDbDeclarations.StatusIDs.Protocol,
                                                       ElsterDbDeclarations.TaxType.ElsterLohnsteuer,
                                                       string.Empty,
                                                       out guidString,
                                                       out itemCount);

            // Same query and zero-count rule as the Delayed lookup, for Protocol status.
            return itemCount > 0 ? SplitGuidString(guidString) : Enumerable.Empty<Guid>();
        }

        private static IEnumerable<Guid> SplitGuidString(string guidList)
        {
            return Casts.GetGuidCollectionFromXml(guidList);
        }
    }
}
