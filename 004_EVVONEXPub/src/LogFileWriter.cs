/*
 * Appends text to log files. LogFileWriter keeps one UTF-8 StreamWriter open in append mode and
 * writes and flushes under a single lock. DailyLogFileWriter holds at most one LogFileWriter and
 * replaces it whenever the day string passed to Write changes, so each distinct day value gets its
 * own file. Close releases the open writer, and Write is meant to be called only before Close.
 */
using System.IO;
using System.Text;

namespace EVVONEX.Pub
{
    /// <summary>
    /// 追加写一个日志文件。
    /// </summary>
    public class LogFileWriter
    {
        private readonly object lockObj = new object();
        private StreamWriter writer;

        public LogFileWriter(string fileName)
        {
            // The path is made absolute first, so a bare file name such as "a.log" still yields a
            // directory (the current one). CreateDirectory does nothing when that directory
            // already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            writer = new StreamWriter(fileName, true, Encoding.UTF8);
        }

        public void Write(string text)
        {
            lock (lockObj)
            {
                writer.Write(text);
                // Flushing on every call puts each piece of text on disk at once, at the cost of
                // one flush per write.
                writer.Flush();
            }
        }

        public void Close()
        {
            lock (lockObj)
            {
                if (writer != null) writer.Close();
                writer = null;
            }
        }
    }

    /// <summary>
    /// 按日写日志：目录 path 下，文件名为 前缀_日期.log（日期由 Write 传入，如 "2019-01-01"）。
    /// </summary>
    public class DailyLogFileWriter
    {
        private readonly string path;
        private readonly string prefix;
        private string day;
        private LogFileWriter writer;

        public DailyLogFileWriter(string path, string prefix)
        {
            this.path = path;
            this.prefix = prefix;
        }

        public void Write(string day, string text)
        {
            lock (this)
            {
                // Any difference in the day string opens a new file. For example, "2019-01-01"
                // followed by "2019-01-02" closes the old writer and opens prefix_2019-01-02.log,
                // while a repeated day reuses the open writer.
                if (writer == null || day != this.day)
                {
                    if (writer != null) writer.Close();
                    this.day = day;
                    writer = new LogFileWriter(Path.Combine(path, prefix + "_" + day + ".log"));
                }
                writer.Write(text);
            }
        }

        public void Close()
        {
            lock (this)
            {
                if (writer != null) writer.Close();
                writer = null;
            }
        }
    }
}
