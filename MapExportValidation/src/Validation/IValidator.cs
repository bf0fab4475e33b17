/*
 * Defines what every validator exposes: an enabled flag, and separate error, warning and info
 * message lists, each keyed by the object concerned.
 */
using System;
using System.Collections.Generic;
using RSG.Base.Configuration;
using RSG.Pipeline.Content;
using RSG.Pipeline.Core;
using RSG.SceneXml;

namespace MapExportValidation.Validation
{
    public interface IValidator
    {
        bool Enabled { get; }

        Dictionary<TargetObjectDef, List<String>> Errors { get; }
        Dictionary<TargetObjectDef, List<String>> Warnings { get; }
        Dictionary<TargetObjectDef, List<String>> Infos { get; }
    }
}
