namespace MW_HouseholdLedger.Properties
{
    /// <summary>
    /// リソース定義用クラス
    /// </summary>
    internal class resource
    {
        /// <summary>
        /// INIファイル保存用フォルダ (MWGetINIと同じ)
        /// </summary>
        internal static string INIDirectory
        {
            get { return "INI/"; }
        }
    }
}
