// Stand-in for the maker's RSG.SceneXml attribute and parameter names: the names under which a
// scene file's <attribute> and <parameter> entries are read, and their defaults.
using System;

namespace RSG.SceneXml
{
    /// <summary>
    /// Names of object attributes (settings).
    /// </summary>
    public static class AttrNames
    {
        public const String OBJ_LOD_DISTANCE = "LOD distance";
        public const String OBJ_CHILD_LOD_DISTANCE = "Child LOD distance";
        public const String OBJ_INSTANCE_LOD_DISTANCE = "Instance LOD distance";
        public const String OBJ_TXD = "TXD";
        public const String OBJ_REAL_TXD = "Real TXD";
        public const String OBJ_IPL_GROUP = "IPL Group";
        public const String OBJ_COLLISION_GROUP = "Collision Group";
        public const String OBJ_DONT_EXPORT = "Dont Export";
        public const String OBJ_DONT_EXPORT_IDE = "Dont Export IDE";
        public const String OBJ_DONT_EXPORT_IPL = "Dont Export IPL";
        public const String OBJ_IS_DYNAMIC = "Is Dynamic";
        public const String OBJ_IS_FRAGMENT = "Is Fragment";
        public const String OBJ_IS_TIME_OBJECT = "Is Time Object";
        public const String OBJ_TIME_HOURS = "Time Hours";
        public const String OBJ_NEW_DLC = "New DLC";
        public const String OBJ_FORCE_BAKE_COLLISION = "Force Bake Collision";
        public const String OBJ_PRIORITY = "Priority";
        public const String OBJ_LOW_PRIORITY = "Low Priority";
        public const String OBJ_FORCE_ZERO_PRIORITY = "Force 0 Priority";
        public const String OBJ_ALLOW_NON_UNIFORM_SCALED_INSTANCES = "Allow Non Uniform Scaled Instances";
        public const String OBJ_AMBIENT_OCCLUSION_MULTIPLIER = "AO Multiplier";
        public const String OBJ_ARTIFICIAL_AMBIENT_OCCLUSION_MULTIPLIER = "Artificial AO Multiplier";
        public const String COLL_ROOM_ID = "Room ID";
        public const String MILO_DETAIL = "Detail";
        public const String MLOPORTAL_MIRROR = "Mirror";
        public const String MLOPORTAL_MIRROR_FLOOR = "Mirror Floor";
        public const String MLOPORTAL_MIRROR_TYPE = "Mirror Type";
        public const String MLOPORTAL_MIRROR_CAN_SEE_EXTERIOR_VIEW = "Mirror Can See Exterior View";
        public const String MLOPORTAL_MIRROR_PORTAL_TRAVERSAL = "Mirror Portal Traversal";
        public const String MLOPORTAL_MIRROR_USES_DIRECTIONAL_LIGHT = "Mirror Uses Directional Light";
        public const String MLOPORTAL_EXPENSIVE_SHADERS = "Expensive Shaders";
        public const String MLOPORTAL_ALLOW_CLOSING = "Allow Closing";
        public const String MLOPORTAL_DRAW_LOW_LOD_ONLY = "Draw Low LOD Only";
        public const String MLOPORTAL_ONE_WAY = "One Way";
        public const String MLOPORTAL_MLO_LINK = "MLO Link";
        public const String MLOPORTAL_IGNORE_BY_MODIFIER = "Ignore By Modifier";
        public const String TWODFX_EXPRESSION_DICTIONARY_NAME = "Expression Dictionary";
        public const String TWODFX_EXPRESSION_NAME = "Expression";
        public const String TWODFX_TCYC_BOX_IDSTRING = "Time Cycle";
        public const String TWODFX_TCYC_SPHERE_NAME = "Time Cycle Name";
        public const String TWODFX_PARTICLE_TAG = "Effect";
    }

    /// <summary>
    /// Defaults of object attributes.
    /// </summary>
    public static class AttrDefaults
    {
        public const float OBJ_LOD_DISTANCE = 100.0f;
        public const float OBJ_CHILD_LOD_DISTANCE = 0.0f;
        public const bool OBJ_INSTANCE_LOD_DISTANCE = false;
        public const String OBJ_TXD = "CHANGEME";
        public const String OBJ_REAL_TXD = "CHANGEME";
        public const String OBJ_IPL_GROUP = "undefined";
        public const String OBJ_COLLISION_GROUP = "undefined";
        public const bool OBJ_DONT_EXPORT = false;
        public const bool OBJ_IS_DYNAMIC = false;
        public const int OBJ_PRIORITY = 0;
        public const bool OBJ_LOW_PRIORITY = false;
        public const bool OBJ_FORCE_ZERO_PRIORITY = false;
        public const bool OBJ_ALLOW_NON_UNIFORM_SCALED_INSTANCES = false;
        public const int OBJ_AMBIENT_OCCLUSION_MULTIPLIER = 255;
        public const int OBJ_ARTIFICIAL_AMBIENT_OCCLUSION_MULTIPLIER = 255;
        public const int COLL_ROOM_ID = 0;
        public const float MILO_DETAIL = 100.0f;
        public const bool MLOPORTAL_MIRROR = false;
        public const bool MLOPORTAL_MIRROR_FLOOR = false;
        public const int MLOPORTAL_MIRROR_TYPE = 0;
        public const bool MLOPORTAL_MIRROR_CAN_SEE_EXTERIOR_VIEW = false;
        public const bool MLOPORTAL_MIRROR_PORTAL_TRAVERSAL = false;
        public const bool MLOPORTAL_MIRROR_USES_DIRECTIONAL_LIGHT = false;
        public const bool MLOPORTAL_EXPENSIVE_SHADERS = false;
        public const bool MLOPORTAL_ALLOW_CLOSING = false;
        public const bool MLOPORTAL_DRAW_LOW_LOD_ONLY = false;
        public const bool MLOPORTAL_ONE_WAY = false;
        public const bool MLOPORTAL_MLO_LINK = false;
        public const bool MLOPORTAL_IGNORE_BY_MODIFIER = false;
        public const String TWODFX_EXPRESSION_DICTIONARY_NAME = "";
        public const String TWODFX_EXPRESSION_NAME = "";
        public const String TWODFX_TCYC_BOX_IDSTRING = "";
        public const String TWODFX_TCYC_SPHERE_NAME = "";
    }

    /// <summary>
    /// Names of object parameters.
    /// </summary>
    public static class ParamNames
    {
        public const String INTERIOR_GROUP_OBJECTS = "objects";
        public const String MLOPORTAL_ATTACHED_OBJECTS = "attached objects";
        public const String TWODFX_RSLADDER_MATERIAL_TYPE = "material type";
    }

    /// <summary>
    /// Defaults of object parameters.
    /// </summary>
    public static class ParamDefaults
    {
        public static readonly Object[] INTERIOR_GROUP_OBJECTS = new Object[0];
        public static readonly Object[] MLOPORTAL_ATTACHED_OBJECTS = new Object[0];
        public const int TWODFX_RSLADDER_MATERIAL_TYPE = 0;
    }
} // RSG.SceneXml
