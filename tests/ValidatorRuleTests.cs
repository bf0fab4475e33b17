/*
 * Runs map-export validators over small inline scene XML and asserts on the exact finding strings
 * they return, each shaped as severity, object name, colon, message. Each test builds scene text
 * and passes it with a validator to Validation.Findings, either with a section type such as "Map",
 * "Interior" or "DataMap", or with a ToolsRoot and a section name when content trees, other
 * containers or data files are needed. Tests that use a ToolsRoot register content, write scenes
 * and data files, then run validators, sometimes rerunning one after writing a file to compare the
 * two results. Has and HasNone match by prefix, so a test can pin a whole message or just a
 * severity and object name.
 */
using System;
using System.Collections.Generic;
using MapExportValidation.Validator;
using Xunit;

namespace MapExport.Tests
{
    /// <summary>
    /// MapExportValidation's validators called on small scenes, one test a group of related rules.
    /// </summary>
    public class ValidatorRuleTests
    {
        /// <summary>
        /// Passes when at least one finding starts with the prefix. A full message checks the
        /// wording, while a short prefix such as "Error col_none" only checks that the object
        /// raised some error.
        /// </summary>
        private static void Has(List<String> findings, String start)
        {
            Assert.Contains(findings, f => f.StartsWith(start));
        }

        /// <summary>
        /// Passes when no finding starts with the prefix. With a prefix like "Error c1" it proves
        /// the object raised no error of any kind, though warnings or infos on that object would
        /// still pass.
        /// </summary>
        private static void HasNone(List<String> findings, String start)
        {
            Assert.DoesNotContain(findings, f => f.StartsWith(start));
        }

        /// <summary>
        /// Collision type flags, polygon limits on dynamic objects, and pivot placement against the
        /// bounds.
        /// </summary>
        [Fact]
        public void CollisionFlagsAndBounds()
        {
            // col_none turns off weapons and mover, col_leaf is a foliage box, and col_leaf_ok is
            // a foliage sphere. col_dyn_none and col_dyn_ok sit under a dynamic parent at 65 and
            // 64 polygons. The transform on far ends in 10 0 0 while its worldbbox stays centred
            // on the origin.
            String objects = @"
<object name='a' class='object' worldbbox='-1 -1 -1 1 1 1'>
  <object name='col_none' class='col_box'><property name='weapons' value='false'/><property name='mover' value='false'/></object>
  <object name='col_leaf' class='col_box'><property name='foliage' value='true'/></object>
  <object name='col_leaf_ok' class='col_sphere'><property name='foliage' value='true'/></object>
</object>
<object name='dyn' class='object' worldbbox='-1 -1 -1 1 1 1'><attribute name='Is Dynamic' value='true'/>
  <object name='col_dyn_none' class='col_mesh' polycount='65'><property name='weapons' value='false'/><property name='mover' value='false'/></object>
  <object name='col_dyn_ok' class='col_mesh' polycount='64'/>
</object>
<object name='far' class='object' transform='1 0 0 0 1 0 0 0 1 10 0 0' worldbbox='-1 -1 -1 1 1 1'/>";
            // The sphere with foliage passes where the box fails. col_dyn_none has the same false
            // flags as col_none yet must raise no error here, so its dynamic parent changes the
            // outcome.
            List<String> types = Validation.Findings(new BoundTypeValidator(), "Map", objects);
            Has(types, "Error col_none: Collision object has no valid collision type flags");
            Has(types, "Error col_leaf: Collision object has foliage type flag but is neither a capsule nor a sphere");
            HasNone(types, "Error col_leaf_ok");
            HasNone(types, "Error col_dyn_none");

            // Exactly one warning: 65 triangles on a dynamic object's collision exceeds 64,
            // col_dyn_ok at exactly 64 passes, and the static object's boxes carry no polycount
            // and raise nothing.
            List<String> complexity = Validation.Findings(new BoundComplexity(), "Map", objects);
            Assert.Equal(new[] { "Warning col_dyn_none: Collision Object col_dyn_none of dynamic object dyn has more then 64 triangles: 65. Please check that this is really required." }, complexity);

            // Only far is reported. Its pivot sits 10 units from the centre of a box whose
            // half-diagonal is about 1.73, so it lies outside the bounding sphere. a and dyn have
            // no transform and are not reported.
            Assert.Equal(new[] { "Warning far: The pivot is outside the extents of the bounding sphere.  As LOD distances are based on the pivot this could lead to issues at runtime." },
                Validation.Findings(new PivotPositionValidator(), "Map", objects));
            // The (10) in the message is far's pivot offset from the centre of its -1..1 box,
            // which is the origin.
            Assert.Equal(new[] { "Info far: Pivot distance is over 20% away(10) from its AABB centre." },
                Validation.Findings(new PivotDistance(), "Map", objects));
        }

