/*
 * One lazily made shared instance appends each message to LOG/MWHouseholdLedger.log under the
 * working directory, as one line led by the local time in yyyy/MM/dd HH:mm:ss.
 */
using System;
using System.IO;

namespace MW_LogWriter
{
    public class MWLogWriter
    {
        private static MWLogWriter oLogInstance = null;

        // ログファイル保存用フォルダ
        private const string LogDirectoryPath = "LOG";

        public static MWLogWriter Instance()
        {
            if (oLogInstance == null)
            {
                oLogInstance = new MWLogWriter();
            }

            return oLogInstance;
        }

        public void LogWrite(string sMessage)
        {
            // CreateDirectory does nothing when LOG already exists, so every write can safely call
            // it first.
            Directory.CreateDirectory(LogDirectoryPath);
            File.AppendAllText(Path.Combine(LogDirectoryPath, "MWHouseholdLedger.log"),
                               DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " " + sMessage + Environment.NewLine);
        }
    }
}
