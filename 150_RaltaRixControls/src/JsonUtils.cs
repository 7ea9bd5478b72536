/*
 * Offers JSON helpers built on Json.NET: serializing and deserializing objects, reading a value by
 * JSON path, and writing a value along a dotted path. Argument checks throw, but parse and
 * serialization failures are traced, published, and reported as a false result. The component also
 * exposes one dynamic method whose signature comes from JSONKeys: one string input for the JSON
 * text, then one string output per key. InvokeMethod runs that method by calling GetValueFromJSON
 * for each key in list order and writing the results into the parameters array. The signature is
 * built at construction and rebuilt by RefreshDynamicMembers only in design mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using RaltaRix.Reflection;
using RaltaRix.DynamicMembers;

namespace RaltaRix.Controls
{
	/// <summary>
	/// Utility component to work with JSON objects.
	/// </summary>
	[ToolboxBitmap(typeof(JsonUtils), "JsonUtils.bmp")]
	[ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
	[ToolboxItem(true)]
	[DesignerCategory("Code")]
	public class JsonUtils : Component, IDynamicMemberProvider
	{
		/// <summary>
		/// List of keys that will be parsed and used as output parameters in automation.
		/// </summary>
		[Category("JSON")]
		[MemberVisibility(MemberVisibilityLevel.Customer)]
		[Description("List of keys that will be parsed and used as output parameters in automation.")]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Content)]
		[Editor("RaltaRix.Controls.Design.JsonUtilsKeyEditor, RaltaRix.Controls.Design", typeof(UITypeEditor))]
		public List<JSONKey> JSONKeys { get; set; } = new List<JSONKey>();	
		
		/// <summary>
		/// InitializeDynamicMembers registers the key-parsing method under this name.
		/// </summary>
		private const string DYNAMIC_METHOD_NAME = "GetValueFromJSONByKeys";	
		private readonly DynamicMemberCollection mDynamicMembers;
		/// <summary>
		/// Reused on every rebuild: it is cleared, refilled, and then handed to mDynamicMembers.
		/// </summary>
		private readonly List<DynamicMethodInfo> mMethods;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public JsonUtils()
		{
			mDynamicMembers = new DynamicMemberCollection(this);
			mMethods = new List<DynamicMethodInfo>();
			// JSONKeys is still the empty list from its initializer at this point, so no method is
			// registered until a later rebuild.
			InitializeDynamicMembers();
		}

		/// <summary>
		/// Serialize object to JSON string.
		/// </summary>
		/// <param name="objectToSerialize">Object to be serialized.</param>
		/// <param name="jsonString">Serialized JSON string.</param>
		/// <returns>True if object is serialized successfully, False otherwise.</returns>
		[MemberVisibility(MemberVisibilityLevel.Customer)]
		[Description("Serialize object to JSON string.")]
		public bool SerializeObject(object objectToSerialize, out string jsonString)
		{
			string typeString;
			// The type name is computed and then discarded; only the JSON text and the success
			// flag reach the caller.
			return SerializeObject(objectToSerialize, out jsonString, out typeString);
		}

		/// <summary>
		/// Serialize object to JSON string.
		/// </summary>
		/// <param name="objectToSerialize">Object to be serialized.</param>
		/// <param name="jsonString">Serialized JSON string.</param>
		/// <param name="typeString">Type of the object to be serialized.</param>
		/// <returns>True if object is serialized successfully, False otherwise.</returns>
		[MemberVisibility(MemberVisibilityLevel.Customer)]
		[Description("Serialize object to JSON string.")]
		public bool SerializeObject(object objectToSerialize, out string jsonString, out string typeString)
		{
			typeString = string.Empty;
			jsonString = string.Empty;

			if (objectToSerialize == null)
			{
				throw new ArgumentNullException("objectToSerialize");
			}

			try
			{
				// The assembly-qualified form lets the string overload of DeserializeObject
				// resolve the type with Type.GetType, even when the type lives in another
				// assembly.
				typeString = objectToSerialize.GetType().AssemblyQualifiedName;
				jsonString = JsonConvert.SerializeObject(objectToSerialize);
				return true;
			}
			catch (Exception e)
			{
				Diagnostic.TraceError(TraceCategory.RUNTIME, "JsonUtils.SerializeObject - Exception thrown while serializing object.");
				Diagnostic.PublishException(e);
				// On failure the out values hold the exception's type name and message instead of
				// a type and JSON, so callers must check the return value before using them.
				typeString = e.GetType().Name;
				jsonString = e.Message;
				return false;
			}
		}

		/// <summary>
		/// Deserialize JSON string to object of given type.
		/// </summary>
		/// <param name="jsonString">JSON string to be deserialized.</param>
		/// <param name="typeString">Target type name.</param>
		/// <param name="deserializedObject">Deserialized object of given type.</param>
		/// <returns>True if deserialization is successful, False otherwise.</returns>
		[MemberVisibility(MemberVisibilityLevel.Customer)]
		[Description("Deserialize JSON string to object of given type.")]
		public bool DeserializeObject(string jsonString, string typeString, out object deserializedObject)
		{
			deserializedObject = null;
			// Whitespace-only text is rejected with ArgumentNullException as well, not just null.
			if (string.IsNullOrWhiteSpace(jsonString))
			{
				throw new ArgumentNullException("jsonString");
			}
			if (string.IsNullOrWhiteSpace(typeString))
			{
				throw new ArgumentNullException("typeString");
			}

			// Type.GetType returns null for a name it cannot resolve, for example a non-qualified
			// name of a type outside the calling and core assemblies; that case throws
			// ArgumentException instead of returning false.
			Type objectType = Type.GetType(typeString);
			if (objectType == null)
			{
				throw new ArgumentException("Invalid value.", "typeString");
			}
			try
			{
				// Malformed JSON or a shape that does not fit the type is caught below, which
				// returns false and leaves deserializedObject null.
				deserializedObject = JsonConvert.DeserializeObject(jsonString, objectType);
				return true;
			}
			catch (Exception e)
			{
				Diagnostic.TraceError(TraceCategory.RUNTIME, "JsonUtils.DeserializeObject - Exception thrown while deserializing object.");
				Diagnostic.PublishException(e);
				return false;
			}
		}

		/// <summary>
		/// Deserialize JSON string to object of given type.
		/// </summary>
		/// <param name="jsonString">JSON string to be deserialized.</param>
		/// <param name="objectType">Target object type.</param>
		/// <param name="deserializedObject">Deserialized object of given type.</param>
		/// <returns>True if deserialization is successful, False otherwise.</returns>
		[MemberVisibility(MemberVisibilityLevel.Customer)]
		[Description("Deserialize JSON string to object of given type.")]
		public bool DeserializeObject(string jsonString, Type objectType, out object deserializedObject)
		{
			deserializedObject = null;
			if (string.IsNullOrWhiteSpace(jsonString))
			{
				throw new ArgumentNullException("jsonString");
			}
			if (objectType == null)
			{
				throw new ArgumentNullException("objectType");
			}

			try
			{
				deserializedObject = JsonConvert.DeserializeObject(jsonString, objectType);
				return true;
			}
			catch (Exception e)
			{
				Diagnostic.TraceError(TraceCategory.RUNTIME, "JsonUtils.DeserializeObject - Exception thrown while deserializing object.");
				Diagnostic.PublishException(e);
				return false;
			}
		}

		/// <summary>
		/// Parse value out of a JSON string, using provided JSON path.
		/// </summary>
		/// <param name="jsonString">JSON, source.</param>
		/// <param name="jsonKey">JSON path to the value of interest.</param>
		/// <param name="parsedValue">Value fetch out of the JSON, null if object is not present.</param>
		/// <returns>True if successful, False is there was error.</returns>
		[MemberVisibility(MemberVisibilityLevel.Customer)]
		[Description("Parse value out of a JSON string, using provided JSON path.")]
		public bool GetValueFromJSON(string jsonString, string jsonKey, out string parsedValue)
		{
			parsedValue = string.Empty;

			if (string.IsNullOrWhiteSpace(jsonString))
			{
				throw new ArgumentNullException("jsonString");
			}

			if (string.IsNullOrWhiteSpace(jsonKey))
			{
				throw new ArgumentNullException("jsonKey");
			}

			try
			{
				//Find value with the given key
				JToken token = JObject.Parse(jsonString);
				// JObject.Parse needs an object at the top level, so array JSON fails. A path that
				// matches nothing makes SelectToken return null, and calling ToString on it
				// throws; both cases end in false with parsedValue empty. For {"a":{"b":5}} with
				// "a.b", the result is "5".
				parsedValue = token.SelectToken(jsonKey).ToString();
				return true;
			}
			catch (Exception e)
			{
				Diagnostic.TraceError(TraceCategory.RUNTIME, "JsonUtils.DeserializeObject - Exception thrown while parsing JSON value.");
				Diagnostic.PublishException(e);
				return false;
			}
		}

		/// <summary>
		/// Set value in a JSON string, using provided JSON path.
		/// </summary>
		/// <param name="jsonString">JSON, source.</param>
		/// <param name="jsonKey">JSON path to the value of interest.</param>
		/// <param name="jsonValue">Value to be set.</param>
		/// <param name="newJsonString">Updated JSON string.</param>
		/// <returns>True if successful, False is there was error.</returns>
		[MemberVisibility(MemberVisibilityLevel.Customer)]
		[Description("Set value in a JSON string, using provided JSON path.")]
		public bool SetValueInJSON(string jsonString, string jsonKey, string jsonValue, out string newJsonString)
		{
			newJsonString = string.Empty;

			if (string.IsNullOrWhiteSpace(jsonString))
			{
				throw new ArgumentNullException("jsonString");
			}

			if (string.IsNullOrWhiteSpace(jsonKey))
			{
				throw new ArgumentNullException("jsonKey");
			}

			try
			{
				var json = JObject.Parse(jsonString);
				var item = (JToken)json;
				// Walks the dotted path one segment at a time and creates an empty object for each
				// missing segment. For {"a":{}} with "a.b.c", it adds b and c as objects, and c is
				// then replaced below, giving {"a":{"b":{"c":"v"}}}. If a segment lands on a value
				// that is not an object, setting the child throws and the method returns false.
				foreach (var key in jsonKey.Split('.'))
				{
					if (item.SelectToken(key) == null) item[key] = new JObject();
					item = item.SelectToken(key) ?? item[key];
				}

				// The value is always written as a JSON string token, so passing "5" stores the
				// quoted string "5", not the number 5.
				item.Replace(new JValue(jsonValue));
				// The replacement happened in place inside the tree that json still roots, so the
				// serialized output includes it, using Json.NET's indented formatting.
				newJsonString = json.ToString();

				return true;
			}
			catch (Exception e)
			{
				Diagnostic.TraceError(TraceCategory.RUNTIME, "JsonUtils.SetValueInJSON - Exception thrown while setting JSON value.");
				Diagnostic.PublishException(e);
				return false;
			}
		}

		#region IDynamicMemberProvider Support

		/// <summary>
		/// Reinitilizes the dynamic members on this object.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public void RefreshDynamicMembers()
		{
			// skip while in build mode
			if (ComponentSite.InBuildMode(this)) return;
			
			// sanity check
			if (Site == null) return;

			// not design mode?
			if (!Site.DesignMode) return;

			// Rebuilds the signature from the current JSONKeys; the checks above skip the rebuild
			// when unsited, in build mode, or outside design mode.
			InitializeDynamicMembers();
			
		}

		/// <summary>
		/// Returns a collection of dynamic members supported by this object.
		/// </summary>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Content)]
		public DynamicMemberCollection DynamicMembers
		{
			get
			{
				return mDynamicMembers;
			}
		}

		/// <summary>
		/// Parses the configured keys out of the JSON string passed as first parameter.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public object InvokeMethod(string methodName, object[] parameters, string source)
		{
			if (methodName == null)
			{
				throw new ArgumentNullException("methodName");
			}
						
			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}
			// parameters must follow the dynamic signature: index 0 holds the JSON and indices
			// 1..n receive the JSONKeys values, so it needs at least JSONKeys.Count + 1 elements.
			// With keys "id" and "user.name" and input {"id":7,"user":{"name":"Ann"}}, slots 1 and
			// 2 become "7" and "Ann" and the result is true.
			int parameterIndex = 0;
			bool allKeysParsed = true;
			// A non-string first element becomes null. GetValueFromJSON then throws
			// ArgumentNullException before its try block, and that exception propagates out of
			// this method.
			string jsonString = parameters[parameterIndex++] as string;
			foreach (JSONKey jsonKey in JSONKeys)
			{
				string parsedValue = null;
				if (GetValueFromJSON(jsonString, jsonKey.Key, out parsedValue))
				{
					parameters[parameterIndex++] = parsedValue;
				}
				else
				{
					// A failed key gets an empty string and makes the overall result false, but
					// later keys are still parsed.
					parameters[parameterIndex++] = string.Empty;
					allKeysParsed = false;
				}
			}

			return allKeysParsed;
		}

		#endregion

		private void InitializeDynamicMembers()
		{
			mMethods.Clear();
			// With no keys, mMethods stays empty and UpdateMethods is given an empty list.
			if (JSONKeys.Count > 0)
			{
				List<DynamicParameterInfo> parameters = new List<DynamicParameterInfo>();
				int index = 0;
				// add input to satisfy json string argument
				parameters.Add(new DynamicParameterInfo("jsonString", typeof(string), true, false, index++));
				// add output for each key
				foreach (var key in JSONKeys)
				{
					// Each output is named after its key path, and index++ keeps the positions
					// aligned with the slots InvokeMethod fills.
					parameters.Add(new DynamicParameterInfo(key.Key, typeof(string), false, true, index++));
				}
				mMethods.Add(new DynamicMethodInfo(DYNAMIC_METHOD_NAME, parameters.ToArray(), typeof(Boolean), MemberVisibilityLevel.Customer));
			}

			mDynamicMembers.UpdateMethods(mMethods);
		}
	}
}
