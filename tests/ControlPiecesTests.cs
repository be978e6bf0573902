/*
 * Tests the filter combos of ElsterControl over an ElsterDataSet of three rows, and the round trip
 * of Statistics through its XML store together with the product id it was saved for.
 */
using System;
using System.IO;
using System.Linq;
using Valvavel.Components.ElsterControl20;
using Xunit;
using ApplicationId = Valvavel.Components.ElsterControl20.ApplicationId;

public class ControlPiecesTests
{
    [Fact]
    public void FilterListsNarrowTheRowsAndAlleShowsAllAgain()
    {
        var dataSet = new ElsterDataSet();
        AddRow(dataSet, "Lohnsteueranmeldung", "2023", "Anna", "O'Brien KG");
        AddRow(dataSet, "Lohnsteueranmeldung", "2024", "Anna", "O'Brien KG");
        AddRow(dataSet, "Umsatzsteuervoranmeldung", "2023", "Bernd", "Huber");
        var list = new ElsterControl(true);
        list.BindDataSet(dataSet, new[] { "Lohnsteueranmeldung", "Umsatzsteuervoranmeldung" }, new[] { "2024", "2023" },
                         new[] { "Anna", "Bernd" }, new[] { "Huber", "O'Brien KG" });

        list.comboYear.SelectedItem = "2023";
        list.comboCompany.SelectedItem = "O'Brien KG";
        // Of the three rows, only the Lohnsteueranmeldung of 2023 has both year 2023 and company
        // O'Brien KG.
        var row = Assert.Single(list.VisibleRows);
        Assert.Equal("2023", row.Year);
        Assert.Equal("O'Brien KG", row.Company);

        // Selecting Alle in both combos lifts those filters, and all three rows show again.
        list.comboYear.SelectedItem = "Alle";
        list.comboCompany.SelectedItem = "Alle";
        Assert.Equal(3, list.VisibleRows.Count());
    }

    [Fact]
    public void StatisticsBelongToTheProductThatSavedThem()
    {
        var path = Statistics.StorePath;
        // Points the store at a fresh temporary file, which finally deletes before restoring the
        // old path, so the test neither reads nor overwrites the usual store.
        Statistics.StorePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        try
        {
            var statistics = Statistics.Load();
            statistics.LoadingTimeUiForOutbox.Add(42);
            statistics.TotalTaxEntityCount = 7;
            statistics.TaxEntityCountOneYearAgo = 3;
            statistics.Save(ApplicationId.LOHN_GEHALT);

            var loaded = Statistics.Load();
            Assert.Equal(new long[] { 42 }, loaded.LoadingTimeUiForOutbox);
            Assert.True(loaded.CountingEvaluationDone);
            Assert.True(loaded.HasMatchingAppId(ApplicationId.LOHN_GEHALT));
            // The saved statistics match only the product id that was passed to Save.
            Assert.False(loaded.HasMatchingAppId(ApplicationId.BUCHHALTUNG));
        }
        finally
        {
            File.Delete(Statistics.StorePath);
            Statistics.StorePath = path;
        }
    }

    private static void AddRow(ElsterDataSet dataSet, string taxTypeText, string year, string user, string company)
    {
        // Each row gets a new Guid, status 0 and the current time; only tax type, year, user and
        // company differ between rows.
        var row = dataSet.ElsterDaten.NewElsterDatenRow();
        row.Guid = Guid.NewGuid();
        row.TaxTypeText = taxTypeText;
        row.StatusID = 0;
        row.DeliverDate = DateTime.Now;
        row.Year = year;
        row.User = user;
        row.Company = company;
        dataSet.ElsterDaten.AddElsterDatenRow(row);
    }
}
