using System.ComponentModel;
using Torrovio.Core.ComponentServices;

namespace Torrovio.RASL.Design {
    /// <summary>
    /// A placeholder that is a sited component (see <see cref="PlaceholderComponent"/>).
    /// </summary>
    public interface IPlaceholderComponent : IPlaceholder, IComponent {
    }
}
