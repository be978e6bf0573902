/*
 * Static helpers that read and write company tax data through an Elster data server.
 * GetKnownCompanyGuids queries the company GUID lists for two tax types and merges them into one
 * collection. The tax-data reader pulls the inner XML of a RealData element out of a fetched
 * document. The single-field setter and getter each open their own initialized data server from a
 * path and app id, make one call and dispose it.
 */
using System;
using System.Collections.Generic;
using Tallatix.Elster.DataServer;
using Tallatix.Elster.DataServer.Provider;
using System.Xml;

namespace Lannetra.Components.ElsterDataServerUtilities
{
	public class DataServerTools
	{
		/// <summary>
		/// Each tax type passes its own pair of file names, an XML file and a flag file, to
		/// GetAndCheckCompanyGuidListWithTaxType.
		/// </summary>
		private const string ElsterInfoLgFlag = "ElsterInfoFlag.txt";
		private const string ElsterInfoLg = "ElsterInfo.xml";
		private const string ElsterInfoBhFlag = "ElsterInfoBhFlag.txt";
		private const string ElsterInfoBh = "ElsterInfoBh.xml";

		public static ICollection<Guid> GetKnownCompanyGuids(IElsterDataServer dataServer)
		{
			ICollection<Guid> lCompanyGuids = new List<Guid>();
			string lCompanyGuidsLgList, lCompanyGuidsBhList;

			int lNumCompanyEntries;

			// Falls der DataServer nicht erfolgreich mit Guids geladen wurde, Rückgabe null
			// (da es sonst leere Listen geben kann als Antwort wenn keine Registrierungen vorhanden sind)

			bool successLg;
			dataServer.GetAndCheckCompanyGuidListWithTaxType(
				TaxType.Steuererstattungen,
				ElsterInfoLg,
				ElsterInfoLgFlag,
				out successLg,
				out lCompanyGuidsLgList,
				out lNumCompanyEntries);

			if (!string.IsNullOrEmpty(lCompanyGuidsLgList))
			{
				// The list is comma-separated, and entries that fail Guid.TryParse are dropped
				// silently, so "a,,b" with two valid GUIDs yields two entries.
				foreach (var guid in lCompanyGuidsLgList.Split(new char[] { ',' }))
				{
					Guid id;
					if (Guid.TryParse(guid, out id))
					{
						lCompanyGuids.Add(id);
					}
				}
			}
			
			bool successBh;
			// This list is appended after the first one, and the List keeps a GUID that appears in
			// both lists twice.
			dataServer.GetAndCheckCompanyGuidListWithTaxType(TaxType.BuchhaltungDatev, ElsterInfoBh, ElsterInfoBhFlag, out successBh, out lCompanyGuidsBhList, out lNumCompanyEntries);

			if (!string.IsNullOrEmpty(lCompanyGuidsBhList))
			{
				foreach (var guid in lCompanyGuidsBhList.Split(new char[] { ',' }))
				{
					Guid id;
					if (Guid.TryParse(guid, out id))
					{
						lCompanyGuids.Add(id);
					}
				}
			}
		

			// One successful query is enough for a non-null result, and GUIDs parsed from the
			// other query's list are still included.
			if (!successLg && !successBh)
			{
				return null;
			}

			return lCompanyGuids;
		}

		public static bool CertificateTypeIsValid(IConfigDataProvider config)
		{
			// Personal is always accepted, Software only when a first software certificate is
			// configured, and any other type is rejected.
			return ((config.ActiveCertificateType == Lannetra.Components.Elster.TransmissionInterfaces.CertificateType.Software && config.FirstSoftwareCertificate != null) || config.ActiveCertificateType == Lannetra.Components.Elster.TransmissionInterfaces.CertificateType.Personal);
		}

		public static string GetElsterTaxDataXmlString(IElsterDataServer dataServer, Guid guid)
		{
			string taxDataXml, date;
			dataServer.GetData(DataProviderActionType.DataProviderGetDEI, guid.ToString(), out date, "", out taxDataXml, ElsterNamespaceVersion.Version10);

			XmlDocument dec = new XmlDocument();
			// The XML comes in taxDataXml, the supply date in date. LoadXml throws
			// an XmlException if that text is empty or not well-formed.
			dec.LoadXml(taxDataXml);

			// The XPath finds the first RealData element at any depth, and without a prefix it
			// matches only elements in no namespace.
			var taxDecl = dec.SelectSingleNode("//RealData");
			if (taxDecl != null)
			{
				return taxDecl.InnerXml;
			}

			return string.Empty;
		}

		public static void SetSingleFieldToElsterDatabase(Guid guid, string field, string value, string path, string appId)
		{
			// Because of this early return, a field cannot be cleared to an empty value through
			// this method.
			if (string.IsNullOrEmpty(field) || string.IsNullOrEmpty(value))
			{
				return;
			}

			using (IElsterDataServer dataServer = DataServerProvider.GetInitializedDataServer(path, appId))
			{
				if (dataServer != null)
				{
					ErrorCode errorCode;
					string errorMessage;
					dataServer.SetSingleTaxDataField(guid.ToString(), field, value, out errorCode, out errorMessage);
				}
			}
		}

		public static string GetSingleFieldFromElsterDatabase(Guid guid, string field, string path, string appId)
		{
			if (string.IsNullOrEmpty(field))
			{
				return string.Empty;
			}

			string value;
			using (IElsterDataServer dataServer = DataServerProvider.GetInitializedDataServer(path, appId))
			{
				// Like the setter, nothing is read when no data server could be initialized.
				if (dataServer == null)
				{
					return string.Empty;
				}

				dataServer.GetField(guid.ToString(), field, out value);
				return value;
			}
		}
	}
}