        /// <summary>
        /// LOD parent and child links, priorities, children that are missing, and fade distances.
        /// </summary>
        [Fact]
        public void LODHierarchyAndDistances()
        {
            // slod (#1) has children c1 and c2 with distances 80 and 400, and only c1 is Low
            // Priority. nested is a LOD parent but sits inside holder. gap lists #9, which no
            // object defines. mid is both a child of gap and the parent of leaf.
            String objects = @"
<object name='slod' class='object' guid='#1' lodchildren='#2 #3' localbbox='-50 -50 -50 50 50 50' worldbbox='-50 -50 -50 50 50 50'>
  <attribute name='LOD distance' value='300'/><attribute name='Priority' value='2'/></object>
<object name='c1' class='object' guid='#2' lodparent='#1' worldbbox='-1 -1 -1 1 1 1'>
  <attribute name='LOD distance' value='80'/><attribute name='Low Priority' value='true'/></object>
<object name='c2' class='object' guid='#3' lodparent='#1' worldbbox='-1 -1 -1 1 1 1'><attribute name='LOD distance' value='400'/></object>
<object name='holder' class='object' worldbbox='-1 -1 -1 1 1 1'>
  <object name='nested' class='object' guid='#4' lodchildren='#5' worldbbox='-1 -1 -1 1 1 1'/></object>
<object name='nested_child' class='object' guid='#5' lodparent='#4' worldbbox='-1 -1 -1 1 1 1'/>
<object name='gap' class='object' guid='#6' lodchildren='#7 #9' localbbox='0 0 0 0 0 0'/>
<object name='mid' class='object' guid='#7' lodparent='#6' lodchildren='#8' localbbox='0 0 0 0 0 0'/>
<object name='leaf' class='object' guid='#8' lodparent='#7'/>";
            // Priority 2 on a LOD parent is an error, and the mixed Low Priority settings of c1
            // and c2 are reported on the parent slod.
            List<String> hierarchy = Validation.Findings(new LODHierarchy(), "Map", objects);
            Has(hierarchy, "Error slod: The object 'slod' is part of a LOD hierarchy but also has a priority greater than 0 (it's set to 2).");
            Has(hierarchy, "Error slod: Object slod has LOD children with a mixture of 'Low Priorty' flag settings.");
            Has(hierarchy, "Error nested: Object nested is part of a LOD hierarchy but isn't at the root");
            // Only the parent that is not at the root is reported, not its child. The Low Priority
            // mixture is not reported against c1 either.
            HasNone(hierarchy, "Error nested_child");
            HasNone(hierarchy, "Error c1");
            // gap's missing #9 produces this error, while its defined child mid does not.
            Has(hierarchy, "Error gap: Object is supposed to have LOD child which is not defined in SceneXML.");

            // Assert.Equal also checks order, so gap's error must come before slod's warning even
            // though slod appears first in the scene. The warning comes from c1 and c2 having
            // different distances, 80 and 400.
            Assert.Equal(new[] { "Error gap: Object is supposed to have LOD child which is not defined in SceneXML. Check whether the objects share the container.",
                "Warning slod: Object slod's LOD children do not all have the same LOD distance set.  This will be clamped in during export." },
                Validation.Findings(new LODFadeDistance(), "Map", objects));

            // c2's 400 exceeds its parent's 300, while c1's 80 does not. slod itself is warned
            // because nothing above it is an SLOD.
            List<String> lods = Validation.Findings(new ObjectLods(), "Map", objects);
            Has(lods, "Error c2: Object cannot have a greater LOD distance (400) than its parent 'slod'(300)");
            Has(lods, "Warning slod: LOD object doesn't have an SLOD parent");
            HasNone(lods, "Error c1");

            // 86.60254 is the square root of 3 times 50, the half-diagonal of slod's 100-unit
            // localbbox. So the radius comes from the parent's box, not from c1's own box, which
            // would give about 1.73. c1's 80 falls below it, c2's 400 does not, so only c1 is
            // warned.
            Assert.Equal(new[] { "Warning c1: LOD child of slod has fade distance (80) less than bounding sphere radius (86.60254).  You may get strange fading between child and LOD objects." },
                Validation.Findings(new LODHierarchyConsistancy(), "Map", objects));
        }

