/*
 * Collects loading times and tax case counts in one Statistics object held by a single
 * process-wide instance. Callers wrap each timed step in a Start and a Stop call, and each Stop
 * adds the elapsed milliseconds to a list in the statistics and resets its stopwatch.
 * ReloadStatistics replaces the whole object with what Statistics.Load returns, so figures not yet
 * saved are dropped. Save writes the statistics only for a matching app id.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Lannetra.Components.Elster.TransmissionInterfaces;
using Lannetra.Components.ElsterUtilities;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Tallatix.Elster.DataServer;
using Tallatix.Elster.DataServer.Provider;

namespace Valvavel.Components.ElsterControl20
{
	public sealed class InfoIdMeasurementRecorder
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();
		private static readonly object SyncRoot = new Object();

		private Statistics _statistics;
		private readonly Stopwatch _loadingTimeInitElsterDbStopwatch;
		private readonly Stopwatch _loadingTimeSdbContentStopwatch;
		private readonly Stopwatch _loadingTimeUiStopwatch;
		/// <summary>
		/// Volatile so that the unlocked first read in Instance sees a fully constructed object.
		/// </summary>
		private static volatile InfoIdMeasurementRecorder _instance;

		public void EvaluateTaxCaseCounts(IElsterDataServer dataServer, ApplicationId appId)
		{
			// Counts are taken only when the statistics belong to this app, have not been
			// evaluated yet and are at least the latest version; in every other case the method
			// only logs why and returns.
			if (!_statistics.HasMatchingAppId(appId) || _statistics.CountingEvaluationDone ||
				_statistics.Version < Statistics.LatestVersion)
			{
				if (Log.IsDebugEnabled)
				{
					string text = string.Format(
						"Counting evaluation not necessary (has matching app id? {0}, counting evaluation done? {1}, outdated version? {2})",
						_statistics.HasMatchingAppId(appId),
						_statistics.CountingEvaluationDone,
						_statistics.Version < Statistics.LatestVersion);
					Log.Debug(text);
				}
				return;
			}

			_statistics.TotalTaxEntityCount = DataServerProvider.GetNumberOfTaxData(dataServer);
			_statistics.TaxEntityCountOneYearAgo = dataServer.GetTaxDataCountOneYearAgo();
		}

		public void StartLoadingTimeInitElsterDb()
		{
			_loadingTimeInitElsterDbStopwatch.Start();
		}

		public void StopLoadingTimeInitElsterDb()
		{
			_loadingTimeInitElsterDbStopwatch.Stop();
			// For example, a Start followed by 250 ms of work adds 250 to the list and sets the
			// stopwatch back to zero for the next pair.
			_statistics.LoadingTimeInitElsterDb.Add(_loadingTimeInitElsterDbStopwatch.ElapsedMilliseconds);
			_loadingTimeInitElsterDbStopwatch.Reset();
		}

		public void StartLoadingTimeSdbContentStopwatch()
		{
			_loadingTimeSdbContentStopwatch.Start();
		}

		public void StopLoadingTimeSdbContentStopwatch(bool forOutbox)
		{
			_loadingTimeSdbContentStopwatch.Stop();
			// The flag picks which list receives the sample, the outbox list or the history list.
			if (forOutbox)
			{
				_statistics.LoadingTimeSdbContentForOutbox.Add(_loadingTimeSdbContentStopwatch.ElapsedMilliseconds);
			}
			else
			{
				_statistics.LoadingTimeSdbContentForHistory.Add(_loadingTimeSdbContentStopwatch.ElapsedMilliseconds);
			}
			_loadingTimeSdbContentStopwatch.Reset();
		}

		public void StartLoadingTimeUiStopwatch()
		{
			_loadingTimeUiStopwatch.Start();
		}

		public void StopLoadingTimeUiStopwatch(bool forOutbox)
		{
			_loadingTimeUiStopwatch.Stop();
			if (forOutbox)
			{
				_statistics.LoadingTimeUiForOutbox.Add(_loadingTimeUiStopwatch.ElapsedMilliseconds);
			}
			else
			{
				_statistics.LoadingTimeUiForHistory.Add(_loadingTimeUiStopwatch.ElapsedMilliseconds);
			}
			_loadingTimeUiStopwatch.Reset();
		}

		public void Save(ApplicationId appId)
		{
			// Statistics loaded for another app are not written under this app id.
			if (!_statistics.HasMatchingAppId(appId))
			{
				Log.Info(CultureInfo.InvariantCulture, "Do not save, no matching app {0}", appId.GetBridgeIdentifier());
				return;
			}

			Log.Info(CultureInfo.InvariantCulture, "Save for app {0}", appId.GetBridgeIdentifier());
			_statistics.Save(appId);
		}

		public void ReloadStatistics()
		{
			_statistics = Statistics.Load();
		}

		private InfoIdMeasurementRecorder()
		{
			// The constructor loads the statistics at once, so _statistics is set before any other
			// member can run.
			ReloadStatistics();
			_loadingTimeInitElsterDbStopwatch = new System.Diagnostics.Stopwatch();
			_loadingTimeSdbContentStopwatch = new System.Diagnostics.Stopwatch();
			_loadingTimeUiStopwatch = new System.Diagnostics.Stopwatch();
		}

		public static InfoIdMeasurementRecorder Instance
		{
			get
			{
				// Only creation takes the lock; the second null check inside it keeps two threads
				// from each building an instance. The other members take no lock.
				if (_instance == null)
				{
					lock (SyncRoot)
					{
						if (_instance == null)
							_instance = new InfoIdMeasurementRecorder();
					}
				}

				return _instance;
			}
		}
	}
}
