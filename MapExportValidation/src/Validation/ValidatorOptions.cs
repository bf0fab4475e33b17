/*
 * String-keyed option bag handed to every validator; Program puts the build root under "build".
 */
using System;
using System.Collections.Generic;

namespace MapExportValidation.Validation
{
    public class ValidatorOptions : Dictionary<String, Object>
    {
    } // ValidatorOptions
} // MapExportValidation.Validation
