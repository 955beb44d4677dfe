/*
 * Wraps Win32 calls for two jobs: posting custom window messages between the application's
 * windows, and reading or writing INI settings in a resource-defined directory. MWSendMessage
 * encodes text as Shift_JIS, copies its byte count and bytes into unmanaged memory and posts both
 * pointers. The receiver reads the count with MessageLength, and once a post succeeds it owns both
 * buffers. StatusMessage posts a bare code to MainFrameHandle, so the static handle fields must be
 * assigned before any message is sent. WriteInI creates the INI directory when absent; the readers
 * do not, and fall back to an empty string or 0.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using System.IO;

namespace MW_HouseholdLedger
{
    /// <summary>
    /// WindowsAPI定義用クラス
    /// </summary>
    public class MWWINAPI
    {
        /// <summary>
        /// メッセージ送信用PostMessageのimport
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        public static extern int PostMessage(
                            IntPtr hwnd,
                            int wMsg,
                            byte[] wParam,
                            byte[] lParam);

        /// <summary>
        /// Pointer overload used by MWSendMessage, so the allocated buffers travel as raw wParam
        /// and lParam values.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        private static extern int PostMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string sSection,
                                                             string sKey,
                                                             string val,
                                                             string sFilePath);

        /// <summary>
        /// Copies the key's value into retVal, up to size characters, or the default when the key
        /// is absent.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string sSection,
                                                          string sKey,
                                                          string sDefaultData,
                                                          StringBuilder retVal,
                                                          int size,
                                                          string filePath);

        /// <summary>
        /// Returns the key's integer value, or nDefault when the key is absent.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileInt")]
        public static extern int GetPrivateProfileInt(string sAppName,
                                                      string sKeyName,
                                                      int nDefault,
                                                      string sFileName);

        /// <summary>
        /// ソフト内連携用メッセージ送信
        /// </summary>
        /// <param name="hwnd">ウィンドウハンドル</param>
        /// <param name="MessageType">送信メッセージコード</param>
        /// <param name="Msg">送信メッセージ</param>
        /// <returns>成功：0以外、失敗：0</returns>
        public static int MWSendMessage(IntPtr hwnd, MWMessage MessageType, StringBuilder Msg)
        {
            Encoding enc = Encoding.GetEncoding("Shift_JIS");
            int Ret = 0;
            // The receiver must decode these bytes with the same Shift_JIS encoding.
            byte[] byt = enc.GetBytes(Msg.ToString());
            // The length is a byte count, not a character count: two kanji encode to 4 bytes, so
            // MsgLen holds the 4-byte integer 4.
            byte[] MsgLen = BitConverter.GetBytes(byt.Length);
            // PostMessageは非同期のため、受信側が読むまで残るメモリで渡す (受信側がMarshal.FreeHGlobalで解放)
            IntPtr pMsgLen = Marshal.AllocHGlobal(MsgLen.Length);
            IntPtr pByt = Marshal.AllocHGlobal(byt.Length);
            Marshal.Copy(MsgLen, 0, pMsgLen, MsgLen.Length);
            Marshal.Copy(byt, 0, pByt, byt.Length);

            // wParam carries the length buffer and lParam the text buffer, matching what
            // MessageLength expects.
            Ret = PostMessage(hwnd, (int)MessageType, pMsgLen, pByt);
            // A zero return means the message was never queued and no receiver will free the
            // buffers, so they are released here.
            if (Ret == 0)
            {
                Marshal.FreeHGlobal(pMsgLen);
                Marshal.FreeHGlobal(pByt);
            }

            // Nonzero means success, and from then on freeing both buffers is the receiver's job.
            return Ret;
        }



        /// <summary>
        /// Reads the 4-byte length that MWSendMessage stored at wParam and returns the byte count
        /// of the text at lParam; it does not free the buffer.
        /// </summary>
        public static int MessageLength(IntPtr nLength)
        {
            byte[] byteMsg = new byte[4];

            Marshal.Copy(nLength, byteMsg, 0, byteMsg.Length);
            return BitConverter.ToInt32(byteMsg, 0);
        }


        /// <summary>
        /// Posts with null wParam and lParam, so only the code arrives; the codes count up from
        /// 0xFF04, which makes StatusDelete 0xFF06.
        /// </summary>
        public static void StatusMessage(StatusMessage MSG)
        {
            PostMessage(MWWINAPI.MainFrameHandle,
                        (int)MSG,
                        null,
                        null);
        }

        /// <summary>
        /// IniファイルにMWWINAPI::Writeをコールするクラス
        /// </summary>
        public static void WriteInI(string sProfileName, string sSection, string sKey, object oData)
        {
            // The directory is created first so that the write call has somewhere to create the
            // file.
            if (!Directory.Exists(Properties.resource.INIDirectory))
            {
                Directory.CreateDirectory(Properties.resource.INIDirectory);
            }


            // The path is a plain concatenation with no separator added, so INIDirectory must
            // already end with one.
            FileInfo Profile = new FileInfo(Properties.resource.INIDirectory + sProfileName);
            // oData is turned into text with ToString, so a null oData throws before anything is
            // written.
            WritePrivateProfileString(sSection, sKey, oData.ToString(), Profile.FullName);
        }

        /// <summary>
        /// IniファイルにMWWINAPI::Readをコールするクラス
        /// </summary>
        public static void ReadInI(string sProfileName, string sSection, string sKey, out StringBuilder oData)
        {
            // The capacity is set to FILE_MAX to match the size passed to the API, so a longer
            // value comes back cut off.
            oData = new StringBuilder(MWWINAPI.FILE_MAX);
            FileInfo Profile = new FileInfo(Properties.resource.INIDirectory + sProfileName);
            // A missing key or file leaves oData holding the empty default.
            GetPrivateProfileString(sSection, sKey, "", oData, MWWINAPI.FILE_MAX, Profile.FullName);
        }

        /// <summary>
        /// IniファイルにMWWINAPI::Readをコールするクラス
        /// </summary>
        public static int ReadInI(string sProfileName, string sSection, string sKey)
        {
            FileInfo Profile = new FileInfo(Properties.resource.INIDirectory + sProfileName);
            // Returns 0 when the key or file is missing, so a stored 0 and an absent key look the
            // same.
            return GetPrivateProfileInt(sSection, sKey, 0, Profile.FullName);
        }

        /// <summary>
        /// Buffer size in characters used by ReadInI for string values.
        /// </summary>
        public const int FILE_MAX = 1024;

        /// <summary>
        /// These handles start as IntPtr.Zero until the matching windows assign them; they are
        /// targets for the posted messages.
        /// </summary>
        public static IntPtr InPutPanelHandle = new IntPtr();
        public static IntPtr DataViewHandle = new IntPtr();
        public static IntPtr MainFrameHandle = new IntPtr();
        public static IntPtr DefaultSettingPannelHandle = new IntPtr();
    }




    /// <summary>
    /// 標準検索条件格納用ファイル構造体
    /// </summary>
    public struct DefaultSystem
    {
        /// <summary>
        /// ファイル名定義
        /// </summary>
        public const string FILENAME = "default.ini";


        /// <summary>
        /// SectionName定義
        /// </summary>
        public const string DefaultSecName = "DEFAULT";

        /// <summary>
        /// SectionName内のKeyの定義
        /// </summary>
        public struct DefaultSecction
        {
            /// <summary>
            /// 検索マスタ情報
            /// </summary>
            public const string DefaultSearch = "Search";
            /// <summary>
            /// 種類マスタ情報
            /// </summary>
            public const string DefaultType = "Type";
        }
    }

    /// <summary>
    /// ソフト内連携用メッセージ定義
    /// </summary>
    public enum MWMessage
    {
        /// <summary>
        /// アイテム選択メッセージ
        /// </summary>
        ItemSelect = 0xFF00,
        /// <summary>
        /// アイテム追加メッセージ
        /// </summary>
        ItemInsert = 0xFF01,
        /// <summary>
        /// アイテム削除メッセージ
        /// </summary>
        ItemDelete = 0xFF02,
        /// <summary>
        /// アイテム更新メッセージ
        /// </summary>
        ItemModify = 0xFF03,
        /// <summary>
        /// カテゴリ更新メッセージ
        /// </summary>
        CategoryRefresh = 0xFF04,
        /// <summary>
        /// 検索条件変更メッセージ
        /// </summary>
        SearchSettingRefresh = 0xFF05,
        /// <summary>
        /// 種類情報変更メッセージ
        /// </summary>
        TypeSettingRefresh = 0xFF06,
        /// <summary>
        /// フォームクローズメッセージ
        /// </summary>
        FormClose = 0xFF10,
    }

    /// <summary>
    /// ステータスバー連携用メッセージ定義
    /// </summary>
    public enum StatusMessage
    {
        /// <summary>
        /// 新規登録メッセージ
        /// </summary>
        StatusInsert = 0xFF04,
        /// <summary>
        /// 編集メッセージ
        /// </summary>
        StatusModify,
        /// <summary>
        /// 削除メッセージ
        /// </summary>
        StatusDelete,
        /// <summary>
        /// 検索メッセージ
        /// </summary>
        StatusSearch,
        /// <summary>
        /// 設定メッセージ
        /// </summary>
        StatusSetting,
        /// <summary>
        /// エラーメッセージ
        /// </summary>
        StatusError,
    }
}
