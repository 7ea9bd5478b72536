/*
 * Declares a builder holding an observable collection of conditions, each exposing only a settable
 * int Id.
 */
using System.Collections.ObjectModel;

namespace Torrovio.Design.Services;

/// <summary>
/// Defines a control's ability to be treated as a query condition builder where
/// the conditions are managed in a collection.
/// </summary>
public interface IQueryConditionBuilder
{
    /// <summary>
    /// The collection has a setter, so the whole list can be replaced as well as edited in place.
    /// </summary>
    ObservableCollection<IQueryCondition> Conditions { get; set; }
}

public interface IQueryCondition
{
    int Id { get; set; }
}
