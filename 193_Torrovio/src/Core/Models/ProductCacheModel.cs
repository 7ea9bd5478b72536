/*
 * Base for cached models, holding the timestamp of when the data was generated.
 */
namespace Torrovio.Core.Models
{
    using System;

    public abstract class ProductCacheModel
    {
        public DateTime GenerationTimeStamp { get; set; }
    }
}
