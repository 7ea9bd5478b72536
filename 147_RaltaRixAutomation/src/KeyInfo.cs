using System;
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix.Design;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Contains properties to specify details of a Key.
	/// </summary>
	public class KeyInfo
	{
		private string mKeyName;
		private ComponentIdentity mCloneContextId;
		private string mKeyObjectTypeName = null;
		private bool mSetUpstream;
		private string mTokenizedText = null;
		List<string> mTokens = new List<string>(); 
		/// <summary>
		/// With the parameterless constructor, mKeyType stays at the enum's zero value until
		/// KeyType or KeyObjectTypeName sets it.
		/// </summary>
		CloneKeyType mKeyType;

        /// <summary>
		/// Constructor
		/// </summary>
        /// <param name="name">Key Name</param>
        /// <param name="cloneContextId">Class Id</param>
        /// <param name="keyObjectTypeName">Type of SmartKey</param>
        /// <param name="keyType">Type of Key</param>
        /// <param name="setUpstream">bool whether to SetUpstream or not</param>
		public KeyInfo(string name, ComponentIdentity cloneContextId, string keyObjectTypeName, CloneKeyType keyType, bool setUpstream)
        {
            // The constructor writes fields directly and bypasses the property rules. "Default" is
            // kept as given, and keyType is not forced to Smart.
            mKeyName = name;
            mCloneContextId = cloneContextId;
            mKeyObjectTypeName = keyObjectTypeName;
            mSetUpstream = setUpstream;
            mKeyType = keyType;
		}

        /// <summary>
		/// Constructor
		/// </summary>
        public KeyInfo() {}

		/// <summary>
		/// Gets or sets the KeyName.
		/// </summary>
		public string KeyName
		{
			get { return mKeyName; }
			set 
            {
                // The match is exact and case-sensitive. Setting "Default" and reading back gives
                // "None", while "default" is stored unchanged.
                if(value == "Default")
                    mKeyName = "None";
                else
				    mKeyName = value;
			}
		}

		/// <summary>
		/// Gets or sets the CloneContextId.
		/// </summary>
		public ComponentIdentity CloneContextId
		{
			get { return mCloneContextId; }
			set { mCloneContextId = value; }
		}

		/// <summary>
		/// Gets or sets the KeyObjectTypeName.
		/// </summary>
		public string KeyObjectTypeName
		{
			get { return mKeyObjectTypeName; }
			set 
            {
                // A non-empty type name forces KeyType to Smart, and null or empty leaves it as it
                // was. Setting KeyType before this property can therefore be overwritten.
                if ( !string.IsNullOrEmpty( value ) )
                {
                    this.mKeyType = CloneKeyType.Smart;
                }

                mKeyObjectTypeName = value;
            }
		}

		/// <summary>
		/// Gets or sets the SetUpstream.
		/// </summary>
        /// <value> whether to SetUpstream or not</value>
		public bool SetUpstream
		{
			get { return mSetUpstream; }
			set { mSetUpstream = value; }
		}

        /// <summary>
        /// List of Tokens in simple text with space in key
        /// </summary>
        [DesignerSerializationVisibilityAttribute( DesignerSerializationVisibility.Content )]
        public List<string> Tokens
        {
            get
            {
                // There is no setter. With Content serialization, the designer fills this existing
                // list instead of replacing it.
                return this.mTokens;
            }
        }

        /// <summary>
        /// Text of the Token in simple text.
        /// </summary>
        public string TokenizedText
        {
            get
            {
                return this.mTokenizedText;
            }
            set
            {
                mTokenizedText = value;
            }
        }

        /// <summary>
        /// Gets or sets the KeyType to be used for this Key
        /// </summary>
        public CloneKeyType KeyType
        {
            get
            {
                return this.mKeyType;
            }
            set
            {
                this.mKeyType = value;
            }
        }
	}
}
