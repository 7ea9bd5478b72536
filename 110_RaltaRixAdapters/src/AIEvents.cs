/*
 * Carries data to event handlers: one event argument holds a target, another holds translator
 * metadata, and a plain class pairs a file name with a flag saying whether that file is a
 * translator. Each event argument stores its value once in the constructor and exposes it
 * read-only.
 */
namespace RaltaRix.Adapters
{
    using System;


    /// <summary>
    /// Event argument class containing a new target.
    /// </summary>
    public class TargetEventArgs : EventArgs
    {
        /// <summary>
        /// Set only by the constructor; no null check is made, so a null target is passed on as
        /// given.
        /// </summary>
        private ITarget mTarget;

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetEventArgs"/> class.
        /// </summary>
        /// <param name="target">The target to be contained by the class instance.</param>
        public TargetEventArgs(ITarget target)
        {
            mTarget = target;
        }

        /// <summary>
        /// The target contained by the event argument class.
        /// </summary>
        public ITarget Target
        {
            get { return mTarget; }
        }
    }

	/// <summary>
	/// Event argument class containing new metadata for a translation.
	/// </summary>
	public class TranslatorDataEventArgs : EventArgs
	{
		private readonly ITranslatorData mTranslatorData;

		/// <summary>
		/// Initializes a new instance of the <see cref="TranslatorDataEventArgs"/> class.
		/// </summary>
		/// <param name="data">The data to be contained by the class instance.</param>
		public TranslatorDataEventArgs(ITranslatorData data)
		{
			mTranslatorData = data;
		}

		/// <summary>
		/// The data contained by the event argument class.
		/// </summary>
		public ITranslatorData TranslatorData
		{
			get { return mTranslatorData; }
		}

	}

	/// <summary>
	/// Unlike the event argument classes above, both properties have public setters, so a holder
	/// can change the name or the flag after construction.
	/// </summary>
	public class FileToInject
	{
		public string FileName { get; set; }
		public bool IsTranslator { get; set; }

		public FileToInject(string fileName, bool isTranslator)
		{
			FileName = fileName;
			IsTranslator = isTranslator;
		}
	}
}
