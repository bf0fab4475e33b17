/*
 * Runs SceneXmlEnumMaker as a process and checks the exact list of object names it prints for one
 * scene. OBJECTS mixes a plain object with an xref child, a milo with a room and a counter, a
 * dynamic crate, and objects flagged Dont Export and Dont Export IDE that have children. Names
 * come out in depth-first order; the room, both flagged objects and their children are left out,
 * and in the DLC scene every name gets a dlc1_ prefix.
 */
using System;
using Xunit;

namespace MapExport.Tests
{
    /// <summary>
    /// SceneXmlEnumMaker run as a process on scenes of the core and DLC branches.
    /// </summary>
    public class SceneXmlEnumMakerTests
    {
        private const String OBJECTS = @"
<object name=""bld_01"" class=""object""><object name=""bld_01_part"" class=""xref""/></object>
<object name=""int_shop"" class=""milo""><object name=""shop_room"" class=""mloroom""><object name=""counter"" class=""object""/></object></object>
<object name=""crate"" class=""object""><attribute name=""Is Dynamic"" value=""true""/></object>
<object name=""helper"" class=""object""><attribute name=""Dont Export"" value=""true""/><object name=""helper_child"" class=""object""/></object>
<object name=""no_ide"" class=""container""><attribute name=""Dont Export IDE"" value=""true""/><object name=""no_ide_child"" class=""object""/></object>";

        [Fact]
        public void PrintsExportableNamesOfCoreAndDLCScenes()
        {
            using (ToolsRoot root = new ToolsRoot())
            {
                // Writes a core content.xml with no processes, so none of the scenes below is
                // listed in any content tree.
                root.Content("assets");
                String core = root.Scene("export/hills.xml", OBJECTS);
                String dlc = root.Scene("dlc1/export/dlc_hills.xml", OBJECTS);
                String outside = root.Scene("elsewhere/other.xml", OBJECTS);
                String output;

                Assert.Equal(0, root.Run("SceneXmlEnumMaker", out output, "--nopopups", core));
                Assert.Equal("Message: In project : non DLC\nbld_01\nbld_01_part\nint_shop\ncounter\ncrate\n", output.Replace("\r", ""));

                Assert.Equal(0, root.Run("SceneXmlEnumMaker", out output, "--nopopups", dlc));
                Assert.Contains("In project : DLC\ndlc1_bld_01\ndlc1_bld_01_part\ndlc1_int_shop\ndlc1_counter\ndlc1_crate\n", output.Replace("\r", ""));

                // --dynamiconly keeps only crate, the one object with Is Dynamic set.
                Assert.Equal(0, root.Run("SceneXmlEnumMaker", out output, "--nopopups", "--dynamiconly", core));
                Assert.Equal("Message: In project : non DLC\ncrate\n", output.Replace("\r", ""));

                // A scene outside both export folders prints nothing at all, not even the project
                // message, and still exits 0.
                Assert.Equal(0, root.Run("SceneXmlEnumMaker", out output, "--nopopups", outside));
                Assert.Equal(String.Empty, output);

                // Passing no scene gives exit 3, and the log file is still written.
                Assert.Equal(3, root.Run("SceneXmlEnumMaker", out output, "--nopopups"));
                Assert.True(System.IO.File.Exists(root.PathOf("logs/SceneXmlEnumMaker.ulog")));
            }
        }
    }
}
