/*
 * Keeps associations between string keys and controls, each paired with a control's
 * ComponentIdentity. Callers add, remove or rename an association, test whether a key is taken,
 * and fetch the control for a key. A duplicate key makes adding or renaming throw
 * InvalidOperationException, so a key refers to at most one control. GetControl returns null for
 * an unknown key instead of throwing. The manager is IDisposable, so its owner disposes it when
 * finished.
 */
using System;
using RaltaRix.Design;
using RaltaRix;

namespace RaltaRix.Adapters
{
	/// <summary>
	/// Every method takes a ComponentIdentity together with the key, so a key is always given with
	/// an identity when added, renamed, tested or looked up. IsKeyAssociatedWithControl lets a
	/// caller check for a key before adding it, avoiding the duplicate-key exception. Renaming
	/// needs both the old and the new key plus the control instance.
	/// </summary>
	public interface IControlKeyManager : IDisposable
	{
		/// <summary>
		/// Associates a control and key.
		/// </summary>
		/// <param name="id">The ComponentIdentity of the control.</param>
		/// <param name="instance">The instance of the control.</param>
		/// <param name="key">The key the control references.</param>
		/// <exception cref="System.ArgumentNullException">Thrown if parameters are null or missing information.</exception>
		/// <exception cref="System.InvalidOperationException">Thrown if the key is already associated with a control.</exception>
		void AssociateKeyWithControl(ComponentIdentity id, IControl instance, String key);

		/// <summary>
		/// Dissociates a control and key.
		/// </summary>
		/// <param name="id">The ComponentIdentity of the control.</param>
		/// <param name="key">The key to disassociate.</param>
		/// <exception cref="System.ArgumentNullException">Thrown if parameters are null or missing information.</exception>
		void DisassociateKeyWithControl(ComponentIdentity id, String key);

		/// <summary>
		/// Associates a new key to the specified control.
		/// </summary>
		/// <param name="id">The ComponentIdentity of the control.</param>
		/// <param name="instance">The instance of the control to associate a key with.</param>
		/// <param name="oldKey">The old key value.</param>
		/// <param name="newKey">The new key value to assign.</param>
		/// <exception cref="System.ArgumentNullException">Thrown if parameters are null or missing information.</exception>
		/// <exception cref="System.InvalidOperationException">Thrown if the old key value does not exist in the associated list of keys -or-
		/// the control identified by id is not in the list of controls or the new key name already exists.</exception>
		void ReassociateKeyWithControl(ComponentIdentity id, IControl instance, String oldKey, String newKey);

		/// <summary>
		/// Returns whether a key is already associated.
		/// </summary>
		/// <param name="id">The ComponentIdentity of the control.</param>
		/// <param name="key">The key to search for.</param>
		/// <returns>True if the key has already been associated with a control, otherwise false.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown if the adapter is null or key is null or missing information.</exception>
		Boolean IsKeyAssociatedWithControl(ComponentIdentity id, String key);

		/// <summary>
		/// Return the control associated with a specific key.
		/// </summary>
		/// <param name="id">The ComponentIdentity of the control.</param>
		/// <param name="key">The key to search for.</param>
		/// <returns>The control if found, otherwise null.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown if parameters are null or missing information.</exception>
		IControl GetControl(ComponentIdentity id, String key);

	}
}
