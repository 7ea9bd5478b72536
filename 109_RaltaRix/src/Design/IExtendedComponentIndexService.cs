/*
 * Extends IComponentIndexService with lookups that connect file names, component identities,
 * images, owning projects and design components. It also registers components that may not be
 * saved yet. AddDesignTimeComponent and RemoveDesignTimeComponent enter and withdraw designer
 * components, and ReplaceComponent swaps one instance for another. Events report parent changes,
 * reloads, clears and project reference changes.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using RaltaRix.Solution;
using VeracodeAttributes;

namespace RaltaRix.Design
{
    /// <summary>
    /// Image categories for the GetImage overload that takes an ImageType; Default has the value 0.
    /// </summary>
    public enum ImageType { Default, Property, Event, Method }

	/// <summary>
	/// This interface supports indexing of new, potentially unsaved, components
	/// being added to a designer.  Implementers of this interface
	/// should manage the process through which all components added
	/// to a designer surface through the AddDesignTimeComponent and
	/// RemoveDesignTimeComponent methods.
	/// </summary>
	public interface IExtendedComponentIndexService : IComponentIndexService
	{
		ComponentIdentity GetId( string fileName );
		string GetFileName( ComponentIdentity uniqueId );
		Image GetImage(ImageType imageType);
        Image GetImage(ComponentIdentity uniqueId);

		void AddDesignTimeComponent( IComponent comp );
		void RemoveDesignTimeComponent( IComponent comp );

		IComponent[] GetImplementingComponents( Type interfaceType );
		IComponent[] GetReferences( Type type );
		void ReplaceComponent(IComponent component, IComponent newComponent);
        /// <summary>
        /// Overload with an explicit flag for whether the replaced component is destroyed. The
        /// two-argument overload leaves that choice to the implementer.
        /// </summary>
        void ReplaceComponent( IComponent component, IComponent newComponent, bool destroyOldComponent );
		IComponent[] GetAllComponents();
		IComponent[] GetAllComponents(IComponent dc);
		/// <summary>
		/// Filters by full type name. The flag asks for only the first matching instance rather
		/// than all of them.
		/// </summary>
		IComponent[] GetAllComponents(string fullTypeName, bool firstInstanceOnly);
        IProject GetOwnerProject( IComponent comp );
        IProject GetOwnerProject(ComponentIdentity compId);
        /// <summary>
        /// The first argument is the accessing project and the second the project being accessed.
        /// </summary>
        bool IsProjectAccessible( IProject accessingProject, IProject accessedProject );
		ComponentIdentity GetDesignComponentId(IComponent component);
		ComponentIdentity GetDesignComponentId(ComponentIdentity componentIdentity);
		event ComponentEventHandler ComponentParentChanged;
		event EventHandler Reloaded;
		event EventHandler Cleared;
        event EventHandler ProjectReferenceChanged;
    }
}
