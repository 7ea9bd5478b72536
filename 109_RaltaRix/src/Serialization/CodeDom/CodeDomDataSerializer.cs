/*
 * Serializes designer components through the serializer chosen by CodeDomSerializationHelper. For
 * values implementing ICodeDomDataProvider whose output is a statement collection, it then appends
 * one statement that assigns the provider's compressed data to its CodeDomData property.
 * Deserialization goes straight to the serializer the helper chooses. Compressed strings are
 * cached per serializer instance and keyed by the provider's hash code, so a provider seen before
 * reuses its cached string instead of being serialized and compressed again.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using RaltaRix.Design;
using RaltaRix.Utils;

namespace RaltaRix.Serialization.CodeDom
{
	public class CodeDomDataSerializer : CodeDomSerializer
	{
		/// <summary>
		/// Maps provider hash codes to compressed data; entries are only added or overwritten,
		/// never removed.
		/// </summary>
		private Dictionary<int, string> mCompressedCodeDomDataCache = new Dictionary<int, string>(40);

		public override object Serialize(IDesignerSerializationManager manager, object value)
		{
			try
			{
				CodeDomSerializer serializer = CodeDomSerializationHelper.GetSerializer(manager, value);
				object result = serializer.Serialize(manager, value);
				// Any other kind of result gets no data statement.
				if (value is ICodeDomDataProvider && result is CodeStatementCollection)
				{
					ICodeDomDataProvider provider = (ICodeDomDataProvider)value;
					this.SerializeData(provider, (CodeStatementCollection)result);
				}
				return result;
			}
			catch (Exception e)
			{
			    System.Diagnostics.Trace.WriteLine("CodeDom data serializer error: " + e.Message);
				Diagnostics.Diagnostic.PublishException(e);
				// Failures are traced and published, then rethrown unchanged so the caller still
				// sees them.
				throw;
			}
		}
			
		public override object Deserialize(IDesignerSerializationManager manager, object codeObject)
		{
			CodeDomSerializer serializer = CodeDomSerializationHelper.GetSerializer(manager, codeObject);
			return serializer.Deserialize(manager, codeObject);
		}
		
		internal void SerializeData(ICodeDomDataProvider provider, CodeStatementCollection codeStatements)
		{
			string data = this.GetCompressedCodeDomData(provider);
			if (string.IsNullOrEmpty(data))
			{
				data = provider.SerializeCodeDomData();
				// Null or empty data from the provider ends the method without adding a statement
				// or caching anything.
				if (string.IsNullOrEmpty(data))
				{
					return;
				}
				data = Compressor.CompressToXmlString(data);
				this.UpdateCompressedCodeDomData(provider, data);
			}
			// Chooses the assignment target. The root design component writes this.CodeDomData
			// after a comment line, and a component info writes ComponentInfo.CodeDomData. Any
			// other provider writes through the first variable declared in the statements, so a
			// declaration of button1 yields button1.CodeDomData = "...". With no such declaration,
			// nothing is added.
			CodeAssignStatement statement = null;
			if (provider is IDesignComponent)
			{
				CodeDomHelper.AddComments(codeStatements, true, new string[]
				{
					"Initialize CodeDom data"
				});
				statement = new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "CodeDomData"), new CodePrimitiveExpression(data));
			}
			else if (provider is IComponentInfo)
			{
				statement = new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("ComponentInfo"), "CodeDomData"), new CodePrimitiveExpression(data));
			}
			else
			{
				foreach (CodeStatement codeStatement in codeStatements)
				{
					if (codeStatement is CodeVariableDeclarationStatement)
					{
						CodeVariableDeclarationStatement codeVariableDeclarationStatement = (CodeVariableDeclarationStatement)codeStatement;
						statement = new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(codeVariableDeclarationStatement.Name), "CodeDomData"), new CodePrimitiveExpression(data));
						break;
					}
				}
			}
			if (statement != null)
			{
				codeStatements.Add(statement);
			}
		}
		
		private string GetCompressedCodeDomData(ICodeDomDataProvider provider)
		{
			if (provider == null)
			{
				return null;
			}
			int key = provider.GetHashCode();
			if (this.mCompressedCodeDomDataCache.ContainsKey(key))
			{
				return this.mCompressedCodeDomDataCache[key];
			}
			return null;
		}
		
		private void UpdateCompressedCodeDomData(ICodeDomDataProvider provider, string data)
		{
			if (provider == null)
			{
				return;
			}
			int key = provider.GetHashCode();
			if (this.mCompressedCodeDomDataCache.ContainsKey(key))
			{
				this.mCompressedCodeDomDataCache[key] = data;
				return;
			}
			this.mCompressedCodeDomDataCache.Add(key, data);
		}
	}
}
