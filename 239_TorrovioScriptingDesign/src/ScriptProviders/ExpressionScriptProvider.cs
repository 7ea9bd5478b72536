/*
 * Supplies generated C# source for expression components so they can be compiled with the other
 * scripts. An expression's text, identifiers and result type come from a live ExpressionEval
 * component or, when the dictionary holds only type information, from the component's design file.
 * GetExpressionInfos streams that XML for elements named after the string, boolean and numeric
 * expression types and keeps those marked valid. The code generator turns each one into source.
 * GetAllScriptInformation repeats this over every rule and screen file in the workspace and caches
 * the list for callers that pass useCache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using Torrovio.Core.ComponentServices;
using Torrovio.Core.Extensions;
using Torrovio.Core.Shared;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Scripting.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Script;
using RaltaRix.Script.Design.Expression;
using RaltaRix.Script.Expression;

namespace Torrovio.Scripting.Design.ScriptProviders
{
   /// <summary>
   /// This class provides scripts for <see cref="ExpressionEval"/> components.
   /// </summary>
   [Service(typeof(IExpressionScriptProvider))]
   public class ExpressionScriptProvider : BaseScriptProvider, IExpressionScriptProvider
   {
      private const string ID_ATTRIBUTE = "Id";
      private const string VALUE_ATTRIBUTE = "Value";
      private const string VALID_NODE = "Valid";
      /// <summary>
      /// Built on first use by GetExpressionTypes. Maps an XML element name to the CLR result type
      /// of that expression kind.
      /// </summary>
      private Dictionary<string, Type> mExpressionTypes;
      private readonly IComponentInfoService mComponentInfoService;
      private readonly IComponentDictionaryService mComponentDictionary;
      private readonly IExpressionCodeGenerator mExpressionCodeGenerator;
      private readonly IWorkspaceIndexService mWorkspaceIndexService;
      private readonly IScriptProvider mScriptProvider;
      private readonly IFileService mFileService;
      private readonly IWorkspaceContainerService mWorkspaceContainerService;
      private readonly IDesignComponentHelperService mDesignComponentHelperService;
      private readonly IAssetManager mAssetManager;
      /// <summary>
      /// The last list built by GetAllScriptInformation. It is replaced on every rebuild and
      /// returned unchanged when useCache is true and a list exists.
      /// </summary>
      private IEnumerable<ScriptInfo> mScriptInfos;

      #region Constructor

      public ExpressionScriptProvider(IScriptProviderManager scriptProviderManager,
         IComponentInfoService componentInfoService,
         IComponentDictionaryService componentDictionary,
         IExpressionCodeGenerator codeGenerator,
         IWorkspaceIndexService workspaceIndexService,
         IScriptProvider scriptProvider,
         IFileService fileService,
         IWorkspaceContainerService workspaceContainerService,
         IDesignComponentHelperService designComponentHelperService,
         IAssetManager assetManager) :
         base(scriptProviderManager)
      {
         mComponentInfoService = componentInfoService;
         mComponentDictionary = componentDictionary;
         mExpressionCodeGenerator = codeGenerator;
         mWorkspaceIndexService = workspaceIndexService;
         mScriptProvider = scriptProvider;
         mFileService = fileService;
         mWorkspaceContainerService = workspaceContainerService;
         mDesignComponentHelperService = designComponentHelperService;
         mAssetManager = assetManager;
      }

      #endregion

      #region Public Properties

      public override bool ModifiesMembers
      {
         get { return false; }
      }

      public override bool AddDeploymentSyntax
      {
         get { return true; }
      }

      public override bool IsAssociatedWithComponent
      {
         get { return true; }
      }

      #endregion

      #region Public Methods

      public override bool OwnsScript(string scriptId)
      {
         if (string.IsNullOrWhiteSpace(scriptId))
            throw new ArgumentNullException(scriptId);

         // Ids that are not in the component dictionary are not owned. Otherwise the component's
         // type decides, so types derived from ExpressionEval also count.
         if (!mComponentDictionary.TryGet(new ComponentIdentity(scriptId), out IComponent component))
            return false;

         var componentType = mComponentInfoService.GetComponentType(component);

         return typeof(ExpressionEval).IsAssignableFrom(componentType);
      }

      public override bool OwnsScriptFile(string filePath)
      {
         if (string.IsNullOrWhiteSpace(filePath))
            throw new ArgumentNullException(filePath);

         // Expressions live inside design files rather than in script files of their own, so after
         // the argument check no path is ever owned.
         return false;
      }

      public override string GetScriptId(string scriptFilePath)
      {
         if (string.IsNullOrWhiteSpace(scriptFilePath))
            throw new ArgumentNullException(scriptFilePath);

         // Script ids are derived from file paths in the same way as for plain scripts, so the
         // injected script provider computes them.
         return mScriptProvider.GetScriptId(scriptFilePath);
      }

      public override string GetSource(string scriptId)
      {
         if (string.IsNullOrWhiteSpace(scriptId))
            throw new ArgumentNullException(scriptId);

         var component = mComponentDictionary.Get(new ComponentIdentity(scriptId));

         string expressionText;
         IEnumerable<ExpressionIdentifier> identifers;
         Type resultType;
         // A live component carries its expression directly. A type-info entry does not, so its
         // data has to be parsed from the file that holds it.
         if (!mComponentInfoService.IsTypeInfo(component))
         {
            var expressionComponent = component as ExpressionEval ?? throw new InvalidCastException(
               "Component is not an expression. Id: " + scriptId);

            expressionText = expressionComponent.Expression;
            identifers = expressionComponent.GetIdentifiers(expressionText);
            resultType = expressionComponent.ResultType;
         }
         else
         {
            var idInfo = new ComponentIdentity(scriptId);
            // The parent part of the id names the design file that contains the expression.
            var fileInfo = mWorkspaceIndexService.GetFileById(idInfo.ParentId.ToString());

            var expressionInfos = GetExpressionInfos(fileInfo.Path);
            // First throws if no parsed expression has this id. That includes expressions left out
            // because their Valid value is false.
            var expressionInfo = expressionInfos.First(e => e.Id == scriptId);
            expressionText = expressionInfo.ExpressionText;
            identifers = expressionInfo.Identifiers;
            resultType = expressionInfo.ResultType;
         }

         return mExpressionCodeGenerator.GenerateExpressionSource(expressionText, identifers, resultType);
      }

      public override IEnumerable<ScriptInfo> GetAllScriptInformation(bool useCache = false)
      {
         if (!useCache || mScriptInfos == null)
         {
            var scriptInfos = new List<ScriptInfo>();
            foreach (var expressionContainerFileInfo in mWorkspaceIndexService.GetAllFiles()
                    .Where(f => f.Type == DesignerType.FileSystem))
            {
               var idInfo = new ComponentIdentity(expressionContainerFileInfo.Id);

               // Only rule, screen and web screen files are scanned. All other file-system entries
               // are ignored.
               if (mComponentInfoService.IsDesignComponentKind(idInfo, DesignComponentKind.Rule) ||
                  mComponentInfoService.IsDesignComponentKind(idInfo, DesignComponentKind.Screen) ||
                  mComponentInfoService.IsDesignComponentKind(idInfo, DesignComponentKind.WebScreen))
               {
                  // Evaluated once per file, since every expression in the file shares the answer.
                  var isAssetItem = mAssetManager.IsAssetItem(expressionContainerFileInfo.Path);

                  // A parse failure in any file comes out of GetExpressionInfos as an
                  // ApplicationException. Nothing here catches it, so it ends the whole listing.
                  foreach (var expressionInfo in GetExpressionInfos(expressionContainerFileInfo.Path))
                  {
                     var expressionSource = mExpressionCodeGenerator.GenerateExpressionSource(expressionInfo.ExpressionText,
                        expressionInfo.Identifiers, expressionInfo.ResultType);

                     // Null when the file has no container file; it is passed on unchanged.
                     var globalContainerId = mWorkspaceContainerService.GetContainerFile(expressionContainerFileInfo.Id)?.Id;

                     scriptInfos.Add(new ScriptInfo(expressionInfo.Id, expressionInfo.FileId,
                        expressionSource, globalContainerId, IsAssociatedWithComponent, isAssetItem));
                  }
               }
            }

            mScriptInfos = scriptInfos;
         }

         return mScriptInfos;
      }

      #endregion

      #region Private Methods

      private Dictionary<string, Type> GetExpressionTypes()
      {
         if (mExpressionTypes == null)
         {
            // Keys are full type names because the design XML names each expression element after
            // its type. A matching element's name gives the result type, so a NumericExpression
            // element yields double.
            mExpressionTypes = new Dictionary<string, Type>
            {
               { typeof(StringExpression).FullName, typeof(string) },
               { typeof(BooleanExpression).FullName, typeof(bool) },
               { typeof(NumericExpression).FullName, typeof(double) },
            };
         }

         return mExpressionTypes;
      }

      private IEnumerable<ExpressionInfo> GetExpressionInfos(string filePath)
      {
         var expressions = new List<ExpressionInfo>();

         try
         {
            var fileComponentId = mDesignComponentHelperService.GetFileComponentId(filePath);
            var fileContent = mFileService.ReadAllText(filePath);

            // CheckCharacters is off, so characters that XML forbids in content do not stop the
            // read.
            using (var r = XmlReader.Create(new StringReader(fileContent), new XmlReaderSettings { CheckCharacters = false }))
            {
               // Moves to the next element whose name is a key of the expression type map. The
               // loop ends when no such element remains.
               while (r.ReadToElement(r => GetExpressionTypes().ContainsKey(r.Name)))
               {
                  var elementName = r.Name;
                  var idValue = r.GetAttribute(ID_ATTRIBUTE);
                  // Reading the inner XML moves the reader past the element, so the next search
                  // starts after it and nested content is not scanned again.
                  var innerXml = r.ReadInnerXml();
                  // The inner XML can hold several sibling nodes, so it is wrapped in one root
                  // element to form a document.
                  var doc = new XDocument().Parse("<r>" + innerXml + "</r>", false);

                  // A Valid node is required. If it is missing, First throws and the scan of the
                  // whole file fails through the catch below.
                  var validNode = doc.Root.Descendants().First(n => n.Name.ToString() == VALID_NODE);
                  var validAttribute = validNode.Attribute(VALUE_ATTRIBUTE);
                  // A Valid node with no Value attribute counts as valid. Any other value must
                  // parse as a boolean: "True" or "false" pass, and anything else throws.
                  var isValid = validAttribute == null || bool.Parse(validAttribute.Value);

                  if (isValid)
                  {
                     var expressionInfo = new ExpressionInfo();
                     var expressionNode = doc.Root.Descendants().First(n => n.Name.ToString() == "Expression");
                     expressionInfo.ExpressionText = expressionNode.Attribute(VALUE_ATTRIBUTE).Value;

                     // Each identifier element must contain DataType and ID children that carry
                     // Value attributes. The data type text must name an ExpressionDataType
                     // member, or Enum.Parse throws.
                     foreach (var dependentIdNode in doc.Root.Descendants().Where(n => n.Name == typeof(ExpressionIdentifier).FullName))
                     {
                        var dataType = dependentIdNode.Descendants().First(n => n.Name == "DataType").Attribute(VALUE_ATTRIBUTE).Value;
                        var id = dependentIdNode.Descendants().First(n => n.Name == "ID").Attribute(VALUE_ATTRIBUTE).Value;

                        var eType = (ExpressionDataType)Enum.Parse(typeof(ExpressionDataType), dataType);
                        var expressionIdentifier = new ExpressionIdentifier(id, eType);
                        expressionInfo.Identifiers.Add(expressionIdentifier);
                     }

                     // For example, path Rules\Main.xml with Id e1 gives "Rules\Main.xml (e1)",
                     // which is passed to ScriptInfo as the file id.
                     expressionInfo.FileId = filePath + " (" + idValue + ")";
                     // The script id is the file's component id and the element Id joined by a
                     // backslash. GetSource later reads its parent part to find the file again.
                     expressionInfo.Id = $"{fileComponentId}\\{idValue}";
                     expressionInfo.ResultType = GetExpressionTypes()[elementName];

                     expressions.Add(expressionInfo);
                  }
               }
            }
         }
         catch (Exception ex)
         {
            // Every failure, from reading the file to a malformed node, is rethrown with the file
            // path and the original exception as the inner exception.
            throw new ApplicationException("Error processing expressions in: '" + filePath + "'", ex);
         }

         return expressions;
      }

      #endregion

      #region Nested Classes

      /// <summary>
      /// Holds one valid expression. Identifiers starts as an empty list, so identifiers can be
      /// added without a null check.
      /// </summary>
      private class ExpressionInfo
      {
         public string Id { get; set; }
         public string FileId { get; set; }
         public string ExpressionText { get; set; }
         public Type ResultType { get; set; }
         public List<ExpressionIdentifier> Identifiers { get; } = [];
      }

      #endregion
   }
}
