/*
 * A named group of common types with a filter that defaults to All and an item list that starts
 * empty rather than null.
 */
using System.Collections.Generic;

using Torrovio.Studio.Shared.Models;

namespace Torrovio.Design.Models
{
    public class CommonTypeCategoryModel
    {
        public string Name { get; set; }
        
        public CommonTypeCategoryFilter Filter { get; set; } = CommonTypeCategoryFilter.All;
        
        public List<CommonTypeItemModel> Items { get; set; } = new List<CommonTypeItemModel>();
    }
}
