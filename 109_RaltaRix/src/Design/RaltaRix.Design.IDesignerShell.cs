/*
 * Shell-level view of the designer. It finds the active, open or id-specified design components,
 * checks by id whether a designer is open or dirty, and opens designers. It raises events when a
 * designer opens, is closing or has closed, and when a design component is initialized.
 */
using System;
using System.Collections.Generic;

namespace RaltaRix.Design;

/// <summary>
/// Every shell also acts as an IDesignerShellStateChangeService for its state-change notifications.
/// </summary>
public interface IDesignerShell : IDesignerShellStateChangeService
{
    /// <summary>
	/// Gets a reference to the active designed component.
	/// </summary>
	IDesignComponent GetActiveDesignComponent();

	/// <summary>
	/// Gets all the opened designed components.
	/// </summary>
	IEnumerable<IDesignComponent> GetOpenDesignComponents();

	/// <summary>
	/// Gets the designed component with the given id.
	/// </summary>
	IDesignComponent GetDesignComponent(ComponentIdentity dcId);

	/// <summary>
	/// Gets a value indicating whether the designer is currently open.
	/// </summary>
	bool IsDesignerOpen(ComponentIdentity dcId);

	/// <summary>
	/// Gets a value indicating whether the designer is currently dirty.
	/// </summary>
	bool IsDesignerDirty(ComponentIdentity dcId);

	/// <summary>
	/// Opens the designer surface and ready it for design of the indicated
	/// identifier.
	/// </summary>
	/// <param name="designCompId">Design component identifier to open for design.</param>
	void OpenDesigner(ComponentIdentity designCompId);


	/// <summary>
	///  Raised when the designer is opened.
	/// </summary>
	event ComponentDesignerEventHandler DesignerOpened;

	/// <summary>
	///  Raised when the designer is closing.
	/// </summary>
	event ComponentDesignerEventHandler DesignerClosing;

	/// <summary>
	///  Raised when a designer is closed.
	/// </summary>
	event ComponentDesignerEventHandler DesignerClosed;

	/// <summary>
	/// Raised after a design component is initialized.
	/// </summary>
	event EventHandler<DesignComponentEventArgs> DesignComponentInitialized;
}
