/*
 * Mutable bucket record: an id, a name, the active version id and the list of promoted version
 * ids.
 */
using System.Collections.Generic;

namespace RaltaRix.Server
{
    public interface IBucket
    {
        string ActiveVersionId { get; set; }
        string Name { get; set; }
        List<string> PromotedVersionIds { get; set; }
        string Id { get; set; }
    }
}
