// Stand-in for the System.Data.OleDb members that MWExcel calls: Mono's OleDb is not implemented
// and the Jet provider is Windows' own. It works on the .xls that the connection string's
// Data Source names, through NPOI, as Jet does with HDR=YES: row 1 names the columns (matched
// without regard to case) and each further row is a record. It answers the statements that
// MWExcel sends: select of named columns, count(*) or sum(column), with where column='value',
// from [sheet$], and insert into [sheet$] values(?,...) in the sheet's column order.
// Compiled into the library, where these types win over Mono's of the same names.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal string DataSource;
        private bool m_bOpen;

        public OleDbConnection(string connectionString)
        {
            DataSource = Regex.Match(connectionString, @"Data Source=([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value.Trim();
        }

        // As the real provider does, a connection that is already open refuses another Open.
        public void Open()
        {
            if (m_bOpen)
            {
                throw new InvalidOperationException("The connection is already open.");
            }
            m_bOpen = true;
        }

        public void Close()
        {
            m_bOpen = false;
        }
    }

    public class OleDbParameterCollection
    {
        internal List<object> Values = new List<object>();

        public void AddWithValue(string name, object value)
        {
            Values.Add(value);
        }
    }

    public class OleDbCommand
    {
        public OleDbCommand() { }

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public OleDbConnection Connection { get; set; }
        public string CommandText { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        /// <summary>
        /// Commands run whether or not the connection is open, unlike the real OleDbCommand, which
        /// throws when its connection is closed; here the workbook is read from the file on every
        /// call and written back on each insert.
        /// </summary>
        public int ExecuteNonQuery()
        {
            Match insert = Match(@"^\s*insert\s+into\s+\[(.+)\$\]\s+values\s*\(");
            ISheet sheet;
            HSSFWorkbook book = Load(insert.Groups[1].Value, out sheet);
            IRow row = sheet.CreateRow(sheet.LastRowNum + 1);
            for (int i = 0; i < Parameters.Values.Count; i++)
            {
                if (!(Parameters.Values[i] is DBNull))
                {
                    row.CreateCell(i).SetCellValue(Convert.ToString(Parameters.Values[i]));
                }
            }
            using (FileStream file = File.Create(Connection.DataSource))
            {
                book.Write(file);
            }
            return 1;
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(Query());
        }

        internal DataTable Query()
        {
            Match select = Match(@"^\s*select\s+(.+?)\s+from\s+\[(.+)\$\](?:\s+where\s+(\w+)\s*=\s*'(.*)')?\s*$");
            ISheet sheet;
            Load(select.Groups[2].Value, out sheet);
            List<string> columns = sheet.GetRow(0).Cells.Select(c => c.ToString()).ToList();
            Func<string, int> column = name => columns.FindIndex(c => c.Equals(name.Trim(), StringComparison.OrdinalIgnoreCase));
            var records = new List<object[]>();
            for (int i = 1; i <= sheet.LastRowNum; i++)
            {
                IRow row = sheet.GetRow(i);
                if (row != null)
                {
                    // Every cell comes back as its text, or DBNull when absent, where Jet types
                    // each column from its contents.
                    records.Add(columns.Select((c, j) => row.GetCell(j) == null ? (object)DBNull.Value : row.GetCell(j).ToString()).ToArray());
                }
            }
            if (select.Groups[3].Success)
            {
                // The where test compares text exactly and with case, while Jet compares text
                // without regard to case.
                records = records.Where(r => r[column(select.Groups[3].Value)].Equals(select.Groups[4].Value)).ToList();
            }

            var result = new DataTable();
            Match aggregate = Regex.Match(select.Groups[1].Value, @"^(count|sum)\s*\((.+)\)$", RegexOptions.IgnoreCase);
            if (aggregate.Success && aggregate.Groups[1].Value.ToLowerInvariant() == "count")
            {
                result.Columns.Add("Expr1000", typeof(int));
                result.Rows.Add(records.Count);
            }
            else if (aggregate.Success)
            {
                double[] values = records.Select(r => r[column(aggregate.Groups[2].Value)]).Where(v => !(v is DBNull))
                    .Select(v => double.Parse((string)v, CultureInfo.InvariantCulture)).ToArray();
                result.Columns.Add("Expr1000", typeof(double));
                result.Rows.Add(values.Length > 0 ? (object)values.Sum() : DBNull.Value);
            }
            else
            {
                int[] named = select.Groups[1].Value.Split(',').Select(column).ToArray();
                foreach (int i in named)
                {
                    result.Columns.Add(columns[i], typeof(string));
                }
                foreach (object[] record in records)
                {
                    result.Rows.Add(named.Select(i => record[i]).ToArray());
                }
            }
            return result;
        }

        private Match Match(string pattern)
        {
            Match match = Regex.Match(CommandText, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!match.Success)
            {
                throw new NotSupportedException(CommandText);
            }
            return match;
        }

        // The workbook and the sheet that [name$] names.
        private HSSFWorkbook Load(string name, out ISheet sheet)
        {
            HSSFWorkbook book;
            using (FileStream file = File.OpenRead(Connection.DataSource))
            {
                book = new HSSFWorkbook(file);
            }
            // A sheet the workbook lacks leaves sheet null, so the command fails with
            // NullReferenceException, where the real provider throws OleDbException.
            sheet = book.GetSheet(name);
            return book;
        }
    }

    public class OleDbDataAdapter
    {
        public OleDbCommand SelectCommand { get; set; }

        public int Fill(DataSet dataSet)
        {
            DataTable table = SelectCommand.Query();
            dataSet.Tables.Add(table);
            return table.Rows.Count;
        }
    }

    public class OleDbDataReader : IDisposable
    {
        private readonly DataTable m_Table;
        private int m_nRow = -1;

        internal OleDbDataReader(DataTable table)
        {
            m_Table = table;
        }

        public bool Read()
        {
            return ++m_nRow < m_Table.Rows.Count;
        }

        public object GetValue(int ordinal)
        {
            return m_Table.Rows[m_nRow][ordinal];
        }

        public void Dispose()
        {
            m_Table.Dispose();
        }
    }
}
