// Stand-in for the maker's RSG.Base.Logging library: one log for the process, written as one
// line an entry to standard output and to the universal log file under the tools root.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace RSG.Base.Logging
{
    /// <summary>
    /// The process log; every entry goes to each target that LogFactory has created.
    /// </summary>
    public class UniversalLog
    {
        #region Properties
        /// <summary>
        /// An error or exception was logged since LogFactory.Initialize.
        /// </summary>
        public bool HasErrors { get; internal set; }

        /// <summary>
        /// A warning was logged since LogFactory.Initialize.
        /// </summary>
        public bool HasWarnings { get; internal set; }
        #endregion // Properties

        #region Member Data
        internal readonly List<TextWriter> Targets = new List<TextWriter>();
        private readonly Stack<KeyValuePair<String, Stopwatch>> m_Profiles = new Stack<KeyValuePair<String, Stopwatch>>();
        #endregion // Member Data

        #region Public Methods
        public void Message(String message, params Object[] args)
        {
            this.Write("Message", null, message, args);
        }

        public void MessageCtx(String context, String message, params Object[] args)
        {
            this.Write("Message", context, message, args);
        }

        public void Warning(String message, params Object[] args)
        {
            this.WarningCtx(null, message, args);
        }

        public void WarningCtx(String context, String message, params Object[] args)
        {
            this.HasWarnings = true;
            this.Write("Warning", context, message, args);
        }

        public void ErrorCtx(String context, String message, params Object[] args)
        {
            this.HasErrors = true;
            this.Write("Error", context, message, args);
        }

        public void Exception(Exception ex, String message, params Object[] args)
        {
            this.ToolExceptionCtx(null, ex, message, args);
        }

        public void ToolExceptionCtx(String context, Exception ex, String message, params Object[] args)
        {
            this.HasErrors = true;
            this.Write("Error", context, Format(message, args) + ": " + ex.Message, null);
        }

        /// <summary>
        /// Starts timing a section; ProfileEnd logs its time.
        /// </summary>
        public void Profile(String message, params Object[] args)
        {
            this.m_Profiles.Push(new KeyValuePair<String, Stopwatch>(Format(message, args), Stopwatch.StartNew()));
        }

        public void ProfileEnd()
        {
            KeyValuePair<String, Stopwatch> profile = this.m_Profiles.Pop();
            this.Write("Profile", null, "{0} {1} ms", new Object[] { profile.Key, profile.Value.ElapsedMilliseconds });
        }
        #endregion // Public Methods

        #region Private Methods
        private static String Format(String message, Object[] args)
        {
            return ((null == args || 0 == args.Length) ? message : String.Format(message, args));
        }

        private void Write(String level, String context, String message, Object[] args)
        {
            String line = String.IsNullOrEmpty(context) ?
                String.Format("{0}: {1}", level, Format(message, args)) :
                String.Format("{0}: {1}: {2}", level, context, Format(message, args));
            foreach (TextWriter target in this.Targets)
            {
                target.WriteLine(line);
                target.Flush();
            }
        }
        #endregion // Private Methods
    }

    /// <summary>
    /// Static access to the process log.
    /// </summary>
    public static class Log
    {
        #region Properties
        public static UniversalLog StaticLog { get; internal set; } = new UniversalLog();
        #endregion // Properties

        #region Static Methods
        public static void Message(String message, params Object[] args)
        {
            StaticLog.Message(message, args);
        }

        public static void Exception(Exception ex, String message, params Object[] args)
        {
            StaticLog.Exception(ex, message, args);
        }

        public static void Log__Message(String message, params Object[] args)
        {
            StaticLog.Message(message, args);
        }

        public static void Log__MessageCtx(String context, String message, params Object[] args)
        {
            StaticLog.MessageCtx(context, message, args);
        }

        public static void Log__Warning(String message, params Object[] args)
        {
            StaticLog.Warning(message, args);
        }

        public static void Log__Exception(Exception ex, String message, params Object[] args)
        {
            StaticLog.Exception(ex, message, args);
        }
        #endregion // Static Methods
    }

    /// <summary>
    /// Creates the log and its targets.
    /// </summary>
    public static class LogFactory
    {
        #region Static Methods
        /// <summary>
        /// Starts a new process log with no targets.
        /// </summary>
        public static void Initialize(String logDirectory = null, bool universal = true)
        {
            Log.StaticLog = new UniversalLog();
        }

        /// <summary>
        /// Prints each entry of the log to standard output.
        /// </summary>
        public static void CreateApplicationConsoleLogTarget()
        {
            Log.StaticLog.Targets.Add(Console.Out);
        }

        /// <summary>
        /// Writes each entry of the log to logs/(program name).ulog under the tools root; the file
        /// is created at once.
        /// </summary>
        public static void CreateUniversalLogFile(UniversalLog log)
        {
            String root = Environment.GetEnvironmentVariable("TOOLS_ROOT");
            String logs = Path.Combine(String.IsNullOrEmpty(root) ? "." : root, "logs");
            Directory.CreateDirectory(logs);
            String name = Assembly.GetEntryAssembly().GetName().Name;
            log.Targets.Add(new StreamWriter(Path.Combine(logs, name + ".ulog"), false));
        }

        /// <summary>
        /// Closes the log's files.
        /// </summary>
        public static void ApplicationShutdown()
        {
            foreach (TextWriter target in Log.StaticLog.Targets)
            {
                if (target != Console.Out)
                    target.Dispose();
            }
            Log.StaticLog.Targets.Clear();
        }
        #endregion // Static Methods
    }

    /// <summary>
    /// Logs entries about an XML element, with the element's name (and line, when the document
    /// was loaded with line information) as the context.
    /// </summary>
    public static class LogXmlInfo
    {
        public static void Warning(UniversalLog log, XElement element, String message, params Object[] args)
        {
            IXmlLineInfo info = element;
            String context = info.HasLineInfo() ? String.Format("{0} ({1})", element.Name, info.LineNumber) : element.Name.ToString();
            log.WarningCtx(context, message, args);
        }
    }
} // RSG.Base.Logging
