/*
 * Groups the standard properties and methods of one type, identified by its full name; both lists
 * start empty.
 */
using System.Collections.ObjectModel;

namespace Torrovio.RaltaRix.Models;

public class StandardTypeModel
{
    public string FullName { get; set; }

    public ObservableCollection<StandardPropertyModel> Properties { get; set; } = [];

    public ObservableCollection<StandardMethodModel> Methods { get; set; } = [];
}
