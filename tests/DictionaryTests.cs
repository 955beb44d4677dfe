/*
 * Checks MW_Dictionary lookups in both directions, its list of values, replacing its contents and
 * clearing it.
 */
using System.Collections.Generic;
using MW_HouseholdLedger;
using Xunit;

public class DictionaryTests
{
    [Fact]
    public void LooksUpListsReplacesAndClears()
    {
        var data = new Dictionary<int, string> { { 3, "食費" }, { 7, "交通費" } };
        var dictionary = new MW_Dictionary<int, string>(data);

        Assert.Equal(7, dictionary.GetKey("交通費"));
        // A value that is absent gives key 0, and an absent key gives a null value.
        Assert.Equal(0, dictionary.GetKey("家賃"));
        Assert.Equal("食費", dictionary.GetValue(3));
        Assert.Null(dictionary.GetValue(4));
        // SetCombo lists the values in the order they were added.
        Assert.Equal(new[] { "食費", "交通費" }, dictionary.SetCombo());

        dictionary.Set(new Dictionary<int, string> { { 1, "給料" } });
        // Set leaves the dictionary given to the constructor empty, as the assertion on data
        // shows.
        Assert.Empty(data);
        Assert.Equal(new[] { "給料" }, dictionary.SetCombo());

        dictionary.Dispose();
        Assert.Empty(dictionary.SetCombo());
    }
}
