/*
 * Checks the settings and message helpers: MWGetINI and MWWINAPI write values into files under INI
 * and read them back, and MWWINAPI posts a message and reads a byte length from unmanaged memory.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using MW_GetIni;
using MW_HouseholdLedger;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void GetIniReadsBackWrittenValueElseDefault()
    {
        Assert.NotEqual(0, MWGetINI.MWWritePrivateProfileString("DEFAULT", "ExcelFilename", "Ledger2026.xls", "Settings.ini"));
        Assert.True(File.Exists(Path.Combine("INI", "Settings.ini")));

        var value = new StringBuilder(1024);
        // Section and key match regardless of case, and the return is the length copied:
        // Ledger2026.xls has 14 characters.
        Assert.Equal(14, MWGetINI.MWGetPrivateProfileString("default", "excelfilename", "x.xls", value, "Settings.ini"));
        Assert.Equal("Ledger2026.xls", value.ToString());
        // A key that is absent copies the given default into the buffer.
        MWGetINI.MWGetPrivateProfileString("DEFAULT", "Missing", "x.xls", value, "Settings.ini");
        Assert.Equal("x.xls", value.ToString());
    }

    [Fact]
    public void WinApiWritesAndReadsTextAndNumber()
    {
        string search = "moneyday between 20260101 and 20261231";
        MWWINAPI.WriteInI(DefaultSystem.FILENAME, DefaultSystem.DefaultSecName, DefaultSystem.DefaultSecction.DefaultSearch, search);
        // The same section holds a number under DefaultType, which the ReadInI overload without
        // out returns as int.
        MWWINAPI.WriteInI(DefaultSystem.FILENAME, DefaultSystem.DefaultSecName, DefaultSystem.DefaultSecction.DefaultType, 2);
        Assert.True(File.Exists(Path.Combine("INI", DefaultSystem.FILENAME)));

        StringBuilder text;
        MWWINAPI.ReadInI(DefaultSystem.FILENAME, DefaultSystem.DefaultSecName, DefaultSystem.DefaultSecction.DefaultSearch, out text);
        Assert.Equal(search, text.ToString());
        Assert.Equal(2, MWWINAPI.ReadInI(DefaultSystem.FILENAME, DefaultSystem.DefaultSecName, DefaultSystem.DefaultSecction.DefaultType));
    }

    [Fact]
    public void PostsMessagesAndReadsLengthBack()
    {
        Assert.NotEqual(0, MWWINAPI.MWSendMessage(MWWINAPI.DataViewHandle, MWMessage.ItemInsert, new StringBuilder("食費を追加")));
        MWWINAPI.StatusMessage(StatusMessage.StatusInsert);

        IntPtr block = Marshal.AllocHGlobal(4);
        // The block holds a four-byte count: 食費を追加 is five characters of two bytes each in
        // Shift_JIS, so 10.
        Marshal.Copy(BitConverter.GetBytes(Encoding.GetEncoding("Shift_JIS").GetByteCount("食費を追加")), 0, block, 4);
        Assert.Equal(10, MWWINAPI.MessageLength(block));
        // Memory from AllocHGlobal is not collected, so the test frees it itself.
        Marshal.FreeHGlobal(block);
    }
}
