// Stand-in for the maker's RSG.Base.Profiling library: a profiler that times named tasks and
// writes one CSV line a task, and a stub profiler that writes nothing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace RSG.Base.Profiling
{
    /// <summary>
    /// A timed task.
    /// </summary>
    public interface ITask
    {
        String Name { get; }
        TimeSpan Elapsed { get; }
    }

    /// <summary>
    /// Times tasks and writes their times.
    /// </summary>
    public interface IProfiler
    {
        ITask StartTask(String name);
        void StopTask(ITask task);
        void WriteLog(String filename);
    }

    /// <summary>
    /// Creates profilers.
    /// </summary>
    public static class ProfilerFactory
    {
        public static IProfiler CreateProfiler()
        {
            return (new Profiler(true));
        }

        public static IProfiler CreateStubProfiler()
        {
            return (new Profiler(false));
        }
    }

    /// <summary>
    /// Times each task; WriteLog writes "name,milliseconds" a task when the profiler is enabled.
    /// </summary>
    internal class Profiler : IProfiler
    {
        #region Nested Types
        private class Task : ITask
        {
            public String Name { get; set; }
            public Stopwatch Watch { get; set; }
            public TimeSpan Elapsed { get { return this.Watch.Elapsed; } }
        }
        #endregion // Nested Types

        #region Member Data
        private readonly bool m_Enabled;
        private readonly List<ITask> m_Tasks = new List<ITask>();
        #endregion // Member Data

        #region Constructor(s)
        public Profiler(bool enabled)
        {
            this.m_Enabled = enabled;
        }
        #endregion // Constructor(s)

        #region IProfiler Methods
        public ITask StartTask(String name)
        {
            Task task = new Task() { Name = name, Watch = Stopwatch.StartNew() };
            this.m_Tasks.Add(task);
            return (task);
        }

        public void StopTask(ITask task)
        {
            ((Task)task).Watch.Stop();
        }

        public void WriteLog(String filename)
        {
            if (!this.m_Enabled)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            using (StreamWriter writer = new StreamWriter(filename))
            {
                foreach (ITask task in this.m_Tasks)
                    writer.WriteLine("{0},{1}", task.Name, task.Elapsed.TotalMilliseconds);
            }
        }
        #endregion // IProfiler Methods
    }
} // RSG.Base.Profiling
