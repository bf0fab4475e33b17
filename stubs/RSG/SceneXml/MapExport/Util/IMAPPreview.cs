// Stand-in for the maker's RSG.SceneXml.MapExport.Util IMAP preview: the entities of one scene
// written as a preview IMAP.
using System;
using System.IO;
using RSG.Base.Configuration;
using RSG.Pipeline.Core;
using RSG.SceneXml.MapExport.Project.GTA5_NG;

namespace RSG.SceneXml.MapExport.Util
{
    /// <summary>
    /// Writes preview IMAP files.
    /// </summary>
    public static class IMAPPreview
    {
        /// <summary>
        /// Writes the scene's entities, as the IMAP serialiser has sorted them, to
        /// (folder)/(scene)_preview.imap.
        /// </summary>
        public static void GenerateIMAPsForPreview_GTA5_NG(IBranch branch, String folder, IContentTree tree, Scene scene,
            SceneSerialiserIMAP serialiser, bool overwrite)
        {
            String filename = Path.Combine(folder, Path.GetFileNameWithoutExtension(scene.Filename) + "_preview.imap");
            if (overwrite || !File.Exists(filename))
                serialiser.Write(filename, serialiser.EntitiesOf(scene));
        }
    }
} // RSG.SceneXml.MapExport.Util
