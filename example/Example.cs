// One short example of the library, run by ./run.sh example: a month of the ledger in SQL Server
// (the stand-in), then the same entries in the Excel ledger.
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using MW_HouseholdLedger;

static class Example
{
    static void Main()
    {
        // UTF-8 without a byte order mark, so the Japanese text prints as is and no mark leads the
        // output.
        Console.OutputEncoding = new UTF8Encoding(false);
        // month is today's yyyyMM: on 20261210 it is 202612, so the query below spans 20261201 to
        // 20261231.
        string today = DateTime.Today.ToString("yyyyMMdd"), month = today.Substring(0, 6);
        int salary = MW_CategoryDataSet.Instance().Insert(1, 0, "給料");
        int food = MW_CategoryDataSet.Instance().Insert(2, 0, "食費");
        // The SQL entries store the category ids that Insert returned, as text, and dates as
        // yyyyMMdd.
        MWSqlDB.Instance().DataInsert(MWType.IMPORTMONEY, salary.ToString(), today, "今月分", "250000");
        MWSqlDB.Instance().DataInsert(MWType.EXPORTMONEY, food.ToString(), today, "ランチ", "1200");

        var grid = new DataGridView();
        // DataSelect leaves a DataTable in the grid's DataSource and returns the totals, income
        // first.
        decimal[] totals = MWSqlDB.Instance().DataSelect(month + "01", month + "31", new StringBuilder(), grid);
        Console.WriteLine("SQL Server:");
        foreach (DataRow row in ((DataTable)grid.DataSource).Rows)
        {
            Console.WriteLine(string.Join(" | ", row.ItemArray));
        }
        Console.WriteLine("入金 {0} 出金 {1}", totals[0], totals[1]);

        MWExcel excel = MWExcel.Instance();
        // The Excel entries name their categories by text and write dates with slashes, unlike the
        // SQL ones.
        excel.InsertData(MWType.IMPORTMONEY, "給料", DateTime.Today.ToString("yyyy/MM/dd"), "今月分", "250000");
        excel.InsertData(MWType.EXPORTMONEY, "食費", DateTime.Today.ToString("yyyy/MM/dd"), "ランチ", "1200");
        Console.WriteLine("Excel:");
        foreach (DataRow row in excel.SelectData().Rows)
        {
            Console.WriteLine(string.Join(" | ", row.ItemArray));
        }
        excel.DataDispose();
        int[] total = excel.TotalData();
        Console.WriteLine("入金 {0} 出金 {1}", total[0], total[1]);
    }
}