        /// <summary>
        /// Interior rules on room IDs, portals, interior groups, LOD distance and streaming
        /// extents.
        /// </summary>
        [Fact]
        public void InteriorsPortalsAndStreamingExtents()
        {
            // Both collision boxes set Room ID 1, but only the one under the dynamic parent is
            // reported.
            List<String> props = Validation.Findings(new InteriorPropValidator(), "Interior", @"
<object name='dyn' class='object'><attribute name='Is Dynamic' value='true'/>
  <object name='dyn_col' class='col_box'><attribute name='Room ID' value='1'/></object></object>
<object name='static' class='object'><object name='static_col' class='col_box'><attribute name='Room ID' value='1'/></object></object>");
            Assert.Equal(new[] { "Error dyn_col: Collision object 'dyn_col' has a room id set but belongs to a dynamic object.  This is not allowed.  To resolve this either set the room id to 0 or make the parent object 'dyn' static." }, props);

            // door is attached to dyn_attached (#1) and sets the exterior-view flag without a
            // mirror type. mirror sets both a mirror type and One Way. grp lists in_room (#2),
            // which is inside a room, and loose (#3), which is in no room. shop_inst holds two
            // override boxes.
            String interior = @"
<object name='shop' class='milo' localbbox='-5 -5 -5 5 5 5'><attribute name='Detail' value='2'/>
  <object name='door' class='mloportal'><parameter name='attached objects' guids='#1'/>
    <attribute name='Mirror Can See Exterior View' value='true'/></object>
  <object name='mirror' class='mloportal'><attribute name='Mirror Type' value='1'/><attribute name='One Way' value='true'/></object>
  <object name='room' class='mloroom'><object name='in_room' class='object' guid='#2'/></object>
  <object name='grp' class='interiorgroup'><parameter name='objects' guids='#2 #3'/></object>
  <object name='loose' class='object' guid='#3'/>
  <object name='dyn_attached' class='object' guid='#1'><attribute name='Is Dynamic' value='true'/></object>
  <object name='dyn_loose' class='object'><attribute name='Is Dynamic' value='true'/></object>
</object>
<object name='shop_inst' class='milotri'>
  <object name='box1' class='streamingextentsoverridebox'/><object name='box2' class='streamingextentsoverridebox'/></object>
<object name='occluder' class='occlusion'/>";
            // in_room is also in grp but passes because it is inside a room. loose is in neither a
            // room nor a portal's attached list.
            Assert.Equal(new[] { "Error loose: Object 'loose' is in interior group 'grp' but is neither in a room nor attached to a portal" },
                Validation.Findings(new InteriorValidator(), "Map", interior));
            // door's single flag produces two separate errors, one about traversal and one about
            // the missing mirror type.
            List<String> portals = Validation.Findings(new MloPortal(), "Map", interior);
            Has(portals, "Error door: Object door has 'Mirror Can See Exterior View' set, but has not got 'Mirror Portal Traversal' set");
            Has(portals, "Error door: Object door has no mirror type set, but has 'Mirror Can See Exterior View' set");
            Has(portals, "Error mirror: Object mirror has a mirror type set, but has 'One Way' set");
            Has(portals, "Error dyn_loose: Object 'dyn_loose' is in milo 'shop' but isn't linked to a portal.");
            // dyn_attached is dynamic like dyn_loose but passes because the door's 'attached
            // objects' guids include it.
            HasNone(portals, "Error dyn_attached");
            // The 2.00m in the message matches shop's Detail value of 2.
            Has(Validation.Findings(new InteriorLODFadeDistance(), "Map", interior), "Warning shop: [art] Interior shop LOD distance is too small at 2.00m");
            Assert.Equal(new[] { "Error shop_inst: Interior 'shop_inst' has 2 Streaming Extents Override Boxes.  There should be none or exactly one." },
                Validation.Findings(new StreamingExtentsOverrideBoxValidator(), "Map", interior));
            // The error lands on box2, the second override box. The call after it uses a scene
            // with the occluder alone and gets a warning instead of an error.
            Has(Validation.Findings(new OcclusionValidator(), "Map", interior), "Error box2: Occlusion data was found for 'section' but there is more than one RSStreamingExtentsOverrideBox.");
            Has(Validation.Findings(new OcclusionValidator(), "Map", "<object name='occluder' class='occlusion'/>"),
                "Warning occluder: Occlusion data was found for 'section' but there is no RSStreamingExtentsOverrideBox.");

            // Under the "DataMap" type, each milo holds one child whose worldbbox spans 20 units
            // along x. A Detail of 10 fails and 50 passes with an Info.
            List<String> extents = Validation.Findings(new InteriorValidator(), "DataMap", @"
<object name='small' class='milo'><attribute name='Detail' value='10'/><object name='s' class='object' worldbbox='0 0 0 20 1 1'/></object>
<object name='big' class='milo'><attribute name='Detail' value='50'/><object name='b' class='object' worldbbox='0 0 0 20 1 1'/></object>");
            Has(extents, "Error small: The streaming extents for 'small' don't encompass the physical extents.");
            Has(extents, "Info big: The streaming extents for interior 'big' are valid.");
            HasNone(extents, "Error big");
        }

        /// <summary>
        /// IPL Group consistency across LOD links and milo instances, then collision group reuse
        /// across containers.
        /// </summary>
        [Fact]
        public void IPLAndCollisionGroups()
        {
            // c_day differs from its parent's 'night', while c_night differs only in letter case.
            // inst1 and inst2 are MILOs that share 'two'. inst3 shares 'mixed' with the parent hdp
            // and its child hd. old_c has an empty group under a parent with no group.
            String objects = @"
<object name='p' class='object' guid='#1' lodchildren='#2 #3'><attribute name='IPL Group' value='night'/></object>
<object name='c_day' class='object' guid='#2' lodparent='#1'><attribute name='IPL Group' value='day'/></object>
<object name='c_night' class='object' guid='#3' lodparent='#1'><attribute name='IPL Group' value='Night'/></object>
<object name='inst1' class='milotri'><attribute name='IPL Group' value='two'/></object>
<object name='inst2' class='milotri'><attribute name='IPL Group' value='two'/></object>
<object name='inst3' class='milotri'><attribute name='IPL Group' value='mixed'/></object>
<object name='hdp' class='object' guid='#5' lodchildren='#4'><attribute name='IPL Group' value='mixed'/></object>
<object name='hd' class='object' guid='#4' lodparent='#5'><attribute name='IPL Group' value='mixed'/></object>
<object name='old_p' class='object' guid='#6' lodchildren='#7'/>
<object name='old_c' class='object' guid='#7' lodparent='#6'><attribute name='IPL Group' value=''/></object>";
            // Only c_day is reported, so 'Night' and 'night' count as the same group. old_c's
            // empty value raises nothing.
            Assert.Equal(new[] { "Error c_day: Object c_day is part of an IPL Group (day) but its LOD parent is part of a different one (night)." },
                Validation.Findings(new IPLGroup(), "Map", objects));
            // The 'two' error is reported once, on inst1. The count of 1 HD drawable for 'mixed'
            // means hdp, the LOD parent, is not counted alongside hd.
            List<String> streams = Validation.Findings(new ManualStreamIMAPValidator(), "Map", objects);
            Has(streams, "Error inst1: IPL Group 'two' has more than one MILO.");
            Has(streams, "Error inst3: IPL Group 'mixed' has 1 HD drawable(s) as well as the MILO 'inst3'.");
            // Exactly two findings, so inst2 gets no separate error.
            Assert.Equal(2, streams.Count);

            // The root is created for this block only and disposed at its end, so later tests
            // start from a fresh one.
            using (ToolsRoot root = new ToolsRoot())
            {
                // Each entry is name:type; both containers are registered under assets.
                root.Content("assets", "other:Container", "section:Container");
                root.Scene("export/other.xml", "<object name='shed' class='object'><attribute name='Collision Group' value='yard'/><object name='shed_col' class='col_box'/></object>");
                // fence and bush reuse 'other''s group name, fence with different case and a
                // collision child, bush with no collision child.
                root.Scene("export/section.xml", @"
<object name='fence' class='object'><attribute name='Collision Group' value='Yard'/><object name='fence_col' class='col_box'/></object>
<object name='bush' class='object'><attribute name='Collision Group' value='yard'/></object>");
                // fence matches 'yard' despite the case difference. bush is not reported, which
                // shows the rule needs a collision child under the object.
                Assert.Equal(new[] { "Error fence: The collision group 'Yard' is already used in 'other'" },
                    Validation.Findings(new InterContainerCollisionGroupValidator(), root, "section"));
            }
        }

        /// <summary>
        /// Default and shared TXD names, and duplicate object and TXD names between map sections.
        /// </summary>
        [Fact]
        public void TXDs()
        {
            // plain sets only Real TXD 'shared'. Its LOD child named sets TXD Named_Txd and Real
            // TXD 'Shared'. inst is a refobject pointing at named.
            String objects = @"
<object name='plain' class='object' guid='#1' lodchildren='#2'><attribute name='Real TXD' value='shared'/>
  <object name='part' class='object'/></object>
<object name='named' class='object' guid='#2' lodparent='#1'><attribute name='TXD' value='Named_Txd'/><attribute name='Real TXD' value='Shared'/></object>
<object name='inst' class='refobject' refname='named'/>";
            // Only plain lacks a TXD attribute. Its nested part and the refobject inst are not
            // reported.
            Assert.Equal(new[] { "Error plain: Object plain has default TXD set (CHANGEME)." }, Validation.Findings(new TXD(), "Map", objects));
            List<String> levels = Validation.Findings(new TXDLodLevel(), "Map", objects);
            Assert.Single(levels);
            // 'shared' and 'Shared' count as one TXD. The message lists one line per object with
            // embedded newlines, and the prefix checks only up to named's line.
            Has(levels, "Error plain: TXD shared is shared between objects of different LOD levels (\nlevel: LOD of object plain,\n level: HD of object named,");

            using (ToolsRoot root = new ToolsRoot())
            {
                root.Content("assets", "section:Map");
                root.Scene("export/section.xml", objects);
                // Each .ide row is name, TXD, then a number inside an objs block. other.ide lists
                // named with named_txd, and section.ide lists plain.
                root.Write("build/other.ide", "objs\nnamed, named_txd, 100\nend\n");
                root.Write("build/section.ide", "objs\nplain, changeme, 100\nend\n");
                DuplicateAssets duplicates = new DuplicateAssets();
                // The validator starts with Enabled false, yet the findings below are still
                // expected from it through Validation.Findings.
                Assert.False(duplicates.Enabled);
                // named collides with other.ide on both its object name and its TXD (Named_Txd
                // versus named_txd). inst collides through its refname. plain appears only in the
                // section's own .ide and is not reported. The last argument is the build folder
                // holding the .ide files.
                Assert.Equal(new[] { "Error named: Object name named is a duplicate, also defined in map section other.",
                    "Error named: TXD name named_txd is a duplicate, also defined in map section other.",
                    "Error inst: Object name named is a duplicate, also defined in map section other." },
                    Validation.Findings(duplicates, root, "section", null, root.PathOf("build")));
            }
        }

        /// <summary>
        /// Internal refs, and ref objects checked against their source props for priority, baking
        /// and scale.
        /// </summary>
        [Fact]
        public void ReferencesAndPriorities()
        {
            using (ToolsRoot root = new ToolsRoot())
            {
                root.Content("assets", "props:Prop", "section:Map");
                // The props container supplies bench (Force 0 Priority, with collision), barrel
                // (dynamic) and lamp (plain).
                root.Scene("export/props.xml", @"
<object name='bench' class='object'><attribute name='Force 0 Priority' value='true'/><object name='bench_col' class='col_box'/></object>
<object name='barrel' class='object'><attribute name='Is Dynamic' value='true'/></object>
<object name='lamp' class='object'/>");
                // iref_ok names 'Real' in a different case from the object real. bench_hi scales
                // uniformly by 2 and sets Priority 1. barrel_baked forces collision baking on a
                // dynamic source, and lamp_stretched scales only z.
                root.Scene("export/section.xml", @"
<object name='real' class='object'/>
<object name='iref_ok' class='refinternalobject' refname='Real'/>
<object name='iref_bad' class='refinternalobject' refname='missing'/>
<object name='bench_hi' class='refobject' reffile='props.max' refname='bench' scale='2 2 2'><attribute name='Priority' value='1'/></object>
<object name='bench_ok' class='refobject' reffile='props.max' refname='bench'/>
<object name='barrel_baked' class='xref' reffile='props.max' refname='barrel'><attribute name='Force Bake Collision' value='true'/></object>
<object name='lamp_stretched' class='refobject' reffile='props.max' refname='lamp' scale='1 1 1.5'/>");
                // iref_ok resolves despite the case difference, so only the missing target is
                // reported.
                Assert.Equal(new[] { "Error iref_bad: Internal ref object 'iref_bad' references an object 'missing' that could not be found." },
                    Validation.Findings(new InternalRefValidator(), root, "section"));
                Assert.Equal(new[] { "Error bench_hi: Ref object 'bench_hi' has its priority set to 1, but the source prop 'bench' is flagged to prevent non-zero priorities.  To fix this you can either set the priority to zero or uncheck the 'force 0 priority' flag on the source prop." },
                    Validation.Findings(new RefPropValidator(), root, "section"));
                // bench_hi yields one error from RefPropValidator and another from this validator.
                List<String> bake = Validation.Findings(new PropBakeValidator(), root, "section");
                Has(bake, "Error bench_hi: The collision for object 'bench_hi' cannot be baked as the priority is not set to 0 (it's set to 1).");
                Has(bake, "Error barrel_baked: Referenced object 'barrel' is dynamic, so this object cannot have its collision baked.");
                Has(bake, "Warning lamp_stretched: Object 'lamp_stretched' has non-uniform scale [1, 1, 1.5] but the source ref object 'lamp' doesn't support non-uniform scaling.");
                // Exactly three findings, so bench_hi's uniform scale of 2 and bench_ok raise
                // nothing here.
                Assert.Equal(3, bake.Count);
            }
        }

        /// <summary>
        /// Time flags along LOD links, and time-cycle names checked against modifier data, with and
        /// without the dlc1 content.
        /// </summary>
        [Fact]
        public void TimeObjectsAndTimeCycles()
        {
            // The untimed parent of a timed leaf gets both errors, in this order. timed and leaf2
            // list the same hours in the reverse order, 21 20 and 20 21, and raise nothing.
            Assert.Equal(new[] { "Error untimed: HD object (leaf) is a timed object but the LOD parent (untimed) is not setup as one.",
                "Error untimed: HD object (leaf) and its LOD parent (untimed) time flags do not match. Make sure all objects in the LOD hierarchy have the same hours set." },
                Validation.Findings(new TimeObjectValidator(), "Map", @"
<object name='untimed' class='object' guid='#1' lodchildren='#2'/>
<object name='leaf' class='object' guid='#2' lodparent='#1'><attribute name='Is Time Object' value='true'/><attribute name='Time Hours' value='20 21'/></object>
<object name='timed' class='object' guid='#3' lodchildren='#4'><attribute name='Is Time Object' value='true'/><attribute name='Time Hours' value='21 20'/></object>
<object name='leaf2' class='object' guid='#4' lodparent='#3'><attribute name='Is Time Object' value='true'/><attribute name='Time Hours' value='20 21'/></object>"));

            using (ToolsRoot root = new ToolsRoot())
            {
                // fog uses the 'Time Cycle' attribute and haze uses 'Time Cycle Name'. The same
                // scene is written to both the core and dlc1 trees.
                String boxes = @"
<object name='fog' class='2dfx_timecycle_box'><attribute name='Time Cycle' value='Hills_Fog'/></object>
<object name='haze' class='2dfx_timecycle_sphere'><attribute name='Time Cycle Name' value='haze'/></object>";
                root.Content("assets", "section:Map");
                root.Content("dlc1/assets", "section:Map");
                root.Scene("export/section.xml", boxes);
                root.Scene("dlc1/export/section.xml", boxes);
                // Before any modifier file exists, one warning is raised on fog, the first
                // time-cycle object, and haze gets no finding of its own.
                Assert.Equal(new[] { "Warning fog: Unable to load time cycle modifier data.  Time cycle objects may be invalid." },
                    Validation.Findings(new TimeCycleModifier(), root, "section"));
                // The modifier is written as 'hills_fog', and fog's 'Hills_Fog' now passes, so
                // names match regardless of case.
                root.Write("common/data/timecycle/timecycle_mods_1.xml", "<mods><modifier name='hills_fog'/></mods>");
                Assert.Equal(new[] { "Error haze: Time Cycle 'haze' refers to an invalid modifier 'haze'." },
                    Validation.Findings(new TimeCycleModifier(), root, "section"));
                // Passing "dlc1" runs the same check against the dlc1 content, and the same
                // problem comes back as a warning instead of an error.
                Assert.Equal(new[] { "Warning haze: Time Cycle 'haze' refers to an invalid modifier 'haze'." },
                    Validation.Findings(new TimeCycleModifier(), root, "section", "dlc1"));
            }
        }

        /// <summary>
        /// Ladder material ranges, effect parenting, expression dictionaries, and whether an
        /// entity's particle effects share one asset hierarchy.
        /// </summary>
        [Fact]
        public void EffectsAndExpressions()
        {
            using (ToolsRoot root = new ToolsRoot())
            {
                root.Content("assets", "section:Map");
                // house holds effects smoke and sparks, lamp holds smoke and glow, and tower holds
                // glow, smoke and drizzle. loose_fx and ladder_bad have no parent object.
                root.Scene("export/section.xml", @"
<object name='loose_fx' class='2dfx_particle_effect'/>
<object name='ladder_bad' class='2dfx_ladder'><parameter name='material type' value='0'/></object>
<object name='house' class='object'>
  <object name='ladder_ok' class='2dfx_ladder'><parameter name='material type' value='3'/></object>
  <object name='fx1' class='2dfx_particle_effect'><attribute name='Effect' value='smoke'/></object>
  <object name='fx2' class='2dfx_particle_effect'><attribute name='Effect' value='sparks'/></object>
  <object name='face_ok' class='2dfx_expression'><attribute name='Expression Dictionary' value='Faces'/><attribute name='Expression' value='Smile'/></object>
  <object name='face_bad' class='2dfx_expression'><attribute name='Expression Dictionary' value='faces'/><attribute name='Expression' value='frown'/></object>
  <object name='hand_bad' class='2dfx_expression'><attribute name='Expression Dictionary' value='hands'/><attribute name='Expression' value='wave'/></object>
</object>
<object name='lamp' class='object'>
  <object name='fx3' class='2dfx_particle_effect'><attribute name='Effect' value='smoke'/></object>
  <object name='fx4' class='2dfx_particle_effect'><attribute name='Effect' value='glow'/></object>
</object>
<object name='tower' class='object'>
  <object name='fx5' class='2dfx_particle_effect'><attribute name='Effect' value='glow'/></object>
  <object name='fx6' class='2dfx_particle_effect'><attribute name='Effect' value='smoke'/></object>
  <object name='fx7' class='2dfx_particle_effect'><attribute name='Effect' value='drizzle'/></object>
</object>");
                // Without the dictionary file, one warning is raised on face_ok, the first
                // expression object.
                Assert.Equal(new[] { "Warning face_ok: Unable to load expression dictionary data.  Expression objects may be invalid." },
                    Validation.Findings(new ExpressionExtensionValidator(), root, "section"));
                // The dictionary is written as 'Faces' with 'SMILE', while the scene uses 'faces'
                // and 'Smile'.
                root.Write("etc/config/characters/expression_dictionaries.xml", "<dicts><dict name='Faces'><expr name='SMILE'/></dict></dicts>");
                root.Write("common/data/effects/ptfxeffects.xml", "<assets><asset name='core'><effect name='smoke'/></asset><asset name='night'><effect name='glow'/></asset><asset name='fire'><effect name='sparks'/></asset><asset name='rain'><effect name='drizzle'/></asset></assets>");
                // night and rain are children of core, while fire has no parent. This tree decides
                // which effect sets share an asset hierarchy.
                root.Write("common/data/effects/ptfxassetinfo.meta", "<CPtFxAssetInfoMgr><ptfxAssetDependencyInfos><Item><parentName>core</parentName><childName>night</childName></Item><Item><parentName>core</parentName><childName>rain</childName></Item></ptfxAssetDependencyInfos></CPtFxAssetInfoMgr>");

                List<String> effects = Validation.Findings(new Effect2D(), root, "section");
                Has(effects, "Error ladder_bad: The RSLadder has a material type 0 which is outside of the range 1 to 3!");
                Has(effects, "Info loose_fx: The effect object has an invalid/no parent in the scene");
                // Three findings in total. material type 0 is out of range, while ladder_ok's 3 is
                // inside 1..3, so the bounds are inclusive.
                Assert.Equal(3, effects.Count);

                // face_ok passes through case-insensitive matching. face_bad finds its dictionary
                // 'faces' but not 'frown', and hand_bad names no known dictionary.
                Assert.Equal(new[] { "Error face_bad: Expression extension 'face_bad' refers to an invalid expression 'frown' in dictionary faces.",
                    "Error hand_bad: Expression extension 'hand_bad' refers to an invalid expression dictionary 'hands'." },
                    Validation.Findings(new ExpressionExtensionValidator(), root, "section"));

                // house uses smoke from core and sparks from fire, two unrelated assets, so it
                // gets the error plus one warning per asset. lamp (core and night) and tower
                // (core, night and rain) stay inside core's hierarchy and are not reported.
                Assert.Equal(new[] { "Error house: Entity 'house' has particle effects from multiple assets (Assets: 2, Particles: 2).  All effects must come from the same asset hierarchy.  See https://wiki.example/index.php/Map_Export_Errors#Particle_Effects:_Multiple_PTFX_Asset_Sources for more information.",
                    "Warning house: Archetype 'house' uses PTFX Asset: core.", "Warning house: Archetype 'house' uses PTFX Asset: fire." },
                    Validation.Findings(new PtfxAssetnameConsistency(), root, "section"));
            }
        }

        /// <summary>
        /// Submaterial limits, and range checks on Ambient Occlusion multipliers.
        /// </summary>
        [Fact]
        public void MaterialsAndOcclusionMultipliers()
        {
            // This material table is passed as the fourth argument to Validation.Findings. #1 has
            // 49 submaterials, #2 has 48, and no #3 is defined.
            String materials = "<material guid='#1' type='MultiMaterial' submaterials='49'/><material guid='#2' type='MultiMaterial' submaterials='48'/>";
            // Only 49 exceeds the limit; 48 passes, and unknown, whose material is missing from
            // the table, raises nothing.
            Assert.Equal(new[] { "Error heavy: heavy has 49 materials applied, we have a limit of 48.  See https://wiki.example/index.php/Map_Export_Errors#Material_Complexity for more information." },
                Validation.Findings(new MtlComplexity(), "Map", @"
<object name='heavy' class='object' material='#1'/><object name='ok' class='object' material='#2'/><object name='unknown' class='object' material='#3'/>", materials));
            // 256 fails, while edge's 0 and 255 pass, so 0..255 is inclusive at both ends for both
            // multipliers.
            Assert.Equal(new[] { "Error bright: Object bright has an out of range Ambient Occlusion Multiplier; 256.  Needs to be within 0..255." },
                Validation.Findings(new AOMultipliers(), "Map", @"
<object name='bright' class='object'><attribute name='AO Multiplier' value='256'/></object>
<object name='edge' class='object'><attribute name='AO Multiplier' value='0'/><attribute name='Artificial AO Multiplier' value='255'/></object>"));
        }

        /// <summary>
        /// SLOD2 container references, and LOD distances and IPL groups resolved through
        /// containerlodref objects.
        /// </summary>
        [Fact]
        public void SLOD2Link()
        {
            using (ToolsRoot root = new ToolsRoot())
            {
                // A third field such as slod2link='true' adds a property to the container entry.
                // near and lonely carry it, while far and greedy do not.
                root.Content("assets", "far:Container", "near:Container:slod2link='true'", "lonely:Container:slod2link='true'", "greedy:Container");
                root.Scene("export/far.xml", "<object name='far_slod2' class='object'><attribute name='IPL Group' value='night'/><attribute name='LOD distance' value='3000'/></object>");
                // far_ref points at far_slod2 in far.max and parents slod1, whose group and
                // distance conflict with far_slod2's. gone_ref points at 'gone', which far does
                // not define, and parents orphan. combo links to slod1 on Channel5.
                root.Scene("export/near.xml", @"
<object name='far_ref' class='containerlodref' guid='#1' reffile='far.max' refname='far_slod2' lodchildren='#2'/>
<object name='slod1' class='object' guid='#2' lodparent='#1'><attribute name='IPL Group' value='day'/><attribute name='LOD distance' value='3500'/></object>
<object name='gone_ref' class='containerlodref' guid='#3' reffile='far.max' refname='gone' lodchildren='#4'/>
<object name='orphan' class='object' guid='#4' lodparent='#3'><attribute name='IPL Group' value='day'/></object>
<object name='combo' class='object'><link channel='Channel5' children='#2'/></object>");
                root.Scene("export/lonely.xml", "<object name='alone' class='object'/>");
                // greedy refers to SLOD2 nodes in two containers, far and near.
                root.Scene("export/greedy.xml", @"
<object name='ref_far' class='containerlodref' guid='#1' reffile='far.max' refname='far_slod2' lodchildren='#2'/>
<object name='a' class='object' guid='#2' lodparent='#1'/>
<object name='ref_near' class='containerlodref' guid='#3' reffile='near.max' refname='slod1' lodchildren='#4'/>
<object name='b' class='object' guid='#4' lodparent='#3'/>");

                // near passes because slod1's parent resolves to an SLOD2 in far. The unresolved
                // gone_ref does not fail this validator.
                Assert.Empty(Validation.Findings(new SLOD2RefValidator(), root, "near"));
                Has(Validation.Findings(new SLOD2RefValidator(), root, "lonely"), "Error alone: At least one SLOD1 object in this container must have a LOD parent that is a ref to an SLOD2 object.");
                // greedy is checked even without slod2link, and the message names both referenced
                // containers in order.
                Assert.Equal(new[] { "Error ref_far: The container 'greedy' references SLOD2 nodes in more then one other container.  This is not supported.  The following containers were referenced: far, near" },
                    Validation.Findings(new SLOD2RefValidator(), root, "greedy"));

                // far_slod2's 'night' is read across containers through far_ref, and gone_ref's
                // failed lookup is reported on its child orphan.
                Assert.Equal(new[] { "Error slod1: Object slod1 is part of an IPL Group (day) but its LOD parent is part of a different one (night).",
                    "Error orphan: Failed to resolved Container Ref object: gone_ref for IPL Group 'day'." },
                    Validation.Findings(new IPLGroup(), root, "near"));
                List<String> lods = Validation.Findings(new ObjectLods(), root, "near");
                // 3500 against 3000 is read through the container ref, the same way as the 400
                // against 300 check in the LOD test.
                Has(lods, "Error slod1: Object cannot have a greater LOD distance (3500) than its parent 'far_slod2'(3000)");
                Has(lods, "Error orphan: This object is linked to an invalid SLOD2 object 'gone'.");
                Assert.Equal(new[] { "Error combo: Object 'combo' is a low detail object in a combo lodder hierarchy, but is otherwise set up to export as a regular prop.  Please set the \"Don't Export\" flag." },
                    Validation.Findings(new ComboLodderMeshValidator(), root, "near"));
            }
        }
    }
}
