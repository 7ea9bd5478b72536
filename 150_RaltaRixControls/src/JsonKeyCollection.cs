/*
 * Connects a JsonUtils' JSONKeys list to an editor's replace and clone calls. Clone hands out a
 * separate list of copied keys to edit. ReplaceItems writes an edited list back into the same list
 * object that the JsonUtils passed at construction owns.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Design;
using RaltaRix.Serialization;

namespace RaltaRix.Controls
{
	/// <summary>
	/// Collection class used to edit a collection of key/value pairs.
	/// </summary>
	public class JsonKeyCollection : IReplaceableCollection
	{
		
		private Controls.JsonUtils mJsonUtils;
		
		/// <summary>
		/// Creates a collection bound to the given JsonUtils.
		/// </summary>
		public JsonKeyCollection(Controls.JsonUtils jsonUtils)
		{
			mJsonUtils = jsonUtils;
		}

		#region IReplaceableCollection Members

		/// <summary>
		/// This method replaces the key collection 
		/// within a JsonUtils with the given 
		/// collection of keys
		/// </summary>
		/// <param name="newCollection">items to replace with</param>
		public void ReplaceItems(object newCollection)
		{
			if (newCollection == null)
			{
				throw new ArgumentNullException("newCollection");
			}
			List<JSONKey> keyList = newCollection as List<JSONKey>;
			if (keyList == null)
			{
				throw new ArgumentException("Parameter is not of type '" + typeof(System.Collections.Generic.List<JSONKey>).FullName + "'.", "newCollection");
			}
			
			// The existing list is cleared and refilled rather than reassigned, so anything
			// holding a reference to JSONKeys sees the new contents; the given keys are added as
			// they are, not copied.
			mJsonUtils.JSONKeys.Clear();
			foreach (var key in keyList)
			{
				mJsonUtils.JSONKeys.Add(key);
			}
		}

		#endregion

		#region ICloneable Members
	
		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>
		/// A new object that is a copy of this instance.
		/// </returns>
		public object Clone()
		{
			System.Collections.Generic.List<JSONKey> clonedList = new System.Collections.Generic.List<JSONKey>();
			foreach (var key in mJsonUtils.JSONKeys)
			{
				// Each key is cloned, so edits to the returned list leave the JsonUtils' keys
				// unchanged until ReplaceItems writes them back.
				clonedList.Add((JSONKey)key.Clone());
			}
			return clonedList;
		}

		#endregion
	}
}
