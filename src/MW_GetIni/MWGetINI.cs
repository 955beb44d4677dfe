/*
 * Reads and writes string values in INI files kept in an "INI" folder, through the Win32
 * profile-string functions. Each public method first creates that folder if it is missing. It then
 * hands the API an absolute path made of the folder and the caller's file name.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace MW_GetIni
{
    public static class MWGetINI
    {
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString")]
        private static extern int WritePrivateProfileString(string section, string key, string val, string filePath);

        // INIファイル保存用フォルダ
        private const string PrivateProfilePath = "INI";

        // INIファイルのバッファサイズ
        internal const int BufferSize = 1024;

        /// <summary>
        /// INI-ファイルから文字列を読み込む.
        /// </summary>
        /// <param name="section">INIファイルのセクション名</param>
        /// <param name="key">INIファイルのキー名</param>
        /// <param name="def">取得出来なければ、この文字列が返る</param>
        /// <param name="retVal">取得した文字列を返す為のStringBuilder</param>
        /// <param name="filePath">INIフォルダ内のINIファイル名</param>
        /// <returns>取得した文字数</returns>
        public static int MWGetPrivateProfileString(string section, string key, string def, StringBuilder retVal, string filePath)
        {
            // フォルダを作成
            var di = new DirectoryInfo(PrivateProfilePath);
            // DirectoryInfo resolves the relative folder name against the current working
            // directory, so the files land elsewhere if that directory changes.
            if (!di.Exists)
            {
                di.Create();
            }

            // The absolute path matters because, given a bare file name, the profile functions
            // look in the Windows directory instead. Values longer than BufferSize minus one
            // characters come back truncated.
            return GetPrivateProfileString(section, key, def, retVal, BufferSize, di.FullName + @"\" + filePath);
        }

        /// <summary>
        /// INI-ファイルに文字列を書き込む.
        /// </summary>
        /// <param name="section">INIファイルのセクション名</param>
        /// <param name="key">INIファイルのキー名</param>
        /// <param name="val">書き込む値</param>
        /// <param name="filePath">INIフォルダ内のINIファイル名</param>
        /// <returns>0以外なら成功</returns>
        public static long MWWritePrivateProfileString(string section, string key, string val, string filePath)
        {
            // フォルダを作成
            var di = new DirectoryInfo(PrivateProfilePath);
            if (!di.Exists)
            {
                di.Create();
            }

            // The int result is widened to long, and zero means the write failed.
            return WritePrivateProfileString(section, key, val, di.FullName + @"\" + filePath);
        }
    }
}
