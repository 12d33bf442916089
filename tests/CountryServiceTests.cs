/*
 * Checks that CountryService, once initialised, enumerates code-to-name pairs starting with a None
 * entry, and that lookup by code is exact, so a lowercase code finds nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Rendavio.Online.Guild;
using Xunit;

public class CountryServiceTests
{
    [Fact]
    public void ListsTheCountriesWithNoneFirstAndNamesThemByTheirTwoLetterCode()
    {
        TestSetup.FreshPlayer();
        var countries = new CountryService();
        // Init runs twice to show that repeating it adds no duplicates: there are still 248
        // entries, all with distinct keys.
        countries.Init();
        countries.Init();

        var entries = new List<KeyValuePair<string, string>>();
        foreach (KeyValuePair<string, string> entry in countries)
            entries.Add(entry);

        Assert.Equal(248, entries.Count);
        Assert.Equal(new KeyValuePair<string, string>("", "None"), entries[0]);
        Assert.Equal(entries.Count, entries.Select(e => e.Key).Distinct().Count());
        Assert.Equal("Afghanistan", countries.GetCountry("AF"));
        Assert.Equal("None", countries.GetCountry(""));
        Assert.Null(countries.GetCountry("af"));
    }
}
