/*
 * Keeps an in-memory copy of TBL_Category and mirrors each change into the database through the
 * shared MWSqlDB object. The constructor fills the first table, whose columns idx, moneytype,
 * category and ParentsIdx are addressed by position. Insert, Delete and Update change that table
 * and the database together, while GetDictionary reads only the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;

namespace MW_HouseholdLedger
{
    public partial class MW_CategoryDataSet : DataSet
    {
        public MW_CategoryDataSet()
        {
            MWSqlDB.Instance().CategoryDataSet(this);
        }

        public int Insert(int nType, int nParentsIdx, string CategoryName)
        {
            // Runs the database insert first, so its idx, or -1 on failure, goes into the new row.
            int nIdx = MWSqlDB.Instance().CategoryInsert(nType, nParentsIdx, CategoryName);
            DataRow DR = this.Tables[0].NewRow();

            DR[0] = nIdx;
            DR[1] = nType;
            DR[2] = CategoryName;
            DR[3] = nParentsIdx;

            Tables[0].Rows.Add(DR);

            return nIdx;
        }
        public bool Delete(string nIdx)
        {
            // Removes the first row whose idx text equals nIdx. The break is needed because
            // changing Rows while enumerating it would throw on the next step.
            foreach (DataRow DR in Tables[0].Rows)
            {
                if (DR[0].ToString().Equals(nIdx))
                {
                    Tables[0].Rows.Remove(DR);
                    break;
                }
            }

            return MWSqlDB.Instance().CategoryDelete(nIdx);
        }
        public void Update(string nIdx, string CategoryName)
        {
            foreach (DataRow DR in Tables[0].Rows)
            {
                if (DR[0].ToString().Equals(nIdx))
                {
                    DR["category"] = CategoryName;
                    break;
                }
            }
            MWSqlDB.Instance().CategoryUpdate(nIdx, CategoryName);
        }

        public MW_Dictionary<int, string> GetDictionary(int moneyType, int subIdx)
        {
            // Picks the categories of one money type under one parent, keyed by idx. Example:
            // moneyType 1 and subIdx 0 give the top-level categories of type 1. ToDictionary
            // throws if two rows share an idx.
            var Categories = Tables[0].AsEnumerable().Where(Key => Key.Field<int>("moneytype") == moneyType && Key.Field<long>("ParentsIdx") == subIdx)
              .Select(Key => new { idx = Key.Field<int>("idx"), name = Key.Field<string>("category") }).ToDictionary(Category => Category.idx, Category => Category.name);


            return new MW_Dictionary<int, string>(Categories);
        }
    }
}
