/*
 * Serializes any value as a bare CodeStatement, so the component contributes one empty statement
 * and none of its properties to designer code. Reading code is passed to whatever serializer the
 * helper returns for the code object.
 */
using System.ComponentModel.Design.Serialization;

using System.CodeDom;
using System.Security.Cryptography;
using RaltaRix.Utils;


namespace RaltaRix.Serialization.CodeDom
{
	/// <summary>
	/// Code dom serializer that produces an empty statement.
	/// </summary>
	public class EmptyCodeDomSerializer : CodeDomSerializer
	{
		#region CodeDomSerializer overrides

		public override object Serialize(IDesignerSerializationManager manager, object value)
		{
            return new CodeStatement();
		}

		public override object Deserialize(IDesignerSerializationManager manager, object codeObject)
		{
			// Send the serialization information to the component for evaluation.
			CodeDomSerializer serializer = CodeDomSerializationHelper.GetSerializer(manager, codeObject);
			return serializer.Deserialize(manager, codeObject);
		}

		#endregion
	}
}
