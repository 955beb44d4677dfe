/*
 * Wraps one SQL Server connection for the household ledger, through which entries in
 * TBL_AccountBook and categories in TBL_Category are read, inserted, updated and deleted. The
 * connection string is read from the DEFAULT section of MWSqlDB.ini when the object is built, and
 * callers reach the shared object through Instance(). Each command method stores its command in
 * the cmd field, opens the connection, runs the command and closes the connection again in
 * finally, so calls are expected to run one after another on a closed connection. Inside those try
 * blocks a SqlException is written to the log writer instead of being thrown, and the insert
 * methods then return -1.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MW_GetIni;
using MW_LogWriter;

namespace MW_HouseholdLedger
{
    public class MWSqlDB
    {
        /// <summary>
        /// Shared object, null until the first call to Instance() creates it.
        /// </summary>
        private static MWSqlDB oDBInstance = null;
        /// <summary>
        /// One connection reused by every method; it is opened and closed per call, or by the data
        /// adapters in the Fill-based methods.
        /// </summary>
        SqlConnection conn = null;
        /// <summary>
        /// Command of the call in progress; each finally block sets it back to null.
        /// </summary>
        SqlCommand cmd = null;

        /// <summary>
        /// Reads the connection string into a buffer of MWGetINI.BufferSize characters; when the
        /// ini key is absent, the built-in default string is used instead.
        /// </summary>
        public MWSqlDB()
        {
            conn = new SqlConnection();
            StringBuilder ConnectionString = new StringBuilder(MWGetINI.BufferSize);
            MWGetINI.MWGetPrivateProfileString("DEFAULT", "ConnectionString", @"Data Source=dbhost.example\SQLEXPRESS;Database=MW_HouseholdDEV", ConnectionString, "MWSqlDB.ini");
            conn.ConnectionString = ConnectionString.ToString();
        }
        /// <summary>
        /// Binds the matching ledger rows to the grid and returns the totals: slot 0 holds the sum
        /// for money type 1 and slot 1 for money type 2, and a type with no rows stays 0.
        /// </summary>
        public decimal[] DataSelect(string sDate, string eDate, StringBuilder Where, DataGridView DataGrid)
        {
            DataTable dt = new DataTable();
            decimal[] TotalMoney = new decimal[2];

            // Columns are id, money type name, day as an 8-digit number, top-level category,
            // sub-category and contents and amount. When ParentsIdx is 0 the row's own category is
            // the top level and the sub-category is empty; otherwise the parent's name fills the
            // top level and the row's category becomes the sub-category. The {0} and {1} slots
            // receive parameter names, not dates, so the dates travel as parameters, while Where
            // is pasted as written after the date range and must continue that condition or be
            // empty.
            string strSql = string.Format(@"select a.idx                                                                                                         ,
                                                                c.MoneyType                                                                                             ,
                                                                convert(decimal(8,0),a.moneyDay)                                                                ,
                                                                case
	                                                                when (b.ParentsIdx = 0)	then b.Category
	                                                                else (select category from TBL_Category where idx = b.ParentsIdx)
                                                                end                                                                                                            ,

                                                                case when (b.ParentsIdx<> 0) then b.Category
	                                                                 else ''
                                                                end
                                                                                                                                                                                 ,
                                                                a.Contents                                                                                                  ,
                                                                a.Money  
                                            from TBL_AccountBook a
                                            inner join TBL_Category b on a.category = b.idx
                                            inner join TBL_MoneyType c on a.moneytype = c.idx
                                            where a.moneyday between {0} and {1} {2}", "@sDate", "@eDate", Where);
            SqlDataAdapter dataAdapter = new SqlDataAdapter();

            dataAdapter.SelectCommand = new SqlCommand(strSql, conn);
            // A null date is sent as an empty string rather than DBNull.
            dataAdapter.SelectCommand.Parameters.AddWithValue("@sDate", sDate ?? "");
            dataAdapter.SelectCommand.Parameters.AddWithValue("@eDate", eDate ?? "");
            // Fill opens and closes the closed connection by itself; this call is outside the try,
            // so a SqlException raised here reaches the caller.
            dataAdapter.Fill(dt);
            DataGrid.DataSource = dt;

            // Sums the amounts per money type over the same range and the same Where text, joining
            // categories so that a fragment using alias a or b fits both queries.
            strSql = string.Format(@"select a.MoneyType,sum(a.Money) from TBL_AccountBook a
                                    inner join TBL_Category b on a.category = b.idx
                                    where a.moneyday between {0} and {1} {2}
                                    group by a.MoneyType", "@sDate", "@eDate", Where);

            cmd = new SqlCommand(strSql, conn);
            cmd.Parameters.AddWithValue("@sDate", sDate ?? "");
            cmd.Parameters.AddWithValue("@eDate", eDate ?? "");

            try
            {
                // Opened here because ExecuteReader, unlike Fill, needs an open connection.
                conn.Open();
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Column 0 is the money type id read as int; ids 1 and 2 go to slots 0 and 1
                    // and any other id is skipped. Example: rows (1, 5000) and (2, 1200) give
                    // {5000, 1200}.
                    switch(reader.GetInt32(0))
                    {
                        case 1:
                            TotalMoney[0] = reader.GetDecimal(1);
                            break;
                        case 2:
                            TotalMoney[1] = reader.GetDecimal(1);
                            break;
                    }
                }
            }
            catch (SqlException e)
            {
                // Totals read before the error are still returned.
                MWLogWriter.Instance().LogWrite(e.ToString());
            }
            finally
            {
                conn.Close();
                cmd = null;
            }

            return TotalMoney;
        }
        /// <summary>
        /// Adds one ledger entry and returns its new idx, 0 if no row comes back, or -1 on a
        /// SqlException. IMPORTMONEY is stored as "1", EXPORTMONEY as "2", and any other value as
        /// an empty string.
        /// </summary>
        public int DataInsert(MWType type, string category, string date, string Contents, string money)
        {
            int nIdx = 0;

            string strType = "";

            if(type == MWType.IMPORTMONEY)
            {
                strType = "1";
            }
            else if(type == MWType.EXPORTMONEY)
            {
                strType = "2";
            }

            
                // The select after the insert returns the identity generated in this scope, so the
                // id belongs to this insert.
                string strSql = @"insert into TBL_AccountBook (moneytype,category,moneyday,contents,money)
                                                                    values(@type,@category,@date,@contents,@money);
                                            select scope_identity();";

                cmd = new SqlCommand(strSql, conn);
                cmd.Parameters.AddWithValue("@type", strType);
                cmd.Parameters.AddWithValue("@category", category ?? "");
                cmd.Parameters.AddWithValue("@date", date ?? "");
                cmd.Parameters.AddWithValue("@contents", Contents ?? "");
                cmd.Parameters.AddWithValue("@money", money ?? "");

                try
                {
                    conn.Open();

                    SqlDataReader reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        // scope_identity() comes back as a decimal, so it is converted rather than
                        // read with GetInt32.
                        nIdx = Convert.ToInt32(reader.GetValue(0));
                    }
                }
                catch (SqlException e)
                {
                    nIdx = -1;
                    MWLogWriter.Instance().LogWrite(e.ToString());
                }
                finally
                {
                    conn.Close();
                    cmd.Dispose();
                    cmd = null;
                }
            return nIdx;
        }

        /// <summary>
        /// Overwrites every column of the entry whose id is idx, mapping the type the same way as
        /// DataInsert. Nothing is returned, so the caller cannot tell whether a row matched or an
        /// error was logged.
        /// </summary>
        public void DataModify(string idx, MWType type, string category, string date, string Contents, string money)
        {
            string strType = "";

            if (type == MWType.IMPORTMONEY)
            {
                strType = "1";
            }
            else if (type == MWType.EXPORTMONEY)
            {
                strType = "2";
            }

            string strSql = @"update TBL_AccountBook 
                                            set
                                            moneytype = @type,
                                            category = @category,
                                            moneyday = @date,
                                            contents = @contents,
                                            money = @money
                                            where idx = @idx";

            cmd = new SqlCommand(strSql, conn);
            cmd.Parameters.AddWithValue("@type", strType);
            cmd.Parameters.AddWithValue("@category", category ?? "");
            cmd.Parameters.AddWithValue("@date", date ?? "");
            cmd.Parameters.AddWithValue("@contents", Contents ?? "");
            cmd.Parameters.AddWithValue("@money", money ?? "");
            cmd.Parameters.AddWithValue("@idx", idx ?? "");

            try
            {
                conn.Open();

                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                MWLogWriter.Instance().LogWrite(e.ToString());
            }
            finally
            {
                conn.Close();
                cmd.Dispose();
                cmd = null;
            }
        }

        /// <summary>
        /// Deletes the entry whose id is idx; an unknown id deletes nothing and raises no error.
        /// </summary>
        public void DataDelete(string idx)
        {
            string strSql = @"delete TBL_AccountBook where idx = @idx";

            cmd = new SqlCommand(strSql, conn);
            cmd.Parameters.AddWithValue("@idx", idx ?? "");

            try
            {
                conn.Open();
                
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                MWLogWriter.Instance().LogWrite(e.ToString());
            }
            finally
            {
                conn.Close();
                cmd.Dispose();
                cmd = null;
            }
        }
        /// <summary>
        /// Inserts by column position (money type, name, parent idx) and returns the new idx or -1.
        /// The two ints are formatted into quoted literals and only the name is a parameter. A
        /// parent of 0 marks a top-level category, which is how DataSelect reads ParentsIdx.
        /// </summary>
        public int CategoryInsert(int nType, int nParentsIdx, string CategoryName)
        {
            int nIdx = 0;
            string strSql = string.Format(@"insert into TBL_Category values ('{0}',@name,'{1}');
                                            select scope_identity();", nType, nParentsIdx);

            cmd = new SqlCommand(strSql, conn);
            cmd.Parameters.AddWithValue("@name", CategoryName ?? "");

            try
            {
                conn.Open();

                SqlDataReader reader = cmd.ExecuteReader();

                if (reader.Read())
                {
                    nIdx = Convert.ToInt32(reader.GetValue(0));
                }
            }
            catch(SqlException e)
            {
                nIdx = -1;
                MWLogWriter.Instance().LogWrite(e.ToString());
            }
            finally
            {
                conn.Close();
                cmd.Dispose();
                cmd = null;
            }

            return nIdx;
        }

        /// <summary>
        /// Returns false only on a SqlException, and true also when no row matched. Only the row
        /// with that idx is deleted; categories whose ParentsIdx points at it stay as they are.
        /// </summary>
        public bool CategoryDelete(string nIdx)
        {
            bool bReturn = true;
            string strSql = @"delete TBL_Category where idx = @idx";
            cmd = new SqlCommand(strSql, conn);
            cmd.Parameters.AddWithValue("@idx", nIdx ?? "");

            try
            {
                conn.Open();
                
                cmd.ExecuteNonQuery();
            }
            catch(SqlException e)
            {
                bReturn = false;
                MWLogWriter.Instance().LogWrite(e.ToString());
            }
            finally
            {
                conn.Close();
                cmd.Dispose();
                cmd = null;
            }

            return bReturn;
        }

        /// <summary>
        /// Appends the categories of one money type to DT. It returns true whenever Fill completes,
        /// since exceptions from Fill are not caught here.
        /// </summary>
        public bool CategorySelect(int moneyType, ref DataTable DT)
        {
            string strSql = string.Format(@"select * from TBL_Category 
                                                        where moneytype = '{0}'", moneyType);

            SqlDataAdapter dataAdapter = new SqlDataAdapter();

            dataAdapter.SelectCommand = new SqlCommand(strSql, conn);
            dataAdapter.Fill(DT);

            return true;
        }

        /// <summary>
        /// Renames the category with id nIdx; errors are logged and not reported to the caller.
        /// </summary>
        public void CategoryUpdate(string nIdx, string CategoryName)
        {
            string strSql = @"update TBL_Category set category=@name where idx = @idx";

            cmd = new SqlCommand(strSql, conn);
            cmd.Parameters.AddWithValue("@name", CategoryName ?? "");
            cmd.Parameters.AddWithValue("@idx", nIdx ?? "");

            try
            {
                conn.Open();

                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                MWLogWriter.Instance().LogWrite(e.ToString());
            }
            finally
            {
                conn.Close();
                cmd.Dispose();
                cmd = null;
            }
        }

        /// <summary>
        /// Loads every category into the data set. Fill without a table name uses the default
        /// table, which MW_CategoryDataSet reaches as Tables[0] and addresses by column position in
        /// the order selected here.
        /// </summary>
        public void CategoryDataSet(MW_CategoryDataSet DT)
        {
            string strSql = @"select idx,moneytype,category,ParentsIdx from TBL_Category";
            SqlDataAdapter dataAdapter = new SqlDataAdapter();
            dataAdapter.SelectCommand = new SqlCommand(strSql, conn);
            dataAdapter.Fill(DT);
        }
        /// <summary>
        /// Creates the object on the first call and hands back that same object afterwards.
        /// </summary>
        public static MWSqlDB Instance()
        {
            if (oDBInstance == null)
            {
                oDBInstance = new MWSqlDB();
            }

            return oDBInstance;
        }
    }
}
