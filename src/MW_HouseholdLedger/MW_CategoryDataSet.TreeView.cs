using System.Data;
using System.Linq;

namespace MW_HouseholdLedger
{
	public partial class MW_CategoryDataSet : DataSet
	{
		public void CategoryTreeView(int moneyType, ref DataTable DT) 
		{

			var Results = from Key in Tables[0].AsEnumerable()
						  where Key.Field<int>("moneytype") == moneyType
						  select Key;
			// CopyToDataTable throws InvalidOperationException when no row has this moneytype, so
			// an unused money type gets an empty table with the category columns instead.
			DT = Results.Any() ? Results.CopyToDataTable() : Tables[0].Clone();
			
		}

		static MW_CategoryDataSet oCategoryDataSet = null;
		/// <summary>
		/// Lazy single shared instance; the unsynchronized null check can create two instances if
		/// first called from two threads at once.
		/// </summary>
		public static MW_CategoryDataSet Instance()
		{
			if (oCategoryDataSet == null)
			{
				oCategoryDataSet = new MW_CategoryDataSet();
			}
			return oCategoryDataSet;
		}
	}
}
