using System;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;

namespace RaltaRix.Adapters
{
	/// <summary>
	/// An automation control: a design component that is matched to, and attached to, a target of a
	/// running application. Controls form a tree (Parent, Controls) under an adapter.
	/// </summary>
	public interface IControl : IDesignComponent, IDynamicMemberProvider
	{
		/// <summary>The control this control is a child of; null for a top-level control of an adapter.</summary>
		IControl Parent { get; set; }

		/// <summary>The target the control is attached to; null while the control is not created.</summary>
		ITarget Target { get; }

		/// <summary>The child controls.</summary>
		ControlList Controls { get; }

		/// <summary>The adapter that owns the control tree.</summary>
		IAdapter Adapter { get; }

		/// <summary>True while the control is attached to a target.</summary>
		bool IsCreated { get; }

		/// <summary>True if the control takes part in matching.</summary>
		bool CanMatch { get; }

		/// <summary>True for a control that only groups other controls and has no target of its own.</summary>
		bool IsPlaceHolder { get; }

		/// <summary>Milliseconds the control waits for its target.</summary>
		int Timeout { get; set; }

		/// <summary>Whether the text of the control is masked in recorded events.</summary>
		MaskEventOption MaskEventText { get; set; }

		/// <summary>Whether the value of the control is masked in recorded events.</summary>
		MaskEventOption MaskEventValue { get; set; }

		/// <summary>Whether changes of the control are forwarded to the object explorer.</summary>
		bool ForwardObjectExplorerEvent { get; set; }

		/// <summary>Whether the control lets go of its target when the target is hidden.</summary>
		bool UnmatchOnHidden { get; set; }

		/// <summary>Whether the designer shows the control without children even where its target could hold some.</summary>
		bool TreatAsNonContainer { get; set; }

		bool Attach(ITarget target);
		void Detach();
		void Detach(bool destroyControl);
		void Initialize(ITarget target);
		void NotifyMatchingService();

		event EventHandler Created;
		event EventHandler<ControlDestroyedEventArgs> Destroyed;
	}
}
