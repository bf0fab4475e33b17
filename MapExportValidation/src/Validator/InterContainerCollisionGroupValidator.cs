/*
 * Reports collision groups in a container scene that another container scene in the same
 * collection also uses. Validate first builds a table from each lowercased collision group to the
 * file name, without extension, of the first other container that uses it. It then checks each
 * exported collision object of the current scene against that table. Non-container scenes pass
 * without checking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using RSG.Base.Configuration;
using RSG.SceneXml;

namespace MapExportValidation.Validator
{
    
    internal class InterContainerCollisionGroupValidator : Validation.IInterSceneValidator
    {
        public override bool Validate(IBranch branch, RSG.Pipeline.Content.ContentTreeHelper treeHelper, 
                                      Scene scene, SceneCollection sceneCollection, 
                                      Validation.ValidatorOptions options)
        {
            if (scene.SceneType != SceneType.Container)
                return (true);

            bool validated = true;
            IEnumerable<Scene> containerScenes = sceneCollection.GetScenesOfMapType(SceneType.Container);

            // Build collision group dictionary from containers.
            Dictionary<String, String> collisionGroups = new Dictionary<String, String>();
            // The current scene is left out of the table so its own objects don't clash with
            // themselves, which means a group repeated within one container is allowed.
            foreach (Scene propScene in containerScenes.Where(propScene => propScene != scene))
            {
                foreach (TargetObjectDef propObjDef in propScene.Objects)
                {
                    if (!(propObjDef.IsObject() && propObjDef.HasCollision() && !propObjDef.DontExport()))
                        continue;

                    String CollisionGroup = propObjDef.GetAttribute<string>(RSG.SceneXml.AttrNames.OBJ_COLLISION_GROUP,
                                                                            RSG.SceneXml.AttrDefaults.OBJ_COLLISION_GROUP);
                    String lcCollisionGroup = CollisionGroup.ToLower();

                    // Empty groups and a group equal to the default value are left out of the
                    // table.
                    if (!String.IsNullOrEmpty(lcCollisionGroup))
                    {
                        // Don't bother checking the default value.
                        if (lcCollisionGroup == RSG.SceneXml.AttrDefaults.OBJ_COLLISION_GROUP)
                            continue;

                        // Only the first container seen for a group is kept, so the error names
                        // that one even when several containers share the group.
                        if (!collisionGroups.ContainsKey(lcCollisionGroup))
                        {
                            collisionGroups.Add(lcCollisionGroup, Path.GetFileNameWithoutExtension(propScene.Filename));
                        }
                    }
                }
            }

            // Compare with objects in the container.
            foreach (TargetObjectDef propObjDef in scene.Objects)
            {
                if (!(propObjDef.IsObject() && propObjDef.HasCollision() && !propObjDef.DontExport()))
                    continue;

                String CollisionGroup = propObjDef.GetAttribute<string>(RSG.SceneXml.AttrNames.OBJ_COLLISION_GROUP,
                                                                        RSG.SceneXml.AttrDefaults.OBJ_COLLISION_GROUP);                                   
                String lcCollisionGroup = CollisionGroup.ToLower();

                // Lookup is by the lowercased name while the error shows the original spelling:
                // 'Barrier_01' here clashes with 'barrier_01' from container X and is reported as
                // 'Barrier_01' already used in X.
                if (collisionGroups.ContainsKey(lcCollisionGroup))
                {
                    string error = String.Format("The collision group '{0}' is already used in '{1}'",
                            CollisionGroup, collisionGroups[lcCollisionGroup]);
                    AddError(propObjDef, error);
                    validated = false;
                }
            }

            return validated;
        }
    }
}
