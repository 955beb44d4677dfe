/*
 * Runs MWExcel on real .xls files under DATA: each test points the ExcelFilename setting of
 * MWExel.ini at a workbook name of its own and deletes that file first, so MWExcel starts on a
 * fresh workbook, then the tests check creating the workbook, inserting entries, reading them for
 * display and totalling income and expense.
 */
using System.Data;
using System.IO;
using System.Linq;
using MW_GetIni;
using MW_HouseholdLedger;
using NPOI.HSSF.UserModel;
using Xunit;

public class ExcelTests
{
    // A new MWExcel on a new workbook of this name.
    static MWExcel Ledger(string name)
    {
        Directory.CreateDirectory("DATA");
        File.Delete(Path.Combine("DATA", name));
        MWGetINI.MWWritePrivateProfileString("DEFAULT", "ExcelFilename", name, "MWExel.ini");
        return new MWExcel();
    }

    [Fact]
    public void FirstUseCreatesWorkbookThatIsKept()
    {
        // With no MWExel.ini, the default workbook name MWHouseholdLedger.xls is used, as the file
        // opened below shows.
        File.Delete(Path.Combine("INI", "MWExel.ini"));
        Directory.CreateDirectory("DATA");
        File.Delete(Path.Combine("DATA", "MWHouseholdLedger.xls"));
        new MWExcel().InsertData(MWType.IMPORTMONEY, "給料", "2026/12/10", "12月分", "250000");

        HSSFWorkbook book;
        using (FileStream file = File.OpenRead(Path.Combine("DATA", "MWHouseholdLedger.xls")))
        {
            book = new HSSFWorkbook(file);
        }
        // The created workbook holds an MWMoney sheet with six header columns and an MWCategory
        // sheet with three.
        Assert.Equal(new[] { "Index", "Type", "Category", "Day", "Contents", "Money" }, book.GetSheet("MWMoney").GetRow(0).Cells.Select(c => c.StringCellValue));
        Assert.Equal(new[] { "No", "Type", "Category" }, book.GetSheet("MWCategory").GetRow(0).Cells.Select(c => c.StringCellValue));
        // A second, new MWExcel reads the entry back, so the workbook was written to disk rather
        // than only kept in memory.
        Assert.Equal(1, new MWExcel().SelectData().Rows.Count);
    }

    [Fact]
    public void RecordsEntriesWithNextIndex()
    {
        MWExcel ledger = Ledger("Insert.xls");
        Assert.True(ledger.InsertData(MWType.IMPORTMONEY, "給料", "2026/12/10", "12月分", "250000"));
        Assert.True(ledger.InsertData(MWType.EXPORTMONEY, "食費", "2026/12/12", "ランチ", "1200"));
        // TOTALMONEY is not an entry type, so InsertData returns false and records nothing.
        Assert.False(ledger.InsertData(MWType.TOTALMONEY, "食費", "2026/12/12", "x", "1"));

        // Entries are numbered from 1 upwards; SelectData shows the number under No, though the
        // sheet column is named Index.
        Assert.Equal(new[] { "1", "2" }, ledger.SelectData().Rows.Cast<DataRow>().Select(r => r["No"]));
    }

    [Fact]
    public void ReadsEntriesForDisplay()
    {
        MWExcel ledger = Ledger("Select.xls");
        ledger.InsertData(MWType.IMPORTMONEY, "給料", "2026/12/10", "12月分", "1234567");
        ledger.InsertData(MWType.EXPORTMONEY, "食費", "2026/12/12", "ランチ", "1200");

        DataTable rows = ledger.SelectData();
        Assert.Equal(new[] { "No", "タイプ", "日時", "カテゴリ", "内容", "金額" }, rows.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        // SelectData turns the type into 入金 or 出金, puts the day before the category, and formats
        // money with thousands separators: 1234567 becomes 1,234,567.
        Assert.Equal(new object[] { "1", "入金", "2026/12/10", "給料", "12月分", "1,234,567" }, rows.Rows[0].ItemArray);
        Assert.Equal(new object[] { "2", "出金", "2026/12/12", "食費", "ランチ", "1,200" }, rows.Rows[1].ItemArray);
        ledger.DataDispose();
    }

    [Fact]
    public void TotalsIncomeAndExpense()
    {
        MWExcel ledger = Ledger("Total.xls");
        ledger.InsertData(MWType.IMPORTMONEY, "給料", "2026/12/10", "12月分", "250000");
        Assert.Equal(new[] { 250000, 0 }, ledger.TotalData());

        ledger.InsertData(MWType.EXPORTMONEY, "食費", "2026/12/12", "ランチ", "1200");
        ledger.InsertData(MWType.EXPORTMONEY, "食費", "2026/12/13", "夕食", "3000");
        // Expenses add up, 1200 + 3000 = 4200, while the income stays 250000.
        Assert.Equal(new[] { 250000, 4200 }, ledger.TotalData());

        // A total beyond int fails, and the ledger stays usable.
        ledger.InsertData(MWType.IMPORTMONEY, "賞与", "2026/12/20", "売却益", "3000000000");
        // 250000 + 3000000000 = 3000250000, past int's maximum of 2147483647.
        Assert.Throws<System.OverflowException>(() => ledger.TotalData());
        Assert.True(ledger.InsertData(MWType.EXPORTMONEY, "食費", "2026/12/21", "ランチ", "900"));
    }
}
