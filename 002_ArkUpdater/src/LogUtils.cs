/*
 * Appends timestamped, level-tagged lines to one text log file in the application folder, or in a
 * folder set through SetLogFolder, and rotates that file when the day changes. Every level helper
 * funnels into Log, which holds one lock across both the rotation check and the append, so
 * concurrent callers never interleave a rotation with a write. Failures in rotation or writing are
 * printed to the console and swallowed, so logging never throws to the caller.
 */
using System;
using System.IO;

namespace ArkUpdater
{
    /** @class LogUtils
     * Класс для логирования выполнения программы.
     */
    public class LogUtils
    {
        /// <summary>
        /// Severity passed to Log; FATAL, ERROR, WARNING and DEBUG get a tag in the written line,
        /// while INFO falls to the untagged default branch.
        /// </summary>
        public enum LogLevel
        {
            INFO = 1,
            DEBUG = 2,
            WARNING = 3,
            ERROR = 4,
            FATAL = 5
        }

        private static string logFolder = AppDomain.CurrentDomain.BaseDirectory;     // папка с файлом лога

        private static string logFile = AppDomain.CurrentDomain.BaseDirectory + FILENAME;       // файл лога
        /// <summary>
        /// Starts as the default DateTime (year 1), which the year check in Log uses to skip
        /// rotation on the first write after start.
        /// </summary>
        private static DateTime lastWriteDate;                                                         // время последней записи
        private static Object monitor = new Object();                   // монитор для синхронизации

        private const string FILENAME = "akrserverupd.txt";                     // имя файла лога

        /// <summary>
        /// Changes both the backup folder and the live file path; lines written before the call
        /// stay in the previous folder.
        /// </summary>
        internal static void SetLogFolder(string folder)
        {
            logFolder = folder;
            logFile = Path.Combine(folder, FILENAME);
        }

        public static void Debug(string msg)
        {
            Log(msg, LogLevel.DEBUG);
        }

        public static void Info(string msg)
        {
            Info(msg, "");
        }

        public static void Info(string msg, string path)
        {
            Log(msg, LogLevel.INFO);
        }

        public static void Warn(string err)
        {
            Log(err, LogLevel.WARNING);
        }

        public static void Error(Exception ex)
        {
            Log(ex.ToString(), LogLevel.ERROR);
        }

        public static void Error(string err)
        {
            Log(err, LogLevel.ERROR);
        }

        public static void Fatal(string err)
        {
            Log(err, LogLevel.FATAL);
        }


        /** @function Log
         *  Метод записывает сообщение в лог.
         *  @param [info] - текст сообщения
         *  @param [level] - важность сообщения от INFO до FATAL.
         */
        public static void Log(string info, LogLevel level)
        {
            lock (monitor)
            {
                // проверка логифайла
                if (lastWriteDate.Day != DateTime.Now.Day && lastWriteDate.Year > 2000)
                {
                    try
                    {
                        var logBackup = Path.Combine(logFolder, FILENAME + lastWriteDate.ToString("yyyyMMdd") + ".txt");
                        if (File.Exists(logFile))
                        {
                            if (File.Exists(logBackup))
                            {
                                File.AppendAllText(logBackup, File.ReadAllText(logFile));
                                File.Delete(logFile);
                            }
                            else
                            {
                                File.Move(logFile, logBackup);
                            }
                        }
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine(e1.ToString());
                    }
                }

                // Set before the write, so a failed append still counts as the last write for
                // rotation.
                lastWriteDate = DateTime.Now;
                try
                {
                    switch (level)
                    {
                        case LogLevel.FATAL: File.AppendAllText(logFile, DateTime.Now.ToString() + " - FATAL - " + info + Environment.NewLine); break;
                        case LogLevel.ERROR: File.AppendAllText(logFile, DateTime.Now.ToString() + " - ERROR - " + info + Environment.NewLine); break;
                        case LogLevel.WARNING: File.AppendAllText(logFile, DateTime.Now.ToString() + " - WARNING - " + info + Environment.NewLine); break;
                        case LogLevel.DEBUG: File.AppendAllText(logFile, DateTime.Now.ToString() + " - DEBUG - " + info + Environment.NewLine); break;
                        default: File.AppendAllText(logFile, DateTime.Now.ToString() + " - " + info + Environment.NewLine); break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
        }
    }
}
