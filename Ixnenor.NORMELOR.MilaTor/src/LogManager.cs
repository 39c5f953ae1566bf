/*
 * Appends timestamped lines to one log file per enum value, in a Log folder beside the assembly,
 * through a single lazily created instance. One lock guards both instance creation and every
 * write, so writes from different threads run one at a time and their lines do not interleave.
 */
using System;
using System.IO;

namespace Ixnenor.NORMELOR.MilaTor
{
    /// <summary>
    /// 日志管理：按设备写日志文件（程序集目录下 Log\Scale.log、Log\Printer.log）
    /// </summary>
    public class LogManager
    {
        /// <summary>
        /// 日志文件
        /// </summary>
        public enum LogFile
        {
            Scale,
            Printer
        }

        private static LogManager instance = null;
        private static readonly object _lock = new object();

        /// <summary>
        /// 获取类的实例
        /// </summary>
        public static LogManager GetInstance()
        {
            lock (_lock)
            {
                if (instance == null)
                    instance = new LogManager();
                return instance;
            }
        }

        private LogManager()
        {
        }

        /// <summary>
        /// 在日志文件末尾写一行，行首为日期时间
        /// </summary>
        public void WriteLog(LogFile file, String text)
        {
            String dir = Path.Combine(Path.GetDirectoryName(typeof(LogManager).Assembly.Location), "Log");
            // The enum name becomes the file name, so Printer writes to Printer.log. The folder is
            // created on every call if it is missing.
            String path = Path.Combine(dir, file.ToString() + ".log");
            lock (_lock)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
            }
        }
    }
}
