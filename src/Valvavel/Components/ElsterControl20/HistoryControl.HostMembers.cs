using System;
using System.Collections.Generic;
using Lannetra.Components.ElsterUtilities;
using Tallatix.Components.ElsterControl;
using Tallatix.Elster.DataServer;
using Tallatix.Elster.DataServer.Provider;

namespace Valvavel.Components.ElsterControl20
{
	/// <summary>
	/// The members the Tallatix container (Tallatix.Components.ElsterControl.ElsterTabContainer)
	/// calls on its outbox and history pages; AusgangskorbControl inherits them.
	/// </summary>
	public partial class HistoryControl
	{
		/// <summary>
		/// As Initialize(controller, dataServer, dataPath, appId) for the Tallatix host: the data path
		/// is the one the data server opened, the AppId is Lohn+Gehalt's (the pages' send and configure
		/// rules know no Tallatix AppId), and the host answers the rights checks of the list.
		/// </summary>
		public void Initialize(IElsterTabContainer host, ElsterController controller, IElsterDataServer dataServer)
		{
			DataServer = dataServer;
			DataServer.GetTaxDataCount(out nrOfTaxCaseRecords);
			_elsterListControl.DataPath = DataServerProvider.GetDefinedDataPath(dataServer);
#pragma warning disable CS0618 // Typ oder Element ist veraltet
			_elsterListControl.AppId = ApplicationId.LOHN_GEHALT.GetBridgeIdentifier();
#pragma warning restore CS0618 // Typ oder Element ist veraltet
			_elsterListControl.Initialize(host, controller, dataServer);
		}

		public void UpdateData(ElsterDataSet dataSet)
		{
			UpdateDataSet(dataSet);
		}

		/// <summary>Registers the page for F1 help (the Tallatix host learns the help id from SetActiveControlId).</summary>
		public void ShowHelpAndNews()
		{
			RegisterControl();
		}

		/// <summary>Shows what the Engel service has for this page and the current year.</summary>
		public void ShowEngel()
		{
			EngelHelper.IsBlockedByEngel(Handle, ContextHelpRegistrationString,
				new List<EngelHelper.ComparisonValue> { EngelHelper.CreateForYear(DateTime.Now.Year) });
		}

		public void ResetYearFilter()
		{
			_elsterListControl.ResetYearComboBox();
		}

		public ElsterControl ecObject { get { return _elsterListControl; } }
	}
}
