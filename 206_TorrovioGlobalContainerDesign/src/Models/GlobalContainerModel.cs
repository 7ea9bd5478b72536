using System.ComponentModel;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Studio.Shared.Collections;

namespace Torrovio.GlobalContainer.Design.Models
{
    /// <summary>
    /// The root of the global container tree: the design component and the items below it.
    /// </summary>
    public class GlobalContainerModel : IGlobalContainerItemOwner
    {
        /// <inheritdoc />
        public IComponent Component { get; set; }

        /// <inheritdoc />
        public SortedObservableCollection<GlobalContainerComponentModel> Items { get; } = new SortedObservableCollection<GlobalContainerComponentModel>();

        /// <summary>
        /// Finds the item with the given id anywhere in the tree; null when there is none.
        /// </summary>
        public GlobalContainerComponentModel FindItem(ComponentIdentity id)
        {
            return FindItem(item => item.Id == id);
        }

        /// <summary>
        /// Finds the item of the given component anywhere in the tree; null when there is none.
        /// </summary>
        public GlobalContainerComponentModel FindItem(IComponent component)
        {
            return FindItem(item => item.Component == component);
        }

        private GlobalContainerComponentModel FindItem(System.Func<GlobalContainerComponentModel, bool> match)
        {
            var pending = new System.Collections.Generic.Stack<GlobalContainerComponentModel>(Items);
            while (pending.Count > 0)
            {
                var item = pending.Pop();
                if (match(item))
                {
                    return item;
                }

                foreach (var child in item.Items)
                {
                    pending.Push(child);
                }
            }

            return null;
        }
    }
}
