/*
 * Runs MapExportValidation as a process on three sections and checks its exit code and messages.
 * err_sec exists in both the core and dlc1 trees with a tower tagged New DLC, and warn_sec holds a
 * wall whose world bbox spans 600 units along x. The core run of err_sec reports an error,
 * warn_sec reports only a warning yet exits 1, the dlc1 run of the same tower passes, and a run
 * with no scene exits 1.
 */
using System;
using Xunit;

namespace MapExport.Tests
{
    /// <summary>
    /// MapExportValidation run as a process on map sections.
    /// </summary>
    public class MapExportValidationTests
    {
        [Fact]
        public void ValidatesSectionsAndSetsTheExitCodeFromTheLog()
        {
            using (ToolsRoot root = new ToolsRoot())
            {
                // err_sec is listed in both content trees, so the same section name resolves under
                // each project's export folder.
                root.Content("assets", "err_sec:Container", "warn_sec:Container");
                root.Content("dlc1/assets", "err_sec:Container");
                String newDlc = @"<object name=""tower"" class=""object"" worldbbox=""-1 -1 -1 1 1 1"">
                    <attribute name=""TXD"" value=""tower_txd""/><attribute name=""New DLC"" value=""true""/></object>";
                String errSec = root.Scene("export/err_sec.xml", newDlc);
                String dlcSec = root.Scene("dlc1/export/err_sec.xml", newDlc);
                String warnSec = root.Scene("export/warn_sec.xml", @"<object name=""wall"" class=""object"" worldbbox=""-300 -1 -1 300 1 1"">
                    <attribute name=""TXD"" value=""wall_txd""/></object>");
                String output;

                Assert.Equal(1, root.Run("MapExportValidation", out output, "--nopopups", errSec));
                Assert.Contains("Scene: " + errSec, output);
                Assert.Contains("Error: tower: tower: This object is tagged as New Dlc in a non DLC project.", output);

                // A validator that fails with warnings alone still fails the run.
                Assert.Equal(1, root.Run("MapExportValidation", out output, "--nopopups", warnSec));
                Assert.Contains("Warning: wall: wall: [art] Entity wall [ORPHANHD] streaming bound does not enclose its extents", output);
                Assert.DoesNotContain("Error:", output);

                // --project dlc1 selects the DLC project, where the same tower raises no error,
                // and the log reports the DLC's dev branch taking over.
                Assert.Equal(0, root.Run("MapExportValidation", out output, "--nopopups", "--project", "dlc1", dlcSec));
                Assert.Contains("Overriding core branch dlc1 with DLC branch dev", output);
                Assert.DoesNotContain("Error:", output);

                Assert.Equal(1, root.Run("MapExportValidation", out output, "--nopopups"));
            }
        }
    }
}
