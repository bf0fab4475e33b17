// Stand-in for the maker's RSG.Pipeline.Core library: the content tree types and the pipeline
// constants.
using System;
using System.Collections.Generic;
using RSG.Base.Configuration;

namespace RSG.Pipeline.Core
{
    /// <summary>
    /// Exit codes and parameter names of the pipeline.
    /// </summary>
    public static class Constants
    {
        public static readonly int Exit_Success = 0;
        public static readonly int Exit_Failure = 1;

        /// <summary>
        /// Map node parameter: the container is linked to an SLOD2 container.
        /// </summary>
        public static readonly String ParamMap_SLOD2Link = "slod2link";
    }

    /// <summary>
    /// A file node of the content tree: its name and its other attributes as parameters.
    /// </summary>
    public interface IContentNode
    {
        String Name { get; }
        IDictionary<String, Object> Parameters { get; }
    }

    /// <summary>
    /// A process of the content tree: its type with its input and output nodes.
    /// </summary>
    public interface IProcess
    {
        String Type { get; }
        IEnumerable<IContentNode> Inputs { get; }
        IEnumerable<IContentNode> Outputs { get; }
    }

    /// <summary>
    /// A branch's content tree.
    /// </summary>
    public interface IContentTree
    {
        IBranch Branch { get; }
        IEnumerable<IProcess> Processes { get; }
    }
} // RSG.Pipeline.Core
