// Stand-in for the maker's RSG.Base.Configuration library: the tools root configuration read
// from <TOOLS_ROOT>/etc/config.xml and the command line options shared by every program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RSG.Base.OS;

namespace RSG.Base.Configuration
{
    #region Interfaces
    /// <summary>
    /// The tools configuration: its projects and the tools root folders.
    /// </summary>
    public interface IConfig
    {
        IProject CoreProject { get; }
        String ToolsConfig { get; }
        String ToolsLogs { get; }
        String ToolsTemp { get; }
        IDictionary<String, IProject> AllProjects();
    }

    /// <summary>
    /// A project (core or DLC) and its branches.
    /// </summary>
    public interface IProject
    {
        String Name { get; }
        bool IsDLC { get; }
        IDictionary<String, IBranch> Branches { get; }
        IBranch DefaultBranch { get; }
        IConfig Config { get; }
    }

    /// <summary>
    /// A branch of a project with its absolute asset, export and common data folders.
    /// </summary>
    public interface IBranch
    {
        String Name { get; }
        IProject Project { get; }
        String Assets { get; }
        String Export { get; }
        String Common { get; }
    }
    #endregion // Interfaces

    #region Implementation
    /// <summary>
    /// Configuration read from the tools root named by TOOLS_ROOT (the current folder when it is
    /// unset).
    /// </summary>
    public class Config : IConfig
    {
        #region Properties
        public String ToolsRoot { get; private set; }
        public String ToolsConfig { get { return Path.Combine(this.ToolsRoot, "etc"); } }
        public String ToolsLogs { get { return Path.Combine(this.ToolsRoot, "logs"); } }
        public String ToolsTemp { get { return Path.Combine(this.ToolsRoot, "tmp"); } }

        /// <summary>
        /// The first project that is not DLC.
        /// </summary>
        public IProject CoreProject
        {
            get { return this.m_Projects.Values.FirstOrDefault(p => !p.IsDLC); }
        }
        #endregion // Properties

        #region Member Data
        private readonly Dictionary<String, IProject> m_Projects = new Dictionary<String, IProject>();
        #endregion // Member Data

        #region Constructor(s)
        public Config()
        {
            String root = Environment.GetEnvironmentVariable("TOOLS_ROOT");
            this.ToolsRoot = Path.GetFullPath(String.IsNullOrEmpty(root) ? "." : root);
            XDocument doc = XDocument.Load(Path.Combine(this.ToolsConfig, "config.xml"));
            foreach (XElement projectElem in doc.Root.Elements("project"))
            {
                Project project = new Project(this, (String)projectElem.Attribute("name"),
                    (bool?)projectElem.Attribute("dlc") ?? false);
                foreach (XElement branchElem in projectElem.Elements("branch"))
                {
                    Branch branch = new Branch(project, (String)branchElem.Attribute("name"),
                        this.RootPath(branchElem, "assets"), this.RootPath(branchElem, "export"),
                        this.RootPath(branchElem, "common"));
                    project.Branches.Add(branch.Name, branch);
                }
                this.m_Projects.Add(project.Name, project);
            }
        }
        #endregion // Constructor(s)

        #region Public Methods
        public IDictionary<String, IProject> AllProjects()
        {
            return (this.m_Projects);
        }
        #endregion // Public Methods

        #region Private Methods
        private String RootPath(XElement elem, String name)
        {
            return (Path.GetFullPath(Path.Combine(this.ToolsRoot, (String)elem.Attribute(name) ?? String.Empty)));
        }
        #endregion // Private Methods
    }

    /// <summary>
    /// A project of the configuration.
    /// </summary>
    internal class Project : IProject
    {
        public String Name { get; private set; }
        public bool IsDLC { get; private set; }
        public IDictionary<String, IBranch> Branches { get; private set; }
        public IBranch DefaultBranch { get { return this.Branches.Values.FirstOrDefault(); } }
        public IConfig Config { get; private set; }

        public Project(IConfig config, String name, bool isDLC)
        {
            this.Config = config;
            this.Name = name;
            this.IsDLC = isDLC;
            this.Branches = new Dictionary<String, IBranch>();
        }
    }

