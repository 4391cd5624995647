// The results table: the DataView built from loaded results, and the TableInfo rules its layout, formats and sorting rest on.
using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using BrineLia;
using ORV;
using ORV.Controls;
using ORV.Controls.TableHelper;
using ORV.OResultData;
using ORV.Properties;
using Xunit;

/// <summary>
/// Inherits a temporary folder from TempFiles, where Write puts the results files that the tests
/// load and that is deleted on Dispose.
/// </summary>
public class TableTests : TempFiles
{

    /// <summary>
    /// Builds a TableInfo whose ShowColumns holds one checked ItemSelector per pair, in argument
    /// order, each with its given RealIndex.
    /// </summary>
    static TableInfo Columns(params (string name, int index)[] columns)
    {
        var info = new TableInfo();
        foreach (var (name, index) in columns)
            info.ShowColumns.Add(new ItemSelector { Name = name, IsChecked = true, RealIndex = index });
        return info;
    }

    /// <summary>
    /// Renders each column as its name followed by its RealIndex, space-separated, so an unplaced
    /// column with -1 reads "New-1".
    /// </summary>
    static string Names(TableInfo info) => string.Join(" ", info.ShowColumns.Select(c => c.Name + c.RealIndex));

    [Fact]
    public void FromORSData_GivesRowIdThenFunctionAndInputColumnsInDataRowOrder()
    {
        // Two function columns (Net Profit, Max/Drawdown) and two inputs both named Length, then
        // three data rows of four values each.
        var path = Write("a.ors", "FULL_DATA\nNet Profit\tMax/Drawdown\nLength\tLength\nMA\tMA\n20.5\t-3\t10\t1\n-1\t0\t20\t2\n7\t-1\t30\t3\n");
        using var data = Factory.createORData(path, out _, out _);
        using var context = TableViewDataContext.FromORSData(data, null);
        var table = context.View.Table;
        // The slash in a function name becomes a space, and the second input with the same header
        // gets "#1" so the column names stay unique.
        Assert.Equal(new[] { "Net Profit", "Max Drawdown", "Length (MA)", "Length (MA)#1" }, context.Headers);
        Assert.Equal(new[] { TableViewDataContext.sRowID }.Concat(context.Headers), table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(new[] { typeof(int), typeof(double), typeof(double), typeof(double), typeof(double) }, table.Columns.Cast<DataColumn>().Select(c => c.DataType));
        // The second data row in file order: id 1, then -1 and 0 for the functions and 20 and 2
        // for the inputs.
        Assert.Equal(new object[] { 1, -1.0, 0.0, 20.0, 2.0 }, table.Rows[1].ItemArray);
        // Sorted as a header click does: each row's id still names its data row, the one OnApplyRow applies.
        context.View.Sort = "[Net Profit] DESC";
        // Net Profit is 20.5, -1 and 7 in rows 0, 1 and 2, so descending order gives ids 0, 2, 1.
        Assert.Equal(new[] { 0, 2, 1 }, context.View.Cast<DataRowView>().Select(r => (int)r[TableViewDataContext.sRowID]));
        // Each id equals its row's index in the table, so sorting the view never changes which
        // data row an id names.
        Assert.All(context.View.Cast<DataRowView>(), r => Assert.Equal((int)r[TableViewDataContext.sRowID], table.Rows.IndexOf(r.Row)));
    }

    [Fact]
    public void ColumnOrder_DraggedIndexesReorderNewColumnsFirstThenSyncRenumbers()
    {
        var info = Columns(("A", 1), ("B", 2), ("C", 0), ("New", -1)); // C dragged to the front; New not laid out yet
        // Sorting by RealIndex puts -1 before 0, 1 and 2, and the true result reports that the
        // order changed.
        Assert.True(info.ReorderColumnsByIndexes());
        Assert.Equal("New-1 C0 A1 B2", Names(info));
        // Renumbers RealIndex by position from 0, so the unplaced column becomes 0 and the rest
        // shift up by one.
        Assert.True(info.SyncIndexColumns());
        Assert.Equal("New0 C1 A2 B3", Names(info));
        var columns = info.ShowColumns;
        // With order and numbers already consistent both calls report false, and the same
        // ShowColumns list is kept rather than replaced.
        Assert.False(info.ReorderColumnsByIndexes());
        Assert.False(info.SyncIndexColumns());
        Assert.Same(columns, info.ShowColumns);
    }

    [Fact]
    public void SaveToRegistry_NumbersColumnsByPositionAndKeepsTheSortAsDefaultOnlyWhenAsked()
    {
        var info = Columns(("A", 5), ("B", 3));
        info.SortHeaders.Add(new SortHeader { Name = "B", Direction = ListSortDirection.Descending });
        // Even with the default left unsaved, the call renumbers RealIndex by position, so indexes
        // 5 and 3 become 0 and 1.
        info.SaveToRegistry(@"ORV.Tests\Table", true, false);
        Assert.Equal("A0 B1", Names(info));
        Assert.Empty(info.SortHeadersDefault);
        info.SaveToRegistry(@"ORV.Tests\Table", false, true);
        info.SortHeaders.Clear(); // a later header click doesn't change the stored default
        // The stored default is a separate list, so clearing SortHeaders leaves the saved "B" in
        // place.
        Assert.Equal("B", Assert.Single(info.SortHeadersDefault).Name);
    }

    [Fact]
    public void Copy_ForTheSettingsDialog_LeavesTheTableAsItWasOnCancel()
    {
        var info = Columns(("Net Profit", 0));
        info.SortHeaders.Add(new SortHeader { Name = "Net Profit" });
        // The copy is deep: edits to its column, its format picker, its sort direction and its
        // sort list reach none of the original's objects.
        var copy = info.Copy();
        copy.ShowColumns[0].IsChecked = false;
        copy.ShowColumns[0].SelectedRangeIndex = 0;
        copy.SortHeaders[0].SelectedIndex = 1;
        copy.SortHeaders.Add(new SortHeader { Name = "x" });
        Assert.True(info.ShowColumns[0].IsChecked);
        Assert.Equal(EDigitFormatType.D2, info.ShowColumns[0].CountSymbols);
        Assert.Equal(ListSortDirection.Ascending, Assert.Single(info.SortHeaders).Direction);
    }

    [Theory]
    [InlineData("Net Profit", 1234.5, "1,234.50")]
    [InlineData("Total Trades", 12.6, "13")]
    [InlineData("% Profitable", 55.5, "55.50 {0}")]
    [InlineData("Length (MA)", 0.1, "0.10")] // automatic: as many digits as the column's values need
    [InlineData("Net Profit", double.NaN, "-")]
    [InlineData("Net Profit", "n/a", "n/a")]
    public void GetValueToStringFormat_UsesTheColumnsDefaultFormat(string name, object value, string expected)
    {
        // The current culture is per-thread state, so it is saved and restored in finally whether
        // or not the assertion passes.
        var culture = CultureInfo.CurrentCulture;
        try
        {
            // The invariant culture fixes "," as the group separator and "." as the decimal point
            // for the expected strings.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // The helper is computed from the values 0.1, 0.25 and 3, which the automatic format
            // of "Length (MA)" follows.
            var column = new ItemSelector { Name = name, CountSymbolsHelper = StringHelpers.GetOptimizeStringFormatDoubleCountForValues(new[] { 0.1, 0.25, 3 }, false, null, true) };
            // The expected text's {0} is filled with the percent sign resource, and NaN is written
            // as "-" while a non-numeric value comes back as its own text.
            Assert.Equal(string.Format(expected, Resources.DigitFormat_Percent), column.GetValueToStringFormat(value));
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void FormatPicker_MapsItsIndexToTheColumnsRangeOfFormats()
    {
        var column = new ItemSelector { Name = "Net Profit" };
        // Range holds the formats and RangeStr their captions, one per picker entry at the same
        // index.
        Assert.Equal(column.Range.Length, column.RangeStr.Length);
        Assert.Equal(2, column.SelectedRangeIndex); // D0..D6, D2 by default
        column.SelectedRangeIndex = 4;
        Assert.Equal(EDigitFormatType.D4, column.CountSymbols);
        // Both an out-of-range index and -1 are ignored, so CountSymbols stays D4.
        column.SelectedRangeIndex = 99;
        column.SelectedRangeIndex = -1; // a bound list clearing its selection
        Assert.Equal(EDigitFormatType.D4, column.CountSymbols);
        // The culture isn't fixed here, so any comma is turned into a point before comparing.
        Assert.Equal("1.5000", column.GetValueToStringFormat(1.5).Replace(',', '.'));
        column.CountSymbols = EDigitFormatType.Auto;
        // Auto is not among the picker's formats, so its index reads -1.
        Assert.Equal(-1, column.SelectedRangeIndex);
    }

    [Fact]
    public void SortHeader_DirectionFollowsTheDialogsIndexAndMatchesByName()
    {
        // Index 1 means descending and index 0 ascending, in both directions of the mapping.
        var header = new SortHeader { Name = "Net Profit", SelectedIndex = 1 };
        Assert.Equal(ListSortDirection.Descending, header.Direction);
        header.Direction = ListSortDirection.Ascending;
        Assert.Equal(0, header.SelectedIndex);
        // Equality compares only Name: the header is now ascending yet equals one built with index
        // 1.
        Assert.Equal(new SortHeader { Name = "Net Profit", SelectedIndex = 1 }, header);
        Assert.NotEqual(new SortHeader { Name = "Net Profit#1" }, header);
    }
}
