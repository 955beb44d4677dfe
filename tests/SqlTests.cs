/*
 * Runs xUnit tests against a live SQL Server. They cover ledger entries, month listings with
 * income and expense totals, editing and deleting, and category storage through both the database
 * singleton and the category data set. All tests share the singleton and one database, so each
 * stays inside its own month range. The last test builds a second instance with a connection that
 * cannot reach a server and checks the error results and the log.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MW_GetIni;
using MW_HouseholdLedger;
using Xunit;

// Through the SQL Server stand-in that ./run.sh starts; each test keeps to its own month.
public class SqlTests
{
    /// <summary>
    /// Turns a yyyyMM month into the range yyyyMM01 to yyyyMM31, so "202601" gives 20260101 to
    /// 20260131. It reads the rows back from the grid's DataSource. The totals come back as income,
    /// then expense.
    /// </summary>
    static DataTable Select(string month, string where, out decimal[] totals)
    {
        var grid = new DataGridView();
        totals = MWSqlDB.Instance().DataSelect(month + "01", month + "31", new StringBuilder(where), grid);
        return (DataTable)grid.DataSource;
    }

    [Fact]
    public void RecordsAndListsEntriesWithTotals()
    {
        MW_CategoryDataSet categories = MW_CategoryDataSet.Instance();
        int salary = categories.Insert(1, 0, "給料");
        int food = categories.Insert(2, 0, "食費");
        int dining = categories.Insert(2, food, "外食");

        // DataInsert returns the new row's idx, and the next insert gets the next number.
        int income = MWSqlDB.Instance().DataInsert(MWType.IMPORTMONEY, salary.ToString(), "20260110", "1月分", "250000");
        int expense = MWSqlDB.Instance().DataInsert(MWType.EXPORTMONEY, dining.ToString(), "20260115", "ランチ", "1200");
        Assert.True(income > 0);
        Assert.Equal(income + 1, expense);
        // This February entry must not appear in the January listing, which checks the end of the
        // date range.
        MWSqlDB.Instance().DataInsert(MWType.EXPORTMONEY, food.ToString(), "20260201", "翌月", "500");

        decimal[] totals;
        DataTable rows = Select("202601", "", out totals);
        // Row columns are idx, type label, date as a decimal, parent category, child category,
        // memo and amount. A top-level category leaves the child column empty, while the dining
        // entry shows parent 食費 with child 外食.
        Assert.Equal(new object[] { income, "入金", 20260110m, "給料", "", "1月分", 250000m }, rows.Rows[0].ItemArray);
        Assert.Equal(new object[] { expense, "出金", 20260115m, "食費", "外食", "ランチ", 1200m }, rows.Rows[1].ItemArray);
        Assert.Equal(2, rows.Rows.Count);
        Assert.Equal(new[] { 250000m, 1200m }, totals);

        // The where text is added to the query, so keeping only type 2 leaves the expense row and
        // drops the income total to 0.
        rows = Select("202601", " and a.moneytype = 2", out totals);
        Assert.Equal(expense, rows.Rows.Cast<DataRow>().Single()[0]);
        Assert.Equal(new[] { 0m, 1200m }, totals);
    }

    [Fact]
    public void ModifiesAndDeletesEntry()
    {
        int category = MWSqlDB.Instance().CategoryInsert(2, 0, "交通費");
        int idx = MWSqlDB.Instance().DataInsert(MWType.EXPORTMONEY, category.ToString(), "20260305", "バス", "220");

        // Changing the type to income moves the amount into the first total, giving 180 income and
        // 0 expense.
        MWSqlDB.Instance().DataModify(idx.ToString(), MWType.IMPORTMONEY, category.ToString(), "20260306", "払い戻し", "180");
        decimal[] totals;
        DataRow row = Select("202603", "", out totals).Rows.Cast<DataRow>().Single();
        Assert.Equal(new object[] { idx, "入金", 20260306m, "交通費", "", "払い戻し", 180m }, row.ItemArray);
        Assert.Equal(new[] { 180m, 0m }, totals);

        MWSqlDB.Instance().DataDelete(idx.ToString());
        Assert.Empty(Select("202603", "", out totals).Rows);
    }

    [Fact]
    public void KeepsCategoriesInDatabase()
    {
        int idx = MWSqlDB.Instance().CategoryInsert(1, 0, "賞与");
        MWSqlDB.Instance().CategoryUpdate(idx.ToString(), "ボーナス");
        var table = new DataTable();
        // CategorySelect returns true on success and returns only rows of the requested type.
        Assert.True(MWSqlDB.Instance().CategorySelect(1, ref table));
        Assert.Equal("ボーナス", table.Select("idx = " + idx).Single()["category"]);
        Assert.All(table.Rows.Cast<DataRow>(), r => Assert.Equal(1, r["moneytype"]));

        Assert.True(MWSqlDB.Instance().CategoryDelete(idx.ToString()));
        table = new DataTable();
        MWSqlDB.Instance().CategorySelect(1, ref table);
        Assert.Empty(table.Select("idx = " + idx));
    }

    [Fact]
    public void CategorySetChangesTableAndDatabase()
    {
        MW_CategoryDataSet categories = MW_CategoryDataSet.Instance();
        int parent = categories.Insert(2, 0, "住居");
        int rent = categories.Insert(2, parent, "家賃");
        categories.Update(rent.ToString(), "家賃・管理費");
        int water = categories.Insert(2, parent, "水道");
        Assert.True(categories.Delete(water.ToString()));

        // A freshly built set loads from the database, so the loop checks that the in-memory set
        // and the stored data agree after the update and the delete.
        var loaded = new MW_CategoryDataSet();
        foreach (MW_CategoryDataSet set in new[] { categories, loaded })
        {
            MW_Dictionary<int, string> names = set.GetDictionary(2, parent);
            Assert.Equal(new[] { "家賃・管理費" }, names.SetCombo());
            Assert.Equal(rent, names.GetKey("家賃・管理費"));
        }

        DataTable tree = null;
        categories.CategoryTreeView(2, ref tree);
        Assert.Contains(tree.Rows.Cast<DataRow>(), r => (int)r["idx"] == parent);
        Assert.All(tree.Rows.Cast<DataRow>(), r => Assert.Equal(2, r["moneytype"]));
        // Type 3 has no categories, yet the table keeps its four columns.
        categories.CategoryTreeView(3, ref tree);
        Assert.Empty(tree.Rows);
        Assert.Equal(new[] { "idx", "moneytype", "category", "ParentsIdx" }, tree.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
    }

    [Fact]
    public void LogsErrorsWhenServerIsUnreachable()
    {
        // Saves the current connection string and restores it right after the constructor has read
        // the ini. Port 1 with a two-second timeout makes every call fail quickly.
        var setting = new StringBuilder(1024);
        MWGetINI.MWGetPrivateProfileString("DEFAULT", "ConnectionString", "", setting, "MWSqlDB.ini");
        MWGetINI.MWWritePrivateProfileString("DEFAULT", "ConnectionString", "Data Source=127.0.0.1,1;User Id=sa;Password=x;Connect Timeout=2", "MWSqlDB.ini");
        var unreachable = new MWSqlDB();
        MWGetINI.MWWritePrivateProfileString("DEFAULT", "ConnectionString", setting.ToString(), "MWSqlDB.ini");
        string log = Path.Combine("LOG", "MWHouseholdLedger.log");
        // Counts the existing log lines so the final check needs more than two new lines from the
        // three failing calls.
        int lines = File.Exists(log) ? File.ReadAllLines(log).Length : 0;

        // Failures are reported as -1 or false instead of thrown exceptions.
        Assert.Equal(-1, unreachable.DataInsert(MWType.IMPORTMONEY, "1", "20260401", "x", "1"));
        Assert.Equal(-1, unreachable.CategoryInsert(1, 0, "x"));
        Assert.False(unreachable.CategoryDelete("1"));
        Assert.Contains("SqlException", File.ReadAllText(log));
        Assert.True(File.ReadAllLines(log).Length > lines + 2);
    }
}
