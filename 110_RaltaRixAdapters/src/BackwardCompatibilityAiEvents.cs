/*
 * Defines event argument classes that hand data from an event raiser to its handlers: a created
 * context with a description, a recordable action name with its target, suspend-interrogation
 * settings, and a dialog message with a caption. Each stores its constructor arguments without
 * checks, so null values pass straight through. They differ in mutability: ContextCreatedEventArgs
 * exposes public fields and InterrogationDialogEventArgs public setters, so those can be changed
 * after construction, while the action and suspension arguments stay fixed once built.
 */
using System;

namespace RaltaRix.Adapters
{
	/// <summary>
	/// Event argument class containing the context created, as well as some additional informative description.
	/// </summary>
	public class ContextCreatedEventArgs : EventArgs
	{
		/// <summary>
		/// The initial context is just a starting point used to create additional context.
		/// </summary>
		public ITarget Context;

		/// <summary>
		/// This field indicates the reason for generating this event.
		/// </summary>
		public string Description;

		/// <summary>
		/// Constructs a new event args class using the context indicated and a description exlaining the event.
		/// </summary>
		/// <param name="context">The context to be handed to an interrogation for use as a "search space".</param>
		/// <param name="description">The description explaining the reason this event was generated.</param>
		public ContextCreatedEventArgs(ITarget context, string description)
		{
			// These are public fields rather than properties, so any code holding the instance can
			// replace either value.
			Context = context;
			Description = description;
		}

	}


	/// <summary>
	/// Event argument class containing the name of a recordable action and its target.
	/// </summary>
	public class RecordableActionOccurredEventArgs : EventArgs
	{
		/// <summary>
		/// Creates a new instance of <see cref="RecordableActionOccurredEventArgs"/>
		/// </summary>
		/// <param name="eventName">The name of the action.</param>
		/// <param name="target">The target of the action.</param>
		public RecordableActionOccurredEventArgs(string eventName, ITarget target)
		{
			// Both properties are get-only auto-properties, so this constructor is the only place
			// they are assigned.
			EventName = eventName;
			Target = target;
		}

		/// <summary>
		/// The name of the action.
		/// </summary>
        public string EventName { get; }

        /// <summary>
		/// The target of the action.
		/// </summary>
        public ITarget Target { get; }
    }

	/// <summary>
	/// SuspendInterrogation event arguments
	/// </summary>
	public class SuspendInterrogationEventArgs : EventArgs
	{

		/// <summary>
		/// Creates a new instance of <see cref="SuspendInterrogationEventArgs"/>
		/// </summary>
		/// <param name="title"></param>
		/// <param name="allowInterrogation"></param>
		/// <param name="allowSuspendDelay"></param>
		public SuspendInterrogationEventArgs(string title, bool allowInterrogation, bool allowSuspendDelay)
		{
			// The setters are private, so these three values stay as given for the life of the
			// instance.
			Title = title;
			AllowInterrogation = allowInterrogation;
			AllowSuspendDelay = allowSuspendDelay;
		}

		/// <summary>
		/// Title
		/// </summary>
        public string Title { get; private set; }

        /// <summary>
		/// AllowInterrogation
		/// </summary>
        public bool AllowInterrogation { get; private set; }

        /// <summary>
		/// AllowSuspendDelay
		/// </summary>
        public bool AllowSuspendDelay { get; private set; }
    }

	/// <summary>
	/// Event argument class containing a message and a caption.
	/// </summary>
	public class InterrogationDialogEventArgs : EventArgs
	{
		/// <summary>
		/// Creates a new instance of <see cref="InterrogationDialogEventArgs"/>
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="caption">The caption.</param>
		public InterrogationDialogEventArgs(string message, string caption)
		{
			// Message and Caption keep public setters, so the text can be rewritten after
			// construction.
			Message = message;
			Caption = caption;
		}

		/// <summary>
		/// The message.
		/// </summary>
        public string Message { get; set; }

        /// <summary>
		/// The caption.
		/// </summary>
        public string Caption { get; set; }
    }

}
