/*
 * Keeps a household ledger in an Excel workbook, reading and writing it through the Jet OLE DB
 * provider as if each sheet were a table. A single shared MWExcel from Instance resolves the file
 * name from an INI file and creates the workbook with Excel automation when it is missing. After
 * that, each operation opens and closes the one stored connection itself. InsertData appends rows
 * whose Type column holds "0" or "1", and both TotalData and SelectData depend on those two codes.
 */
namespace MW_HouseholdLedger
{
	using System;
	using System.Data;
	using System.Data.OleDb;
	using System.Text;
	using System.IO;
	using Excel = Microsoft.Office.Interop.Excel;
	using System.Runtime.InteropServices;

	using MW_GetIni;
	using MW_LogWriter;

	public class MWExcel
	{
		/// <summary>
		/// Relative path, so the folder is resolved against the process's current directory.
		/// </summary>
		private const string ExcelDirectoryPath = "DATA";
		private static MWExcel oExcelInstance = null;
		
		/// <summary>
		/// Number of sheets ExcelFileCreate makes sure exist; it must not exceed the length of
		/// SheetName.
		/// </summary>
		private const int m_nTotalSheetCount = 2;
		
		private DataSet m_cDataSet = null;

		private string ExcelFileName	  = "";
		private string m_sExcelFileFullPath = "";

		/// <summary>
		/// Element 0 holds the ledger rows and element 1 the categories; queries address a sheet as
		/// "[name$]".
		/// </summary>
		private string[] SheetName =  {"MWMoney", "MWCategory"};
		private string szConn = "";

		private OleDbConnection conn = null;
		
		public MWExcel()
		{
			StringBuilder ExcelFile = new StringBuilder(MWGetINI.BufferSize);
			// Falls back to "MWHouseholdLedger.xls" when the INI key is absent.
			MWGetINI.MWGetPrivateProfileString( "DEFAULT", "ExcelFilename", "MWHouseholdLedger.xls", ExcelFile, "MWExel.ini" );
			ExcelFileName = ExcelFile.ToString(); 

			DirectoryInfo di = new DirectoryInfo( ExcelDirectoryPath );
			if( !di.Exists )
			{
				di.Create();
			}
			
			FileInfo fi= new FileInfo(Path.Combine(ExcelDirectoryPath, ExcelFileName));
			m_sExcelFileFullPath = fi.FullName;
			// Only a missing file is created; an existing one is used as is, whatever its layout.
			if(!fi.Exists)
			{
				ExcelFileCreate( m_sExcelFileFullPath );
			}
			
			// HDR=YES makes the first row of each sheet the column names, so the header row is
			// never counted or returned as data.
			szConn = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + m_sExcelFileFullPath + "; Extended Properties='Excel 8.0; HDR=YES';"; 
			conn = new OleDbConnection(szConn);
		}	// Constructor
		
		public DataTable SelectData()
		{
			m_cDataSet = new DataSet();
			// Columns are selected by header name, so their order here sets the order of the
			// renamed columns below.
			string szQuery = string.Format( "select Index,Type,Day,Category,Contents,Money from [{0}$]", SheetName[0] );
			OleDbDataAdapter dataAdapter = new OleDbDataAdapter();
			dataAdapter.SelectCommand = new OleDbCommand( szQuery, conn );
			dataAdapter.Fill( m_cDataSet ); 
			
			m_cDataSet.Tables[0].Columns[0].ColumnName = "No";
			m_cDataSet.Tables[0].Columns[1].ColumnName = "タイプ";
			m_cDataSet.Tables[0].Columns[2].ColumnName = "日時";
			m_cDataSet.Tables[0].Columns[3].ColumnName = "カテゴリ";
			m_cDataSet.Tables[0].Columns[4].ColumnName = "内容";
			m_cDataSet.Tables[0].Columns[5].ColumnName = "金額";
			for( int i = 0; i < m_cDataSet.Tables[0].Rows.Count; i++ )
			{
				// Type codes "0" and "1" are replaced by display labels; any other value is left
				// unchanged.
				if( m_cDataSet.Tables[0].Rows[i][1].ToString().Trim().Equals( "0" ) )
				{
					m_cDataSet.Tables[0].Rows[i][1] = "入金";
				}
				else if( m_cDataSet.Tables[0].Rows[i][1].ToString().Trim().Equals( "1" ) )
				{
					m_cDataSet.Tables[0].Rows[i][1] = "出金";
				}
				// The stored amount text is replaced with its comma-grouped form.
				m_cDataSet.Tables[0].Rows[i][5] = cMoneyFormatString( new StringBuilder( m_cDataSet.Tables[0].Rows[i][5].ToString() ) );
			}

			return m_cDataSet.Tables[0];
		}	// SelectData
		
