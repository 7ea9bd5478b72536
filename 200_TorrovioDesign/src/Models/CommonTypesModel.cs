/*
 * Common type catalogue kept in ProgramData under TorrovioCommonTypes and created if missing. It
 * starts at version 1.0 with empty assembly and category lists, so a new file has no null
 * collections.
 */
using System;
using System.Collections.Generic;

using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Models
{
	[Configuration("TorrovioCommonTypes", ConfigurationLocation.ProgramData,
        ConfigurationBehavior.CreateIfMissing)]
    public class CommonTypesModel
    {
        public Version Version { get; set; } = new Version(1, 0);
        
        public List<string> AdditionalAssemblies { get; set; } = new List<string>();
        
        public List<CommonTypeCategoryModel> Categories { get; set; } = new List<CommonTypeCategoryModel>();
    }
}
