/*
 * Turns a collision object def into a set of collision type flags and a shape kind. The
 * constructor rejects null and non-collision defs, then derives CollisionType from string user
 * properties and ObjectType from the class name. Some flags are on unless a property turns them
 * off, and others need a property set to "true". The defaults for horse, cover and vehicle depend
 * on whether the mover flag ended up set.
 */
using System;
using RSG.Bounds.BNDFile;
using RSG.SceneXml;

namespace MapExportValidation.Validator
{
    internal class CollisionObject
    {
        #region Public Enums
        internal enum CollisionObjectType
        {
            Box, Cylinder, Capsule, Mesh, Sphere, Unknown,
        }
        #endregion

        #region Properties
        internal CollisionType CollisionType { get; private set; }
        internal CollisionObjectType ObjectType { get; private set; }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Throws rather than building a partial instance, so both properties are always set on any
        /// object that exists.
        /// </summary>
        internal CollisionObject(TargetObjectDef objectdef)
        {
            if (objectdef == null)
            {
                throw new ArgumentNullException("objectdef");
            }

            if (!objectdef.IsCollision())
            {
                throw new ArgumentException(String.Format("CollisionObject instance cannot be created from non collision object '{0}'", objectdef.Name), "objectdef");
            }
            this.CollisionType = GetCollisionTypeFromObjectDef(objectdef);
            this.ObjectType = GetObjectTypeFromObjectDef(objectdef);
        }
        #endregion // Constructors

        #region Private Methods
        /// <summary>
        /// A property counts only when its value is exactly "true", compared case-sensitively; the
        /// (String) cast throws if a present value is not a string. Weapons and mover are on when
        /// their key is absent, while river, deep_material_surface, foliage, stair_slope and
        /// material need an explicit "true". Example: weapons="false" and mover="false" with
        /// nothing else gives None.
        /// </summary>
        private CollisionType GetCollisionTypeFromObjectDef(TargetObjectDef objectDef)
        {
            CollisionType types = CollisionType.None;

            if (!objectDef.UserProperties.ContainsKey("weapons") || (String)objectDef.UserProperties["weapons"] == "true")
            {
                types = types | CollisionType.Weapons;
            }
            if (!objectDef.UserProperties.ContainsKey("mover") || (String)objectDef.UserProperties["mover"] == "true")
            {
                types = types | CollisionType.Mover;
            }
            if (objectDef.UserProperties.ContainsKey("river") && (String)objectDef.UserProperties["river"] == "true")
            {
                types = types | CollisionType.River;
            }
            if (objectDef.UserProperties.ContainsKey("deep_material_surface") && (String)objectDef.UserProperties["deep_material_surface"] == "true")
            {
                types = types | CollisionType.DeepSurface;
            }
            if (objectDef.UserProperties.ContainsKey("foliage") && (String)objectDef.UserProperties["foliage"] == "true")
            {
                types = types | CollisionType.Foliage;
            }
            if (objectDef.UserProperties.ContainsKey("stair_slope") && (String)objectDef.UserProperties["stair_slope"] == "true")
            {
                types = types | CollisionType.StairSlope;
            }
            if (objectDef.UserProperties.ContainsKey("material") && (String)objectDef.UserProperties["material"] == "true")
            {
                types = types | CollisionType.Material;
            }
            // Mover is settled above, and here it picks the defaults. Example: with no properties
            // at all the result is Weapons|Mover|NotHorse|Cover|NotVehicle, while mover="false"
            // alone gives just Weapons.
            if (types.HasFlag(CollisionType.Mover))
            {
                if (!objectDef.UserProperties.ContainsKey("horse") || (String)objectDef.UserProperties["horse"] == "true")
                {
                    types = types | CollisionType.NotHorse;
                }
                if (!objectDef.UserProperties.ContainsKey("cover") || (String)objectDef.UserProperties["cover"] == "true")
                {
                    types = types | CollisionType.Cover;
                }
                if (!objectDef.UserProperties.ContainsKey("vehicle") || (String)objectDef.UserProperties["vehicle"] == "true")
                {
                    types = types | CollisionType.NotVehicle;
                }
            }
            else
            {
                if (objectDef.UserProperties.ContainsKey("horse") && (String)objectDef.UserProperties["horse"] == "true")
                {
                    types = types | CollisionType.NotHorse;
                }
                if (objectDef.UserProperties.ContainsKey("cover") && (String)objectDef.UserProperties["cover"] == "true")
                {
                    types = types | CollisionType.Cover;
                }
                if (objectDef.UserProperties.ContainsKey("vehicle") && (String)objectDef.UserProperties["vehicle"] == "true")
                {
                    types = types | CollisionType.NotVehicle;
                }
            }

            return types;
        }

        /// <summary>
        /// Compares Class case-insensitively against five class names, so "COL_Sphere" gives
        /// Sphere; any other value, including null, gives Unknown.
        /// </summary>
        private CollisionObjectType GetObjectTypeFromObjectDef(TargetObjectDef objectdef)
        {
            if (String.Compare(objectdef.Class, "col_box", true) == 0)
            {
                return CollisionObjectType.Box;
            }
            else if (String.Compare(objectdef.Class, "col_capsule", true) == 0)
            {
                return CollisionObjectType.Capsule;
            }
            else if (String.Compare(objectdef.Class, "col_cylinder", true) == 0)
            {
                return CollisionObjectType.Cylinder;
            }
            else if (String.Compare(objectdef.Class, "col_mesh", true) == 0)
            {
                return CollisionObjectType.Mesh;
            }
            else if (String.Compare(objectdef.Class, "col_sphere", true) == 0)
            {
                return CollisionObjectType.Sphere;
            }
            else
            {
                return CollisionObjectType.Unknown;
            }
        }
        #endregion // Private Methods
    } // CollisionObject
} // MapExportValidation.Validator