		/// <summary>
		/// Must follow a SelectData call, because it dereferences the dataset that SelectData
		/// created.
		/// </summary>
		public void DataDispose()
		{											
			m_cDataSet.Dispose();
			m_cDataSet = null;
		}	// DataDispose

		/// <summary>
		/// Walks the string from right to left and inserts a comma before every third digit from
		/// the end, so earlier positions do not shift. For "1234567", commas go in at position 4
		/// and then 1, giving "1,234,567"; "123" is returned unchanged.
		/// </summary>
		public StringBuilder cMoneyFormatString(StringBuilder sStringData) 
		{	
			int  nDataSize = sStringData.Length;
			for(int i=0; nDataSize > 0; i++, nDataSize--)
			{
				if(i != 0 && i%3 == 0)
				{
					sStringData.Insert( nDataSize, "," );
				}					
			}	
			return sStringData;
		}	// cMoneyFormatString
		
		private void ExcelFileCreate(string pFileName)
		{
			MWLogWriter.Instance().LogWrite( "Excel 파일 생성" );
			int sheetcount  = 0;
			
			Excel.Application app = null;
			Excel.Workbook book  = null;
			Excel.Worksheet sheet = null;
			
			try
			{
				object optional = Type.Missing;
				
				app = new Excel.ApplicationClass();
				
				app.Visible = false;
				app.DisplayAlerts = false;
				
				// A new workbook may already contain sheets, so the loop below reuses existing
				// ones and adds only those that are missing.
				book = app.Workbooks.Add(optional);
				//기존 시트 수에 추가하려는 시트 수를 추가			
				sheetcount = book.Sheets.Count;
				
				for(int i=1; i<=m_nTotalSheetCount;i++)
				{
					if(sheetcount < i)    //워크 시트를 추가한다
					{
						sheet = (Excel.Worksheet)book.Worksheets.Add( optional, optional, optional, optional);
					}//  - 기존에 워크시트가 없을 경우 
					else  //기존 시트에서 데이터를 입력할 워크시트를 얻어온다
					{
						sheet = (Excel.Worksheet)book.Sheets[i];
					}// 기존에 워크시트가 있을 경우
					
					if(i==1)
					{
						// Row 1 becomes the header row that the OLE DB queries use as column
						// names.
						sheet.Cells[1, 1] = "Index";
						sheet.Cells[1, 2] = "Type";
						sheet.Cells[1, 3] = "Category";
						sheet.Cells[1, 4] = "Day";
						sheet.Cells[1, 5] = "Contents";
						sheet.Cells[1, 6] = "Money";
					}// 1번 워크시트의 경우
					else if(i==2)
					{
						sheet.Cells[1, 1] = "No";
						sheet.Cells[1, 2] = "Type";
						sheet.Cells[1, 3] = "Category";
					}// 2번 워크시트의 경우
					sheet.Name= SheetName[i-1];
				}//for --- 생성한 워크시트 수 만큼 반복
				
				// Saved in the binary workbook format that matches the "Excel 8.0" connection
				// string.
				book.SaveAs( pFileName, Excel.XlFileFormat.xlWorkbookNormal,
					optional, optional,  // 암호
					optional, optional,  //읽기 전용 권장
					Excel.XlSaveAsAccessMode.xlNoChange, optional, optional, optional, optional, optional);
				//SaveAs 를 통해 저장
				
				Marshal.ReleaseComObject(app);
				MWLogWriter.Instance().LogWrite( "생성이 완료되었습니다." );
			}
			catch( Exception er)
			{
				// Failures are only logged; the constructor still builds its connection string for
				// the file path.
				MWLogWriter.Instance().LogWrite( "Excel 파일 생성 중 에러가 발생하였습니다." );
				MWLogWriter.Instance().LogWrite( er.ToString() );
			}
			finally
			{
				if( book != null )
				{
					book.Close(System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
				}
				app = null;
			}
		}	// ExcelFileCreate

		public bool InsertData( MWType nType, string sCategory, string sDate, string sContents, string sMoney )
		{
			int        nType_num = 0;

			// Runs before the type check, so the file is queried even when the call returns false.
			int		   nTableIndex = TableIndex( SheetName[0] );
			if( nType == MWType.IMPORTMONEY )
			{
				nType_num = 0;
			}
			else if( nType == MWType.EXPORTMONEY )
			{
				nType_num = 1;
			}
			else
			{
				// TOTALMONEY and any other value are rejected without writing.
				return false;
			}

			OleDbCommand cmd = new OleDbCommand();
			cmd.Connection = conn;
			// The values are bound by position to the sheet's columns, in the header order Index,
			// Type, Category, Day, Contents, Money.
			string sQuery = string.Format("insert into [{0}$] values(?,?,?,?,?,?)", SheetName[0]);
			cmd.CommandText = sQuery;
			// OLE DB matches "?" parameters by the order they are added, not by their names.
			cmd.Parameters.AddWithValue( "@Index", nTableIndex.ToString() );
			cmd.Parameters.AddWithValue( "@Type", nType_num.ToString() );
			cmd.Parameters.AddWithValue( "@Category", (object)sCategory ?? DBNull.Value );
			cmd.Parameters.AddWithValue( "@Day", (object)sDate ?? DBNull.Value );
			cmd.Parameters.AddWithValue( "@Contents", (object)sContents ?? DBNull.Value );
			cmd.Parameters.AddWithValue( "@Money", (object)sMoney ?? DBNull.Value );
			
			// The connection is opened and closed around each call, also when ExecuteNonQuery throws.
			conn.Open();
			try
			{
				cmd.ExecuteNonQuery();
			}
			finally
			{
				conn.Close();
			}

			return true;
		}	// InsertData
		
		/// <summary>
		/// Returns the count of data rows plus one, so three existing rows give index 4; it returns
		/// 0 if no row is read.
		/// </summary>
		private int TableIndex( string sTableName )
		{
			int		nIndex = 0;

			OleDbCommand cmd = new OleDbCommand();
			cmd.Connection = conn;
			cmd.CommandText = string.Format( "select count(*) from [{0}$]", sTableName );
			
			conn.Open();
			OleDbDataReader scalar = cmd.ExecuteReader();
			if( scalar.Read() )
			{
				nIndex = Convert.ToInt32( scalar.GetValue( 0 ) ) + 1;
			}
			scalar.Dispose();
			conn.Close();

			return nIndex;
		}	// TableIndex
		
		/// <summary>
		/// Creates the instance on first use and returns that same object on every later call.
		/// </summary>
		public static MWExcel Instance()
		{			
			if( oExcelInstance == null )
			{									
				oExcelInstance = new MWExcel();
			}
			return oExcelInstance;
		}	// Instance

		public int[] TotalData()
		{
			// Element 0 sums the income rows (type '0') and element 1 the expense rows (type '1'),
			// matching the codes InsertData writes.
			int[]		nData = new int[2];
			OleDbCommand cmd = new OleDbCommand();
			cmd.Connection = conn;

			for(int i=0; i<nData.Length; i++)
			{
				cmd.CommandText = string.Format("select sum(Money) from [{0}$] where type='{1}'",SheetName[0],i);
				conn.Open();
				try
				{
					OleDbDataReader scalar = cmd.ExecuteReader();
					if( scalar.Read() )
					{
						// sum() returns DBNull when a type has no rows, and that total stays 0.
						nData[i] = scalar.GetValue( 0 ) is DBNull ? 0 : Convert.ToInt32( scalar.GetValue( 0 ) );
					}
					scalar.Dispose();
				}
				finally
				{
					conn.Close();
				}
			}
			return nData;
		}	// TotalData
	}	// MWExcel Class
	
	/// <summary>
	/// Only the first two values are accepted by InsertData.
	/// </summary>
	public enum MWType{
		IMPORTMONEY = 0,
		EXPORTMONEY = 1,
		TOTALMONEY = 2};
}	// namespace MW_HouseholdLedger