    /// <summary>
    /// A branch of a project.
    /// </summary>
    internal class Branch : IBranch
    {
        public String Name { get; private set; }
        public IProject Project { get; private set; }
        public String Assets { get; private set; }
        public String Export { get; private set; }
        public String Common { get; private set; }

        public Branch(IProject project, String name, String assets, String export, String common)
        {
            this.Project = project;
            this.Name = name;
            this.Assets = assets;
            this.Export = export;
            this.Common = common;
        }
    }
    #endregion // Implementation

    /// <summary>
    /// GNU style command line options: --name value, --name=value and flags. Every program also
    /// understands --project, --branch, --build and --nopopups.
    /// </summary>
    public class CommandOptions
    {
        #region Constants
        private static readonly LongOption[] COMMON_OPTIONS = new LongOption[] {
            new LongOption("project", LongOption.ArgType.Required, "Project name."),
            new LongOption("branch", LongOption.ArgType.Required, "Branch name."),
            new LongOption("build", LongOption.ArgType.Required, "Build folder."),
            new LongOption("nopopups", LongOption.ArgType.None, "No dialogs."),
        };
        #endregion // Constants

        #region Properties
        /// <summary>
        /// The arguments that are not options.
        /// </summary>
        public IEnumerable<String> TrailingArguments { get; private set; }

        public IConfig Config
        {
            get
            {
                if (null == this.m_Config)
                    this.m_Config = new Config();
                return (this.m_Config);
            }
        }

        /// <summary>
        /// The project named by --project; the core project when none is given.
        /// </summary>
        public IProject Project
        {
            get
            {
                String name = this["project"] as String;
                return (null == name ? this.Config.CoreProject : this.Config.AllProjects()[name]);
            }
        }

        /// <summary>
        /// The core project's branch named by --branch; its default branch when none is given.
        /// </summary>
        public IBranch Branch
        {
            get
            {
                IProject core = this.Config.CoreProject;
                String name = this["branch"] as String;
                return (null == name ? core.DefaultBranch : core.Branches[name]);
            }
        }

        public bool NoPopups { get { return this.ContainsOption("nopopups"); } }

        /// <summary>
        /// The value of an option: its text, true for a flag, an empty string for an option
        /// given without its value, null for an option not given.
        /// </summary>
        public Object this[String name]
        {
            get
            {
                Object value;
                return (this.m_Values.TryGetValue(name, out value) ? value : null);
            }
        }
        #endregion // Properties

        #region Member Data
        private readonly Dictionary<String, Object> m_Values = new Dictionary<String, Object>();
        private IConfig m_Config;
        #endregion // Member Data

        #region Constructor(s)
        public CommandOptions(String[] args, LongOption[] longOptions)
        {
            List<String> trailing = new List<String>();
            for (int n = 0; n < args.Length; ++n)
            {
                String arg = args[n];
                if (!arg.StartsWith("--") || arg.Length == 2)
                {
                    trailing.Add(arg);
                    continue;
                }
                String name = arg.Substring(2);
                String value = null;
                int equals = name.IndexOf('=');
                if (equals >= 0)
                {
                    value = name.Substring(equals + 1);
                    name = name.Substring(0, equals);
                }
                // An option that no list declares is taken as a flag.
                LongOption option = longOptions.Concat(COMMON_OPTIONS).FirstOrDefault(o => o.Name == name);
                LongOption.ArgType type = (null == option ? LongOption.ArgType.None : option.Type);
                if (type == LongOption.ArgType.None)
                    this.m_Values[name] = true;
                else if (null != value)
                    this.m_Values[name] = value;
                else if (type == LongOption.ArgType.Required && n + 1 < args.Length)
                    this.m_Values[name] = args[++n];
                else
                    this.m_Values[name] = String.Empty;
            }
            this.TrailingArguments = trailing;
        }
        #endregion // Constructor(s)

        #region Public Methods
        public bool ContainsOption(String name)
        {
            return (this.m_Values.ContainsKey(name));
        }
        #endregion // Public Methods
    }
} // RSG.Base.Configuration
