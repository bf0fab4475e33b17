using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace MapExport.Tests
{
    /// <summary>
    /// A small tools root in a temporary folder: config with a core and a DLC project, content
    /// trees and scene files written by each test, and the programs run on it as processes.
    /// </summary>
    internal class ToolsRoot : IDisposable
    {
        #region Properties
        public String Root { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public ToolsRoot()
        {
            this.Root = Path.Combine(Path.GetTempPath(), "maptools_" + Guid.NewGuid().ToString("N"));
            this.Write("etc/config.xml", @"<config>
  <project name=""core""><branch name=""dev"" assets=""assets"" export=""export"" common=""common""/></project>
  <project name=""dlc1"" dlc=""true""><branch name=""dev"" assets=""dlc1/assets"" export=""dlc1/export"" common=""dlc1/common""/></project>
</config>");
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Writes a file under the root and returns its full path.
        /// </summary>
        public String Write(String relativePath, String text)
        {
            String path = this.PathOf(relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return (path);
        }

        public String PathOf(String relativePath)
        {
            return (Path.Combine(this.Root, relativePath));
        }

        /// <summary>
        /// Writes a content tree of mapexport processes, one a "name:type[:extra attributes]"
        /// entry, each scene at export/(name).xml.
        /// </summary>
        public void Content(String assets, params String[] maps)
        {
            String inputs = String.Empty;
            foreach (String map in maps)
            {
                String[] parts = map.Split(':');
                inputs += String.Format("<process type=\"mapexport\"><input name=\"{0}\" type=\"{1}\" scenexml=\"{0}.xml\" {2}/><output name=\"{0}.zip\"/></process>\n",
                    parts[0], parts[1], parts.Length > 2 ? parts[2] : String.Empty);
            }
            this.Write(assets + "/content.xml", "<content>\n" + inputs + "</content>");
        }

        /// <summary>
        /// Writes a scene file holding the objects given; #n stands for the n-th guid.
        /// </summary>
        public String Scene(String relativePath, String objects, String materials = "")
        {
            String text = "<scene><materials>" + materials + "</materials><objects>" + objects + "</objects></scene>";
            return (this.Write(relativePath, Regex.Replace(text, "#([0-9]+)", m => "00000000-0000-0000-0000-" + m.Groups[1].Value.PadLeft(12, '0'))));
        }

        /// <summary>
        /// Runs a program's built dll with TOOLS_ROOT set to this root; returns the exit code and
        /// the standard output.
        /// </summary>
        public int Run(String program, out String output, params String[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet");
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program + ".dll"));
            foreach (String arg in args)
                info.ArgumentList.Add(arg);
            info.Environment["TOOLS_ROOT"] = this.Root;
            info.WorkingDirectory = this.Root;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process process = Process.Start(info))
            {
                System.Threading.Tasks.Task<String> error = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                output += error.Result;
                return (process.ExitCode);
            }
        }

        public void Dispose()
        {
            if (Directory.Exists(this.Root))
                Directory.Delete(this.Root, true);
        }
        #endregion // Public Methods
    }
}
