/*
 * Holds a set of cloned components in a ComponentCollection together with the IKeyProvider that
 * belongs to that component array, so consumers get the clones and their key provider as one
 * object.
 */
using System.ComponentModel;
using System.Security.Permissions;

namespace RaltaRix.Design
{
	/// <summary>
	/// Provides a collection of cloned design components.
	/// </summary>
	public class CloneCollection : ComponentCollection
	{
		/// <summary>
		/// The key provide for this instance.
		/// </summary>
		public IKeyProvider KeyProvider {get; private set;}
		/// <summary>
		/// Initializes a new instance of <see cref="CloneCollection"/> using the specified array of <see cref="IComponent"/>
		/// objects and the key provider for the array.
		/// </summary>
		/// <param name="components">An array of <see cref="IComponent"/> objects to initialize the collection with.</param>
		/// <param name="keyProvider">The key provider corresponding to the <see cref="IComponent"/> array the collection
		/// is being initialized with.</param>
		public CloneCollection(IComponent[] components, IKeyProvider keyProvider) : base(components)
		{
			// The key provider is stored as given with no null check, so KeyProvider is null if
			// the caller passes null.
			this.KeyProvider = keyProvider;
		}
	}
}
