/*
 * Writes timestamped log lines to per-level daily files in a Logs\Driver folder under the
 * application base directory. Info, Debug and Error each compare the static Level with their own
 * threshold and then call WriteLog. WriteLog creates the folder when missing and appends one line
 * per call to a file named by level and day, such as Info_yyyy-MM-dd.log.
 */
using System;
using System.IO;

namespace ValraNia.Log
{
    public class LogUtils
    {
        private const String LogFolder = @"Logs\Driver";
        /// <summary>
        /// Resolved once, when the class is first used.
        /// </summary>
        private static String LogPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, LogFolder);
        /// <summary>
        /// 调试
        /// </summary>
        public const int DebugLevel = 0;
        /// <summary>
        /// 信息
        /// </summary>
        public const int InfoLevel = 1;
        /// <summary>
        /// 错误
        /// </summary>
        public const int ErrorLevel = 2;
        /// <summary>
        /// 记录日志等级
        /// </summary>
        public static int Level = DebugLevel;

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="msg"></param>
        public static void Info(String msg)
        {
            // Lower Level values let more through: the default DebugLevel writes every kind of
            // entry, while ErrorLevel writes only errors.
            if (Level <= InfoLevel)
            {
                WriteLog("Info", msg);
            }
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="msg"></param>
        public static void Debug(String msg)
        {
            if (Level <= DebugLevel)
            {
                WriteLog("Debug", msg);
            }
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="ex"></param>
        public static void Error(String msg, Exception ex = null)
        {
            if (Level <= ErrorLevel)
            {
                if (ex != null)
                {
                    // The exception's ToString, which includes its stack trace, follows the
                    // message on the same line.
                    msg = String.Format("[{0}] => {1}", msg, ex);
                }
                WriteLog("Error", msg);
            }
        }

        private static void CheckPath()
        {
            if (!String.IsNullOrEmpty(LogPath) && !Directory.Exists(LogPath))
            {
                Directory.CreateDirectory(LogPath);
            }
        }

        private static void WriteLog(String fileName, String msg)
        {
            try
            {
                CheckPath();
                var time = DateTime.Now;
                var date = time.ToString("yyyy-MM-dd");
                fileName += "_" + date + ".log";
                // Opened in append mode and disposed after each line, so no handle is held between
                // calls; an I/O failure propagates to the caller.
                using (StreamWriter sw = new StreamWriter(Path.Combine(LogPath, fileName), true))
                {
                    //写入数据
                    sw.WriteLine(time.ToString("yyyy-MM-dd HH:mm:ss") + ": " + msg);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
