/*
 * Keeps usage statistics, two tax-entity counts and five lists of loading times, and round-trips
 * them through one XML file under the user's local application data. Load reads the file into a
 * new instance and falls back to an empty one on failure. Save stamps the data with the given
 * product, marks the counting as done once both counts are set, and rewrites the whole file.
 * Samples pairs each list with its XML element name, so Load and Save treat the five lists alike,
 * and HasMatchingAppId tells a caller whether the stored data belongs to its product.
 */
namespace Valvavel.Components.ElsterControl20
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// The usage statistics ("Info-ID") of the ELSTER-Zentrale: loading times in milliseconds and
    /// the number of tax cases, kept for the current user in one XML file that belongs to the first
    /// host product that saves it.
    /// </summary>
    public class Statistics
    {
        /// <summary>
        /// New instances start at this version. Load replaces it with the file's value, or 0 when
        /// the file has none, and Save writes back whatever Version holds.
        /// </summary>
        public static int LatestVersion => 1;

        /// <summary>
        /// The field is internal and writable, so code in this assembly can point the store
        /// elsewhere; Load and Save read it on each call.
        /// </summary>
        internal static string StorePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tallatix", "Elster", "InfoIdStatistics.xml");

        /// <summary>
        /// Empty means the statistics belong to no product yet; only Load and Save set it.
        /// </summary>
        private string _appId = string.Empty;

        public Statistics()
        {
            Version = LatestVersion;
        }

        public int Version { get; private set; }

        public bool CountingEvaluationDone { get; private set; }

        public long? TotalTaxEntityCount { get; set; }

        public long? TaxEntityCountOneYearAgo { get; set; }

        public ICollection<long> LoadingTimeInitElsterDb { get; } = new List<long>();

        public ICollection<long> LoadingTimeSdbContentForOutbox { get; } = new List<long>();

        public ICollection<long> LoadingTimeSdbContentForHistory { get; } = new List<long>();

        public ICollection<long> LoadingTimeUiForOutbox { get; } = new List<long>();

        public ICollection<long> LoadingTimeUiForHistory { get; } = new List<long>();

        /// <summary>True while the statistics belong to no product yet or to appId.</summary>
        public bool HasMatchingAppId(ApplicationId appId)
        {
            return _appId.Length == 0 || string.Equals(_appId, appId.GetBridgeIdentifier(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The stored statistics, or new empty ones when there are none or they cannot be read.</summary>
        public static Statistics Load()
        {
            var statistics = new Statistics();
            // A missing file is not an error: the caller gets empty statistics at LatestVersion.
            if (!File.Exists(StorePath)) return statistics;
            try
            {
                var root = XDocument.Load(StorePath).Root;
                statistics._appId = (string)root.Attribute("AppId") ?? string.Empty;
                statistics.Version = (int?)root.Attribute("Version") ?? 0;
                statistics.CountingEvaluationDone = (bool?)root.Attribute("CountingEvaluationDone") ?? false;
                statistics.TotalTaxEntityCount = (long?)root.Element("TotalTaxEntityCount");
                statistics.TaxEntityCountOneYearAgo = (long?)root.Element("TaxEntityCountOneYearAgo");
                // A list with no element in the file stays empty. Each Value child is parsed as a
                // long, and a non-number throws FormatException, which the catch below turns into
                // empty statistics.
                foreach (var list in statistics.Samples)
                {
                    var element = root.Element(list.Key);
                    if (element == null) continue;
                    foreach (var value in element.Elements("Value"))
                    {
                        list.Value.Add((long)value);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is System.Xml.XmlException || e is FormatException || e is UnauthorizedAccessException)
            {
                // A listed read or parse failure discards everything read so far, including the
                // AppId, so a damaged file counts as belonging to no product. Other exception
                // types propagate to the caller.
                return new Statistics();
            }
            return statistics;
        }

        /// <summary>Writes the statistics for appId; with both counts taken the counting counts as done.</summary>
        public void Save(ApplicationId appId)
        {
            _appId = appId.GetBridgeIdentifier();
            // Save only ever sets CountingEvaluationDone to true, never back to false, so it stays
            // true even if a count is later cleared.
            if (TotalTaxEntityCount.HasValue && TaxEntityCountOneYearAgo.HasValue)
            {
                CountingEvaluationDone = true;
            }

            var root = new XElement("InfoIdStatistics",
                new XAttribute("AppId", _appId),
                new XAttribute("Version", Version),
                new XAttribute("CountingEvaluationDone", CountingEvaluationDone));
            if (TotalTaxEntityCount.HasValue) root.Add(new XElement("TotalTaxEntityCount", TotalTaxEntityCount.Value));
            if (TaxEntityCountOneYearAgo.HasValue) root.Add(new XElement("TaxEntityCountOneYearAgo", TaxEntityCountOneYearAgo.Value));
            foreach (var list in Samples)
            {
                // Values are written with the invariant culture, so Load's (long) cast reads them
                // back. An empty list still writes its element.
                root.Add(new XElement(list.Key, list.Value.Select(v => new XElement("Value", v.ToString(CultureInfo.InvariantCulture)))));
            }

            // Creates the Tallatix\Elster folder on the first save, because XDocument.Save fails
            // when the folder is missing.
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
            new XDocument(root).Save(StorePath);
        }

        /// <summary>
        /// The element names come from nameof. Renaming one of the five properties therefore
        /// renames its XML element, and files written before the rename lose that list on the next
        /// Load.
        /// </summary>
        private IEnumerable<KeyValuePair<string, ICollection<long>>> Samples
        {
            get
            {
                yield return new KeyValuePair<string, ICollection<long>>(nameof(LoadingTimeInitElsterDb), LoadingTimeInitElsterDb);
                yield return new KeyValuePair<string, ICollection<long>>(nameof(LoadingTimeSdbContentForOutbox), LoadingTimeSdbContentForOutbox);
                yield return new KeyValuePair<string, ICollection<long>>(nameof(LoadingTimeSdbContentForHistory), LoadingTimeSdbContentForHistory);
                yield return new KeyValuePair<string, ICollection<long>>(nameof(LoadingTimeUiForOutbox), LoadingTimeUiForOutbox);
                yield return new KeyValuePair<string, ICollection<long>>(nameof(LoadingTimeUiForHistory), LoadingTimeUiForHistory);
            }
        }
    }
}
