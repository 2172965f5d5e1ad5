/*
 * Writes timestamped lines to one log file per day in a "logs" folder under the application base
 * directory, and prunes old files. WriterNormalLog and WriterExceptionLog both go through the
 * private WriterLog, which opens the current day's file in append mode for every line.
 * WriterExceptionLog first prefixes the caller's class, method and line number. DeleteLog is the
 * only place that creates the folder; until it exists, WriterLog swallows the failure and lines
 * are dropped.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace lanrilin.Controls
{
    public class Log
    {
        /// <summary>
        /// Retention in days: a file named for day X is deleted once today is X+30 or later, and
        /// kept at X+29.
        /// </summary>
        private static int _tempLogDay = 30;
        private static string _logDirectory = "logs";
        public static DateTime LastLogDate { get; set; }
        public static string LogDirectory
        {
            get
            {
                // The trailing backslash lets callers append a bare file name.
                return AppDomain.CurrentDomain.BaseDirectory + _logDirectory + "\\";
            }
        }

        /**
        * 删除一个月之前的日志文件
        * 
        * 
        */
        public static void DeleteLog()
        {
            //没有找到日志文件夹,就直接创建,不用删除了
            if (!Directory.Exists(LogDirectory))
            {
                Directory.CreateDirectory(LogDirectory);
            }
            else
            {
                try
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(LogDirectory);
                    foreach (FileInfo fileInfo in directoryInfo.GetFiles())
                    {
                        //检查连续的天数,最大天数,如果文件日期大于最大天数,就删除
                        LastLogDate = DateTime.Now;
                        // The name without its extension must be exactly yyyyMMdd. Any other name
                        // throws, and so does a name with no dot. The catch then ends the loop, so
                        // files not yet checked survive this run.
                        DateTime tempFileDate = DateTime.ParseExact(fileInfo.Name.Substring(0,
                            fileInfo.Name.LastIndexOf(".")), "yyyyMMdd", null);
                        // LastLogDate is reset to now for every file, so after the loop it only
                        // reflects the later of now and the last file checked.
                        LastLogDate = tempFileDate > LastLogDate ? tempFileDate : LastLogDate;
                        if (tempFileDate.AddDays(_tempLogDay) <= DateTime.Today)
                        {
                            fileInfo.Delete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriterLog("清除过期日志异常:" + ex.Message);
                }
            }
            WriterNormalLog("清理过期日志文件");
        }

        /**
        * 写异常日志
        * 
        * 
        * @param log  异常内容
        * 
        */
        public static void WriterExceptionLog(string log)
        {
            // Passing true captures file and line info; frame 1 is the direct caller of this
            // method.
            StackTrace ss = new StackTrace(true);
            Type clsType = ss.GetFrame(1).GetMethod().DeclaringType;
            int Line = ss.GetFrame(1).GetFileLineNumber();
            string TheMethodName = ss.GetFrame(1).GetMethod().Name;
            log = "类:" + clsType.FullName + "函数:" + TheMethodName + "行:" + Line + "中出现异常,异常信息如下:" + log;
            WriterLog("异常:" + log);
        }

        /**
        * 写正常日志
        * 
        * 
        * @param log 日志内容
        */

        public static void WriterNormalLog(string log)
        {
            WriterLog(log);
        }

        private static void WriterLog(string log)
        {
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                // The file name comes from today's date, so logging rolls to a new file at
                // midnight. FileShare.ReadWrite lets other handles open the same file meanwhile.
                fs = new FileStream(LogDirectory + DateTime.Today.ToString("yyyyMMdd") + ".log",
                                    FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                sw = new StreamWriter(fs);
                sw.WriteLine(DateTime.Now.ToString() + ":" + log);
                sw.Flush();
                sw.Close();
                fs.Close();
            }
            catch (Exception)
            {
                // On failure, whatever was opened is closed and the line is dropped without
                // rethrowing, so logging never throws to callers.
                if (sw != null) sw.Close();
                if (fs != null) fs.Close();
            }
        }
    }
}
