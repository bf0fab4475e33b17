// Stand-in for the maker's RSG.SceneXml.MapExport.Util IDE reader: the object and TXD names of
// every *.ide file under a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RSG.SceneXml.MapExport.Util
{
    /// <summary>
    /// Reads the objs sections ("name, txd, lodDistance" lines) of the IDE files under a folder;
    /// names are kept in lower case, keyed by IDE file name without extension.
    /// </summary>
    public class IDEReaderBasic
    {
        #region Properties
        public Dictionary<String, List<String>> ObjectNames { get; private set; }
        public Dictionary<String, List<String>> TXDNames { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public IDEReaderBasic(String folder)
        {
            this.ObjectNames = new Dictionary<String, List<String>>();
            this.TXDNames = new Dictionary<String, List<String>>();
            foreach (String filename in Directory.GetFiles(folder, "*.ide", SearchOption.AllDirectories))
            {
                List<String> objects = new List<String>();
                List<String> txds = new List<String>();
                bool inObjs = false;
                foreach (String line in File.ReadLines(filename).Select(l => l.Trim()))
                {
                    if (line == "objs" || line == "end")
                    {
                        inObjs = (line == "objs");
                        continue;
                    }
                    String[] fields = line.Split(',').Select(f => f.Trim().ToLower()).ToArray();
                    if (!inObjs || fields.Length < 2)
                        continue;
                    objects.Add(fields[0]);
                    if (!txds.Contains(fields[1]))
                        txds.Add(fields[1]);
                }
                this.ObjectNames[Path.GetFileNameWithoutExtension(filename)] = objects;
                this.TXDNames[Path.GetFileNameWithoutExtension(filename)] = txds;
            }
        }
        #endregion // Constructor(s)
    }
} // RSG.SceneXml.MapExport.Util
