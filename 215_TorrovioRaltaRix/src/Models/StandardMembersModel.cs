/*
 * Root of the standard members model: a default-view flag and a list of types.
 */
using System.Collections.ObjectModel;

namespace Torrovio.RaltaRix.Models;

public class StandardMembersModel
{
    public bool DefaultToStandardView { get; set; }

    public ObservableCollection<StandardTypeModel> Types { get; set; } = [];
}
