/*
 * Key attribute naming a tokenizer class and a text entry message. Its constructor rejects any
 * tokenizer type not assignable to IKeyTokenizer.
 */
using Torrovio.Exceptions;
using System;

namespace RaltaRix.Design
{
	public class ProvidesTokenizedKeyAttribute : ProvidesKeyAttribute
	{
		private Type mTokenizerClass;
		private string mTextEntryMessage;

		public ProvidesTokenizedKeyAttribute(string name, Type tokenizerClass, string textEntryMessage) : this(name, tokenizerClass, textEntryMessage, false)
		{
		}

		/// <summary>
		/// Passes no ClonesFireEvents, so that flag is always false for this attribute.
		/// </summary>
		public ProvidesTokenizedKeyAttribute(string name, Type tokenizerClass, string textEntryMessage, bool absolute) : base(name, absolute)
		{
			// Runs whenever the attribute is constructed, such as when it is read through
			// reflection. A null tokenizerClass makes IsAssignableFrom return false and also
			// throws.
			if (!typeof(IKeyTokenizer).IsAssignableFrom(tokenizerClass))
				throw new InvalidCastException("TokenizerClass must implement IKeyTokenizer.");

			mTokenizerClass = tokenizerClass;
			mTextEntryMessage = textEntryMessage;
		}

		public Type TokenizerClass
		{
			get { return mTokenizerClass; }
		}

		public string TextEntryMessage
		{
			get { return mTextEntryMessage;  }
		}
	}
}
