/*
 * Runs the MapExportIDEIPL program as a child process against a scratch tools root and checks each
 * output format it writes from the same town scene. Town writes the content tree and two scene
 * files: a town container with a LOD parent and two children, a prop reference, an interior and
 * its instance, and objects flagged to skip export, IDE or IPL, plus a props scene holding the
 * referenced bench. Run asserts the exit code before returning the output, and Names reads one
 * attribute from each matching child element so that ordered lists can be compared whole. Each
 * test creates and disposes its own root, so no files carry over from one test to the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace MapExport.Tests
{
    /// <summary>
    /// MapExportIDEIPL run as a process on a town container and a prop scene, one test an output option.
    /// </summary>
    public class MapExportIDEIPLTests
    {
        /// <summary>
        /// Scene objects shared by every test: guids #1 to #3 make town_lod the LOD parent of house
        /// and shed, house alone carries an IPL Group of Night, bench_1 references bench in
        /// props.max, int_a_inst places the int_a interior, and helper, no_ide and no_ipl each
        /// carry one of the Dont Export flags.
        /// </summary>
        private const String TOWN = @"
<object name='town_lod' class='object' guid='#1' lodchildren='#2 #3' transform='1 0 0 0 1 0 0 0 1 10 20 0' polycount='50'>
  <attribute name='TXD' value='town_lod_txd'/><attribute name='LOD distance' value='400'/></object>
<object name='house' class='object' guid='#2' lodparent='#1' transform='1 0 0 0 1 0 0 0 1 12 20 0' localbbox='-2 -2 0 2 2 5' polycount='120'>
  <attribute name='TXD' value='house_txd'/><attribute name='LOD distance' value='120'/><attribute name='IPL Group' value='Night'/></object>
<object name='shed' class='object' guid='#3' lodparent='#1' transform='1 0 0 0 1 0 0 0 1 8 20 0' polycount='30'>
  <attribute name='TXD' value='shed_txd'/><attribute name='LOD distance' value='80'/></object>
<object name='bench_1' class='refobject' reffile='props.max' refname='bench' transform='1 0 0 0 1 0 0 0 1 5 5 0'/>
<object name='int_a' class='milo'><object name='desk' class='object'><attribute name='TXD' value='desk_txd'/></object></object>
<object name='int_a_inst' class='milotri' refname='int_a' transform='1 0 0 0 1 0 0 0 1 30 30 0'/>
<object name='helper' class='object'><attribute name='Dont Export' value='true'/><object name='helper_child' class='object'/></object>
<object name='no_ide' class='object'><attribute name='Dont Export IDE' value='true'/></object>
<object name='no_ipl' class='object'><attribute name='Dont Export IPL' value='true'/></object>";

        /// <summary>
        /// A tools root with the town container and the prop scene; returns the town scene path.
        /// </summary>
        private static String Town(ToolsRoot root)
        {
            // Registers town as a Container and props as a Prop in assets/content.xml, and each
            // entry's scene is export/(name).xml, matching the two files written below.
            root.Content("assets", "town:Container", "props:Prop");
            root.Scene("export/props.xml", "<object name='bench' class='object' polycount='20'><attribute name='TXD' value='bench_txd'/></object>");
            return (root.Scene("export/town.xml", TOWN));
        }

        /// <summary>
        /// Fails the test when the exit code differs, so passing 0 or 1 also asserts success or
        /// failure; the returned text is standard output followed by standard error.
        /// </summary>
        private static String Run(ToolsRoot root, int expectedExit, params String[] args)
        {
            String output;
            Assert.Equal(expectedExit, root.Run("MapExportIDEIPL", out output, args));
            return (output);
        }

        [Fact]
        public void ITYPWithAssetCombineAndManifest()
        {
            using (ToolsRoot root = new ToolsRoot())
            {
                String town = Town(root);
                String combine = root.Write("combine.xml", "<assets><asset name='town_combined'><input name='shed'/></asset></assets>");
                // Besides the ITYP, this run passes --profile, which the CSV line count below
                // depends on, and a combine file that names shed as an input of town_combined.
                Run(root, 0, "--nopopups", "--ityp", root.PathOf("out/town.ityp"), "--asset_combine", combine, "--profile", town);

                XElement ityp = XElement.Load(root.PathOf("out/town.ityp"));
                // The main ITYP holds town_lod, shed, int_a, desk and no_ipl in scene order, so
                // house, bench_1, int_a_inst, helper and its child, and no_ide are all absent from
                // it.
                Assert.Equal(new[] { "town_lod", "shed", "int_a", "desk", "no_ipl" }, Names(ityp, "archetype"));
                XElement shed = ityp.Elements("archetype").ElementAt(1);
                // Index 1 is shed, whose lodDist and txd come from its own attributes and whose
                // assetCombine comes from the combine file's input entry.
                Assert.Equal("80 shed_txd town_combined", (String)shed.Attribute("lodDist") + " " + (String)shed.Attribute("txd") + " " + (String)shed.Attribute("assetCombine"));
                // house, the only object with an IPL Group, is written to a sibling file with a
                // _stream suffix, and its localbbox is split into bbMin and bbMax.
                XElement streamed = XElement.Load(root.PathOf("out/town_stream.ityp")).Element("archetype");
                Assert.Equal("house 120 house_txd -2 -2 0 2 2 5", String.Join(" ", streamed.Attribute("name").Value, streamed.Attribute("lodDist").Value,
                    streamed.Attribute("txd").Value, streamed.Attribute("bbMin").Value, streamed.Attribute("bbMax").Value));

                XElement manifest = XElement.Load(root.PathOf("tmp/manifest/town/MapExportAdditions.xml"));
                // The manifest lists both ITYP files by full path, main file first.
                Assert.Equal(new[] { root.PathOf("out/town.ityp"), root.PathOf("out/town_stream.ityp") }, Names(manifest, "File", "path"));
                Assert.Equal(5, File.ReadAllLines(root.PathOf("logs/map_metadata_profile.csv")).Length);

                // A rerun with a missing combine file still exits 0 and only warns, quoting the
                // path exactly as it was passed on the command line.
                Assert.Contains("Warning: Asset Combine input file does not exist: 'nowhere.xml'.",
                    Run(root, 0, "--nopopups", "--ityp", root.PathOf("out/town.ityp"), "--asset_combine", "nowhere.xml", town));
                // The rerun rewrites town.ityp, and shed loses its assetCombine attribute, so
                // nothing from the first run survives in that file.
                Assert.Null(XElement.Load(root.PathOf("out/town.ityp")).Elements("archetype").ElementAt(1).Attribute("assetCombine"));
            }
        }

        [Fact]
        public void IMAPWithStreamingAndPreview()
        {
            using (ToolsRoot root = new ToolsRoot())
            {
                String town = Town(root);
                // A stale imap is placed in the stream folder beforehand, and the assertion near
                // the end checks that this run removed it.
                Directory.CreateDirectory(root.PathOf("stream"));
                root.Write("stream/stale.imap", "<imap/>");
                Run(root, 0, "--nopopups", "--ityp", root.PathOf("out/town.ityp"), "--imap", root.PathOf("out/town.imap"),
                    "--iplstream", root.PathOf("stream"), "--preview", town);

                XElement imap = XElement.Load(root.PathOf("out/town.imap"));
                // Entities follow scene order, with bench_1 resolved to its archetype bench and
                // the milo's desk listed before the int_a instance; no_ide is present while house
                // and no_ipl are not.
                Assert.Equal(new[] { "town_lod", "shed", "bench", "desk", "int_a", "no_ide" }, Names(imap, "entity", "archetype"));
                // Objects with no transform, desk and no_ide, sit at 0 0 0.
                Assert.Equal(new[] { "10 20 0", "8 20 0", "5 5 0", "0 0 0", "30 30 0", "0 0 0" }, Names(imap, "entity", "position"));
                // shed's parentIndex 0 points at town_lod, the first entity; every other entry is
                // -1, town_lod included.
                Assert.Equal(new[] { "-1", "0", "-1", "-1", "-1", "-1" }, Names(imap, "entity", "parentIndex"));
                // Only town_lod and shed belong to a LOD hierarchy here, so every other entity is
                // ORPHANHD.
                Assert.Equal(new[] { "LOD", "HD", "ORPHANHD", "ORPHANHD", "ORPHANHD", "ORPHANHD" }, Names(imap, "entity", "lodLevel"));
                // Entities without a LOD distance attribute (bench, desk, int_a, no_ide) get 100.
                Assert.Equal(new[] { "400", "80", "100", "100", "100", "100" }, Names(imap, "entity", "lodDist"));
                // A null means the attribute is absent: bench comes from the props scene and
                // no_ide is flagged out of IDE.
                Assert.Equal(new[] { "town", "town", null, "town", "town", null }, Names(imap, "entity", "ityp"));

                // The Night group's entity goes into night.imap in the --iplstream folder, and its
                // ityp names the stream ITYP.
                XElement night = XElement.Load(root.PathOf("stream/night.imap")).Element("entity");
                Assert.Equal("house town_stream", night.Attribute("archetype").Value + " " + night.Attribute("ityp").Value);
                // Seven equals the six entities of town.imap plus the one in night.imap.
                Assert.Equal(7, XElement.Load(root.PathOf("stream/town_preview.imap")).Elements("entity").Count());
                Assert.False(File.Exists(root.PathOf("stream/stale.imap")));
                // With both ITYP and IMAP output, the manifest lists four files instead of two.
                Assert.Equal(4, XElement.Load(root.PathOf("tmp/manifest/town/MapExportAdditions.xml")).Elements("File").Count());
            }
        }

        [Fact]
        public void IDEOfAllScenesAndOfOneObjectScene()
        {
            using (ToolsRoot root = new ToolsRoot())
            {
                String town = Town(root);
                // Expected IDE of the town alone: each line is name, txd and LOD distance, with
                // CHANGEME for a missing TXD and 100 for a missing distance; house is included,
                // unlike in the ITYP.
                String ide = "objs\ntown_lod, town_lod_txd, 400\nhouse, house_txd, 120\nshed, shed_txd, 80\nint_a, CHANGEME, 100\ndesk, desk_txd, 100\nno_ipl, CHANGEME, 100\nend\n";
                Run(root, 0, "--nopopups", "--ide", root.PathOf("out/all.ide"), town, root.PathOf("export/props.xml"));
                // With props.xml also given, the bench line comes after all town lines, so --ide
                // gathers every scene passed into a single file.
                Assert.Equal(ide.Replace("end\n", "bench, bench_txd, 100\nend\n"), File.ReadAllText(root.PathOf("out/all.ide")));

                // --ideobject on the town alone writes the same text as the town part of the
                // combined file.
                Run(root, 0, "--nopopups", "--ideobject", root.PathOf("out/town.ide"), town);
                Assert.Equal(ide, File.ReadAllText(root.PathOf("out/town.ide")));
            }
        }

        [Fact]
        public void METAOfExportedObjects()
        {
            using (ToolsRoot root = new ToolsRoot())
            {
                Run(root, 0, "--nopopups", "--meta", root.PathOf("out/town.meta"), Town(root));
                XElement meta = XElement.Load(root.PathOf("out/town.meta"));
                // META lists exactly the objects the IDE lists, in the same order.
                Assert.Equal(new[] { "town_lod", "house", "shed", "int_a", "desk", "no_ipl" }, Names(meta, "object"));
                // house's attributes are kept in the order they were written in the scene, each
                // with its value.
                Assert.Equal(new[] { "TXD", "LOD distance", "IPL Group" }, Names(meta.Elements("object").ElementAt(1), "attribute"));
                Assert.Equal(new[] { "house_txd", "120", "Night" }, Names(meta.Elements("object").ElementAt(1), "attribute", "value"));
            }
        }

        [Fact]
        public void IPLWithAndWithoutSingle()
        {
            using (ToolsRoot root = new ToolsRoot())
            {
                String town = Town(root);
                // Without --single, house goes to night.ipl in the stream folder, and each inst
                // line is name, x, y, z and the same parent index the IMAP test expects.
                Run(root, 0, "--nopopups", "--ipl6", root.PathOf("out/town.ipl"), "--iplstream", root.PathOf("stream"), town);
                Assert.Equal("inst\ntown_lod, 10, 20, 0, -1\nshed, 8, 20, 0, 0\nbench, 5, 5, 0, -1\ndesk, 0, 0, 0, -1\nint_a, 30, 30, 0, -1\nno_ide, 0, 0, 0, -1\nend\n", File.ReadAllText(root.PathOf("out/town.ipl")));
                Assert.Equal("inst\nhouse, 12, 20, 0, -1\nend\n", File.ReadAllText(root.PathOf("stream/night.ipl")));

                Run(root, 0, "--nopopups", "--ipl6", root.PathOf("out/single.ipl"), "--iplstream", root.PathOf("stream2"), "--single", town);
                // With --single, house stays in the main file in scene order, with parent 0
                // pointing at town_lod.
                Assert.Equal("inst\ntown_lod, 10, 20, 0, -1\nhouse, 12, 20, 0, 0\nshed, 8, 20, 0, 0\nbench, 5, 5, 0, -1\ndesk, 0, 0, 0, -1\nint_a, 30, 30, 0, -1\nno_ide, 0, 0, 0, -1\nend\n",
                    File.ReadAllText(root.PathOf("out/single.ipl")));
                // GetFiles throws on a missing folder, so this also requires the run to have
                // created stream2 while writing nothing into it.
                Assert.Empty(Directory.GetFiles(root.PathOf("stream2")));
            }
        }

        [Fact]
        public void StatsOfEachScene()
        {
            using (ToolsRoot root = new ToolsRoot())
            {
                Run(root, 0, "--nopopups", "--genstats", "--mapStream", root.PathOf("stats"), Town(root), root.PathOf("export/props.xml"));
                // Texture stats cover the six IDE objects of the town, and objects without a TXD
                // report CHANGEME.
                Assert.Equal(new[] { "town_lod_txd", "house_txd", "shed_txd", "CHANGEME", "desk_txd", "CHANGEME" },
                    Names(XElement.Load(root.PathOf("stats/TextureStats/town.xml")), "object", "txd"));
                // A missing polycount is reported as 0.
                Assert.Equal(new[] { "50", "120", "30", "0", "0", "0" }, Names(XElement.Load(root.PathOf("stats/GeomStats/town.xml")), "object", "polycount"));
                // Each scene passed gets its own stats file, named after the scene.
                Assert.Equal(new[] { "20" }, Names(XElement.Load(root.PathOf("stats/GeomStats/props.xml")), "object", "polycount"));
            }
        }

        [Fact]
        public void RejectedAndFailedRuns()
        {
            using (ToolsRoot root = new ToolsRoot())
            {
                String town = Town(root);
                // Exit 1 both without any output option and with an output option but no scene;
                // the log is still written and no IDE file is created.
                Run(root, 1, "--nopopups", town);
                Run(root, 1, "--nopopups", "--ide", root.PathOf("out/town.ide"));
                Assert.True(File.Exists(root.PathOf("logs/MapExportIDEIPL.ulog")));
                Assert.False(File.Exists(root.PathOf("out/town.ide")));

                // An existing read-only IDE makes the run abort with exit 1, and the message calls
                // it a scene XML file.
                String ide = root.Write("out/town.ide", "objs\nend\n");
                File.SetAttributes(ide, FileAttributes.ReadOnly);
                Assert.Contains("Error: Fatal serialiser error: Scene XML file: " + ide + " is read-only.  Aborting.",
                    Run(root, 1, "--nopopups", "--ide", ide, town));
            }
        }

        /// <summary>
        /// A missing attribute yields a null entry instead of being skipped, which the ityp
        /// assertion relies on to keep positions aligned.
        /// </summary>
        private static String[] Names(XElement parent, String element, String attribute = "name")
        {
            return (parent.Elements(element).Select(e => (String)e.Attribute(attribute)).ToArray());
        }
    }
}
