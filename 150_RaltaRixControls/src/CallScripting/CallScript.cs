/*
 * Turns a text template into a displayed message. Refresh scans Script for {name} placeholders and
 * keeps one Token per distinct name. Each token is a writable string PropertyInfo that becomes a
 * data fitting and is returned by GetDynamicProperty. On execution, DoCustomWork copies matching
 * input values into the tokens, BuildMessage substitutes them into the template, and the text is
 * shown on a ScriptDevice form that runs its own message loop on a separate STA thread. The
 * appearance properties keep no state of their own; they read and write the device or its
 * ScriptBox directly, and that device is created together with the component.
 */
using System;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Security.Principal;
using System.Reflection;
using System.Collections;
using System.Threading;

using RaltaRix.TypeManagement;
using RaltaRix.ComponentModel;
using RaltaRix.Automation;
using RaltaRix.Reflection;
using RaltaRix.Serialization;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Security;
using RaltaRix.DynamicMembers;

namespace RaltaRix.Controls.CallScripting
{
	/// <summary>
	/// Builds a call script message by replacing {token} placeholders with connected values.
	/// </summary>
	[
		Serializable,
		ToolboxItemFilter("RaltaRix.Automation.Automator",ToolboxItemFilterType.Require),
		DesignTimeVisible(true),
		ToolboxItem(true),
		ObjectExplorer(true),
		ConnectionBlockColor(ConnectionBlockColor.Yellow),
		Scope(ConnectableScope.Local),
	]
	public class CallScript : 
		ConnectableWorker, IDynamicPropertyProvider
	{
		#region PublicProperties

		/// <summary>
		/// Gets or sets the color of the back.
		/// </summary>
		/// <value>The color of the back.</value>
		[Category("Appearance")]
		public Color BackColor
		{
			// Every appearance and behaviour property here forwards to the ScriptDevice created in
			// the field initializer, so these values live only on that form.
			get{ return mScriptDevice.ScriptBox.BackColor;}
			set{ mScriptDevice.ScriptBox.BackColor = value;}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [top most].
		/// </summary>
		/// <value><c>true</c> if [top most]; otherwise, <c>false</c>.</value>
		[Category("Appearance")]
		public bool TopMost
		{
			get{ return mScriptDevice.TopMost;}
			set{ mScriptDevice.TopMost = value;}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="CallScript"/> is
		/// read only.
		/// </summary>
		/// <value><c>true</c> if read only; otherwise, <c>false</c>.</value>
		[Category("Appearance")]
		public bool ReadOnly
		{
			get{ return mScriptDevice.ScriptBox.ReadOnly;}
			set{ mScriptDevice.ScriptBox.ReadOnly = value;}
		}

		/// <summary>
		/// Gets or sets the font.
		/// </summary>
		/// <value>The font.</value>
		[Category("Appearance")]
		public Font Font
		{
			get{ return mScriptDevice.ScriptBox.Font;}
			set{ mScriptDevice.ScriptBox.Font = value;}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="CallScript"/> is word
		/// wrap.
		/// </summary>
		/// <value><c>true</c> if word wrap; otherwise, <c>false</c>.</value>
		[Category("Behavior")]
		public bool WordWrap
		{
			get{ return mScriptDevice.ScriptBox.WordWrap;}
			set{ mScriptDevice.ScriptBox.WordWrap = value;}
		}

		/// <summary>
		/// Gets or sets the zoom factor.
		/// </summary>
		/// <value>The zoom factor.</value>
		[Category("Behavior")]
		public float ZoomFactor
		{
			get{ return mScriptDevice.ScriptBox.ZoomFactor;}
			set{ mScriptDevice.ScriptBox.ZoomFactor = value;}
		}

		/// <summary>
		/// Read by CreateForm and passed to ScriptDevice.Initialize, so a change applies only when
		/// the device thread is next started; the Invoke path in DoCustomWork does not pass it
		/// again.
		/// </summary>
		private DisplayStyle mDisplayStyle = DisplayStyle.Popup;

		/// <summary>
		/// Gets or sets the message display style.
		/// </summary>
		/// <value>The message display style.</value>
		[Category("Appearance")]
		public DisplayStyle DisplayStyle
		{
			get{return mDisplayStyle;}
			set{mDisplayStyle = value;}
		}
		
		/// <summary>
		/// Gets or sets the script.
		/// </summary>
		/// <value>The script.</value>
		[Category("Appearance")]
		[Editor("RaltaRix.Controls.CallScripting.CallScriptEditor, RaltaRix.Controls.Design", typeof(System.Drawing.Design.UITypeEditor))]
		public string Script 
		{
			get{return mScript;}
			// Assigning the script re-parses the tokens at once and, once fittings exist, rebuilds
			// them. Because Refresh creates new Token objects, token values set earlier are
			// dropped.
			set{mScript = value; Refresh();}
		}

		/// <summary>
		/// Gets or sets the message.
		/// </summary>
		/// <value>The message.</value>
		[Browsable(false)]
		public string Message
		{
			// Holds the last text produced by BuildMessage; a value set here is replaced at the
			// next execution.
			get{return mMessage;}
			set{mMessage = value;}
		}

		/// <summary>
		/// Gets the display name ("CallScript").
		/// </summary>
		/// <value>The name of the display.</value>
		public override string DisplayName
		{
			get{ return "CallScript"; }
		}

		#endregion //Public Properties

		#region Private Data

		/// <summary>
		/// Maps each token name to its Token. As a Hashtable it has no defined enumeration order,
		/// so BuildMessage and CreateDataFittings need not follow the placeholder order in the
		/// script.
		/// </summary>
		IDictionary mTokens;
		string mScript;
        string mMessage;
        private ScriptDevice mScriptDevice = new ScriptDevice();
		/// <summary>
		/// The STA thread that runs the device's message loop; null until the first execution and
		/// replaced only after the previous loop has ended.
		/// </summary>
		private Thread mThread = null;
		#endregion //Private Data
	
		#region Ctor

		/// <summary>
		/// Initializes a new instance of the <see cref="CallScript"/> class.
		/// </summary>
		public CallScript()
		{
			mTokens = new Hashtable();
		}

		/// <summary>
		/// Disposes the components assigned to this RaltaRix.Controls.CallScripting.CallScript 
		/// object and accompanying RaltaRix.Controls.CallScripting.ScriptDevice
		/// object.
		/// </summary>
		/// <param name="disposing">True if the managed resources should be 
		/// disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) 
		{
			// Closing the device form ends Application.Run on the device thread, which lets that
			// background thread finish.
			if(mScriptDevice != null)
			{ 
				mScriptDevice.Close();
			}
			base.Dispose(disposing);
		}
		
		#endregion //Ctor

		#region Form

		private void CreateForm()
		{
			// Runs on the device thread. The device receives the already built message before
			// Initialize, so DoCustomWork must call BuildMessage before starting this thread.
			mScriptDevice.Script = mMessage;
			mScriptDevice.Initialize(Site, mDisplayStyle);
			// Blocks this thread in a message loop until the device form is closed; while it runs,
			// DoCustomWork reaches the form only through Invoke.
			System.Windows.Forms.Application.Run(mScriptDevice);
		}

		/// <summary>
		/// Builds the resulting message by replacing tokens.
		/// </summary>
		private void BuildMessage()
		{
			// Starts from the template and replaces every occurrence of each {name}: with Script
			// "Hello {Who}, {Who}!" and Who set to "World", the result is "Hello World, World!". A
			// token that has no value yet has a null Value, which StringBuilder.Replace treats as
			// empty, so its placeholder is removed.
			StringBuilder sb = new StringBuilder();
			sb.Append(Script);

			foreach(Token token in mTokens.Values)
			{
				// Replacements are applied one token at a time to the growing text, so a value
				// that contains another token's placeholder can be replaced again by a later
				// token, depending on Hashtable order.
				sb.Replace("{" + token.Name + "}", token.Value);
			}
			mMessage = sb.ToString();
		}

		/// <summary>
		/// Hides the RaltaRix.Controls.CallScripting.ScriptDevice form.  Despite the
		/// Method's name, the RaltaRix.Controls.CallScripting.ScriptDevice is not closed.
		/// </summary>
		public void Hide()
		{
			mScriptDevice.Hide();
		}

		/// <summary>
		/// Rebuilds the tokens from the script and recreates the data fittings.
		/// </summary>
		public void Refresh()
		{
			// Tokens are rebuilt from scratch each time.
			mTokens.Clear();
			if(mScript != null)
			{
				// Splitting on '{' and taking each piece up to its first '}' finds the names. For
				// "a {x} b {y}}" the pieces are "a ", "x} b " and "y}}", giving x and y. Text
				// before the first '{' is checked too, so "p}q {r}" yields p as well as r, and
				// "{}" yields a token with an empty name.
				string[] parts = mScript.Split('{');
				foreach(string part in parts)
				{
					int end = part.IndexOf("}");
					if(end > -1)
					{
						string name = part.Substring(0, end);
						// Repeated placeholders share one token, so a single input value fills
						// every occurrence.
						if(!mTokens.Contains(name))
							mTokens.Add(name, new Token(mTokens, name));
					}
				}
			}

			// Fittings are rebuilt only once mExecutionFitting is set; before that, assigning
			// Script only fills mTokens.
			if(mExecutionFitting != null)
			{
				// Clearing first keeps the body fittings equal to the current token set;
				// FireFittingsChanged then announces the new set.
				BodyFittings.Clear();
				CreateDataFittings();
				FireFittingsChanged();
			}
		}
		#endregion //Form
		
		#region Token
		/// <summary>
		/// Represents one placeholder as a synthetic string PropertyInfo with no declaring or
		/// reflected type, no accessor methods and no attributes. This lets DataFitting and
		/// GetDynamicProperty treat it like a property while the value is stored in the token
		/// itself.
		/// </summary>
		private class Token : PropertyInfo
		{
			private string mName;
			private string mValue;

			/// <summary>
			/// Initializes a new instance of the <see cref="Token"/> class.
			/// </summary>
			/// <param name="dict">The dict.</param>
			/// <param name="name">The name.</param>
			public Token(IDictionary dict, string name)
			{
				mName = name;
			}

			/// <summary>
			/// Gets the value.
			/// </summary>
			/// <value>The value.</value>
			public string Value
			{
				get { return mValue; }
			}
			
			/// <summary>
			/// Gets the name of the property.
			/// </summary>
			/// <value>The name of the dynamic property.</value>
			public override string Name
			{
				get { return mName; }
			}

			/// <summary>
			/// Gets a value indicating whether this instance can read.
			/// </summary>
			/// <value><c>true</c> if this instance can read; otherwise, <c>false</c>.</value>
			public override bool CanRead
			{
				get { return false; }
			}

			/// <summary>
			/// Gets a value indicating whether this instance can write.
			/// </summary>
			/// <value><c>true</c> if this instance can write; otherwise, <c>false</c>.</value>
			public override bool CanWrite
			{
				get { return true; }
			}

			/// <summary>
			/// Gets the type of the property.
			/// </summary>
			/// <value>The type of the dynamic property.</value>
			public override Type PropertyType
			{
				get { return typeof(string); }
			}

			/// <summary>
			/// Gets the value.
			/// </summary>
			/// <param name="obj">The obj.</param>
			/// <param name="invokeAttr">The invoke attr.</param>
			/// <param name="binder">The binder.</param>
			/// <param name="index">The index.</param>
			/// <param name="culture">The culture.</param>
			/// <returns></returns>
			public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, System.Globalization.CultureInfo culture)
			{
				return mValue;
			}

			/// <summary>
			/// Sets the value.
			/// </summary>
			/// <param name="obj">The obj.</param>
			/// <param name="value">The value.</param>
			/// <param name="invokeAttr">The invoke attr.</param>
			/// <param name="binder">The binder.</param>
			/// <param name="index">The index.</param>
			/// <param name="culture">The culture.</param>
			public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, System.Globalization.CultureInfo culture)
			{
				// The reflection setter keeps only strings; any other value, including a boxed
				// number, is stored as null and so empties the placeholder.
				mValue = value as string;
			}

			/// <summary>
			/// Sets the value.
			/// </summary>
			/// <param name="tokenValue">The token value.</param>
			public void SetValue(string tokenValue)
			{
				// Used by DoCustomWork after it has cast the input to string.
				mValue = tokenValue;
			}

			/// <summary>
			/// Returns an array of all custom attributes defined on this member, excluding named attributes, or an empty array if there are no custom attributes.
			/// </summary>
			/// <param name="inherit"><see langword="true"/> to search this member's inheritance chain to find the attributes; otherwise, <see langword="false"/>. This parameter is ignored for properties and events; see Remarks.</param>
			/// <returns>
			/// An array that contains all the custom attributes, or an array with zero elements if no attributes are defined.
			/// </returns>
			public override object[] GetCustomAttributes(bool inherit)
			{
				return new Attribute[0];
			}

			/// <summary>
			/// Returns an array of custom attributes defined on this member, identified by type, or an empty array if there are no custom attributes of that type.
			/// </summary>
			/// <param name="attributeType">The type of attribute to search for. Only attributes that are assignable to this type are returned.</param>
			/// <param name="inherit"><see langword="true"/> to search this member's inheritance chain to find the attributes; otherwise, <see langword="false"/>. This parameter is ignored for properties and events; see Remarks.</param>
			/// <returns>
			/// An array of custom attributes applied to this member, or an array with zero (0) elements if no attributes have been applied.
			/// </returns>
			public override object[] GetCustomAttributes(Type attributeType, bool inherit)
			{
				return new Attribute[0];
			}

			/// <summary>
			/// Indicates whether one or more instance of attributeType is defined on this member.
			/// </summary>
			/// <param name="attributeType">The type of custom attribute to search for. The search includes derived types.</param>
			/// <param name="inherit"><see langword="true"/> to search this member's inheritance chain to find the attributes; otherwise, <see langword="false"/>. This parameter is ignored for properties and events; see Remarks.</param>
			/// <returns>
			/// <see langword="true"/> if one or more instance of attributeType is defined on this member; otherwise, <see langword="false"/>.
			/// </returns>
			public override bool IsDefined(Type attributeType, bool inherit)
			{
				return false;
			}

			/// <summary>
			/// Gets the class object that was used to obtain this instance of MemberInfo.
			/// </summary>
			/// <value></value>
			/// <returns>
			/// The Type object through which this MemberInfo was obtained.
			/// </returns>
			public override Type ReflectedType
			{
				get { return null; }
			}

			/// <summary>
			/// Gets the attributes of the property.
			/// </summary>
			/// <value></value>
			public override PropertyAttributes Attributes
			{
				get { return PropertyAttributes.None; }
			}

			/// <summary>
			/// Gets an array whose elements reflect the public and, if specified, non-public get, set, and other accessors of the property.
			/// </summary>
			/// <param name="nonPublic">Indicates whether non-public methods should be returned in the MethodInfo array. true if non-public methods are to be included; otherwise, false.</param>
			/// <returns>
			/// An array of MethodInfo objects whose elements reflect the get, set, and other accessors of the property reflected by the current instance, if accessors are found; otherwise, this method returns an array with zero (0) elements.
			/// </returns>
			public override MethodInfo[] GetAccessors(bool nonPublic)
			{
				return new MethodInfo[0];
			}

			/// <summary>
			/// Returns the public or non-public get accessor for this property.
			/// </summary>
			/// <param name="nonPublic">Indicates whether a non-public get accessor should be returned. true if a non-public accessor is to be returned; otherwise, false.</param>
			/// <returns>
			/// A MethodInfo object representing the get accessor for this property, if nonPublic is true. Returns null if nonPublic is false and the get accessor is non-public, or if nonPublic is true but no get accessors exist.
			/// </returns>
			public override MethodInfo GetGetMethod(bool nonPublic)
			{
				return null;
			}

			/// <summary>
			/// Returns an array of all the index parameters for the property.
			/// </summary>
			/// <returns>
			/// An array of type ParameterInfo containing the parameters for the indexes. If the property is not indexed, the array has 0 (zero) elements.
			/// </returns>
			public override ParameterInfo[] GetIndexParameters()
			{
				return new ParameterInfo[0];
			}
			
			/// <summary>
			/// Returns the set accessor for this property.
			/// </summary>
			/// <param name="nonPublic">Indicates whether the accessor should be returned if it is non-public. true if a non-public accessor is to be returned; otherwise, false.</param>
			/// <returns>
			/// Value Condition A MethodInfo object representing the Set method for this property, if the set accessor is public or nonPublic is true and the set accessor is non-public. Null nonPublic is false and the set accessor is nonpublic, or nonPublic is true but the property is read-only. 
			/// </returns>
			public override MethodInfo GetSetMethod(bool nonPublic)
			{
				return null;
			}

			/// <summary>
			/// Gets the class that declares this member.
			/// </summary>
			/// <value></value>
			/// <returns>
			/// The Type object for the class that declares this member.
			/// </returns>
			public override Type DeclaringType
			{
				get { return null; }
			}
		}	
		#endregion
	
		#region OverridenMethods

		/// <summary>
		/// Sets the token values from the input connections and builds the message.
		/// </summary>
		/// <param name="instance">The instance.</param>
		/// <param name="inputValueHash">The values available from input connections.</param>
		/// <param name="outputValueHash">The values made available by this custom work method.</param>
		/// <param name="e">The <see cref="RaltaRix.Automation.ExecutionEventArgs"/> instance containing the event data.</param>
		protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e)
		{
			// Set the tokens
			foreach(Token token in mTokens.Values)
			{
				// Only tokens with a matching input key are updated; the others keep their
				// previous value. The cast throws InvalidCastException when a connected value is
				// not a string, and a key that maps to null sets the token to null.
				if(inputValueHash.Contains(token.Name))
					token.SetValue((string)inputValueHash[token.Name]);
			}

			// create message from tokens
			BuildMessage();

			// show the script device on its own UI thread
			if(mThread == null || !mThread.IsAlive)
			{
				// A new thread starts on the first run, or after the previous device loop has
				// ended because the form was closed. Windows Forms needs the STA apartment, and a
				// background thread does not keep the process alive.
				mThread = new Thread(new ThreadStart(CreateForm));
				mThread.SetApartmentState(ApartmentState.STA);
				mThread.IsBackground = true;
				mThread.Start();
			}
			else if(mScriptDevice.IsHandleCreated)
			{
				// While the loop is alive the form belongs to that thread, so the new text and
				// Show are marshalled onto it with Invoke, which waits for them to run. If the
				// thread is alive but the handle is not yet created, this run updates mMessage
				// only and shows nothing new.
				mScriptDevice.Invoke(new ScriptDevice.ShowDevice(delegate { mScriptDevice.Script = mMessage; mScriptDevice.Show(); }));
			}
		}

		/// <summary>
		/// Create the data fittings.
		/// </summary>
		protected override void CreateDataFittings()
		{
			// Adds one data fitting per token, named after it; Refresh clears BodyFittings before
			// calling this, so it only has to add.
			foreach(Token token in mTokens.Values)
			{
				BodyFittings.Add(new DataFitting(this.InstanceUniqueId, token, token.Name, Site));
			}
		}

		#endregion //OverridenMethods

		#region IDynamicPropertyProvider
		
		/// <summary>
		/// Returns a <see cref="System.Reflection.PropertyInfo"/>'s object that represents the property.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <returns></returns>
		public PropertyInfo GetDynamicProperty(string name)
		{
			// The Hashtable indexer returns null for an unknown key, so an unknown name gives null
			// instead of throwing.
			return mTokens[name] as PropertyInfo;
		}
		#endregion //IDynamicPropertyProvider
	}
}
