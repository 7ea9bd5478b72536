/*
 * Writes an ExpandableFilePath as a string literal of its ToString text and returns null for any
 * other value. Reading code back is delegated to the serializer the helper finds for the code
 * object.
 */
using System.ComponentModel.Design.Serialization;

using System.CodeDom;
using System.Security.Cryptography ;
using RaltaRix.Utils;


namespace RaltaRix.Serialization.CodeDom
{
	public class ExpandableFilePathCodeDomSerializer : CodeDomSerializer
	{
		#region CodeDomSerializer overrides

		public override object Serialize(IDesignerSerializationManager manager, object value)
		{
            if (value is RaltaRix.ComponentModel.ExpandableFilePath)
            {
                // Only the ToString text is written; nothing else the object holds reaches the
                // generated code.
                return new CodePrimitiveExpression(value.ToString());                
            }
            return null;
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
