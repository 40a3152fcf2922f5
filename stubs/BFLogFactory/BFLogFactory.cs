// Stand-in for the BFLogFactory logging library (not served by any registry): a small working
// replacement with only the members this program calls. Each LogWriter appends its lines to
// <application folder>/Log/<name>/<yyyyMMdd>.log; once LogQueue.Instance().Register() has run,
// lines are queued and written by one background thread.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;

namespace BFLogFactory
{
    public enum Enm_DbConnName
    {
        CRMDB
    }

    public class LogWriter
    {
        private readonly string _dir;

        public LogWriter(string name)
        {
            _dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", name);
        }

        public void Info(string title, params object[] obj) => Write("INFO", title, obj);

        public void Error(string title, params object[] obj) => Write("ERROR", title, obj);

        private void Write(string level, string title, object[] obj)
        {
            var sb = new StringBuilder();
            sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(' ').Append(level).Append(' ').Append(title);
            if (obj != null)
                foreach (var o in obj)
                    sb.Append(" | ").Append(o);
            LogQueue.Instance().Add(Path.Combine(_dir, DateTime.Now.ToString("yyyyMMdd") + ".log"), sb.ToString());
        }
    }

    public class LogQueue
    {
        private static readonly LogQueue _instance = new LogQueue();
        private readonly BlockingCollection<Tuple<string, string>> _lines = new BlockingCollection<Tuple<string, string>>();
        private Thread _thread;

        public static LogQueue Instance() => _instance;

        /// <summary>Starts the background thread that writes the queued lines.</summary>
        public void Register()
        {
            lock (this)
            {
                if (_thread != null) return;
                _thread = new Thread(() =>
                {
                    foreach (var line in _lines.GetConsumingEnumerable())
                        Append(line.Item1, line.Item2);
                }) { IsBackground = true, Name = "BFLogFactory.LogQueue" };
                _thread.Start();
            }
        }

        internal void Add(string file, string line)
        {
            if (_thread != null) _lines.Add(Tuple.Create(file, line));
            else Append(file, line);
        }

        private static void Append(string file, string line)
        {
            try
            {
                lock (_instance)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.AppendAllText(file, line + Environment.NewLine, Encoding.UTF8);
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
