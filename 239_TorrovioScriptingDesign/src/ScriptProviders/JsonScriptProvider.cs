/*
 * Supplies generated C# classes for JSON parser components, built from each parser's schema. The
 * schema is read from the live JsonParser component or, for type-info entries, from the parser's
 * element in its design file. GetJsonInfos finds those elements and keeps only the ones with a
 * non-blank schema. The script id with backslashes and hyphens removed becomes the class name
 * given to the code generator. GetAllScriptInformation does this for every rule and screen file
 * and caches the result for callers that pass useCache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using RaltaRix;
using RaltaRix.Design;

using Torrovio.Controls.Components;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Extensions;
using Torrovio.Core.Shared;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Scripting.Design.CodeGenerators;
using Torrovio.Scripting.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Scripting.Design.ScriptProviders
{
   /// <summary>
   /// This class provides scripts for <see cref="JsonParser"/> components.
   /// </summary>
   [Service(typeof(IJsonScriptProvider))]
   public class JsonScriptProvider : BaseScriptProvider, IJsonScriptProvider
   {
      private const string ID_ATTRIBUTE = "Id";
      private const string SCHEMA_NAME = "Schema";
      private const string SCHEMA_ATTRIBUTE = "Value";
      private readonly IComponentDictionaryService mComponentDictionaryService;
      private readonly IComponentInfoService mComponentInfoService;
      private readonly IScriptProvider mScriptProvider;
      private readonly IWorkspaceIndexService mWorkspaceIndexService;
      private readonly IWorkspaceContainerService mWorkspaceContainerService;
      private readonly IJsonCodeGenerator mJsonCodeGenerator;
      private readonly IDesignComponentHelperService mDesignComponentHelperService;
      private readonly IFileService mFileService;

      public JsonScriptProvider(IScriptProviderManager scriptProviderManager,
         IComponentDictionaryService componentDictionaryService,
         IComponentInfoService componentInfoService,
         IScriptProvider scriptProvider,
         IWorkspaceIndexService workspaceIndexService,
         IWorkspaceContainerService workspaceContainerService,
         IJsonCodeGenerator jsonCodeGenerator,
         IDesignComponentHelperService designComponentHelperService,
         IFileService fileService) :
         base(scriptProviderManager)
      {
         mComponentDictionaryService = componentDictionaryService;
         mComponentInfoService = componentInfoService;
         mScriptProvider = scriptProvider;
         mWorkspaceIndexService = workspaceIndexService;
         mWorkspaceContainerService = workspaceContainerService;
         mJsonCodeGenerator = jsonCodeGenerator;
         mDesignComponentHelperService = designComponentHelperService;
         mFileService = fileService;
      }

      /// <summary>
      /// The last list built by GetAllScriptInformation. It is reused only when useCache is true
      /// and a list exists.
      /// </summary>
      private IEnumerable<ScriptInfo> mScriptInfos;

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

      public override IEnumerable<ScriptInfo> GetAllScriptInformation(bool useCache = false)
      {
         if (!useCache || mScriptInfos == null)
         {
            var scriptInfos = new List<ScriptInfo>();
            foreach (var containerFileInfo in mWorkspaceIndexService.GetAllFiles()
                    .Where(f => f.Type == DesignerType.FileSystem))
            {
               var idInfo = new ComponentIdentity(containerFileInfo.Id);

               if (mComponentInfoService.IsDesignComponentKind(idInfo, DesignComponentKind.Rule) ||
                  mComponentInfoService.IsDesignComponentKind(idInfo, DesignComponentKind.Screen) ||
                  mComponentInfoService.IsDesignComponentKind(idInfo, DesignComponentKind.WebScreen))
               {
                  foreach (var jsonInfo in GetJsonInfos(containerFileInfo.Path))
                  {
                     // C# identifiers cannot contain backslashes or hyphens, so both are removed:
                     // id a-b\c becomes abc. GetSource derives the class name the same way, so the
                     // two paths produce the same class name.
                     var scriptId = jsonInfo.Id.Replace("\\", string.Empty).Replace("-", string.Empty);
                     var scriptText = mJsonCodeGenerator.GenerateJsonClassesSource(scriptId, jsonInfo.Schema);
                     // A schema that produces no source adds no script entry.
                     if (!string.IsNullOrWhiteSpace(scriptText))
                     {
                        var globalContainerId = mWorkspaceContainerService.GetContainerFile(containerFileInfo.Id)?.Id;

                        // Unlike the expression provider, this provider always reports asset
                        // status as false.
                        scriptInfos.Add(new ScriptInfo(jsonInfo.Id, jsonInfo.FileId,
                           scriptText, globalContainerId, IsAssociatedWithComponent, false));
                     }
                  }
               }
            }

            mScriptInfos = scriptInfos;
         }

         return mScriptInfos;
      }

      public override string GetScriptId(string scriptFilePath)
      {
         if (string.IsNullOrWhiteSpace(scriptFilePath))
            throw new ArgumentNullException(scriptFilePath);

         return mScriptProvider.GetScriptId(scriptFilePath);
      }

      public override string GetSource(string scriptId)
      {
         if (string.IsNullOrWhiteSpace(scriptId))
            throw new ArgumentNullException(scriptId);

         var component = mComponentDictionaryService.Get(new ComponentIdentity(scriptId));

         string schema;
         // A live component carries its schema directly. A type-info entry does not, so the schema
         // is parsed from the file named by the id's parent part.
         if (!mComponentInfoService.IsTypeInfo(component))
         {
            var jsonParserComponent = component as JsonParser ?? throw new InvalidCastException(
               "Component is not a json parser. Id: " + scriptId);

            schema = jsonParserComponent.Schema;
         }
         else
         {
            var idInfo = new ComponentIdentity(scriptId);
            var fileInfo = mWorkspaceIndexService.GetFileById(idInfo.ParentId.ToString());

            var jsonParserInfos = GetJsonInfos(fileInfo.Path);
            // First throws when no parser has this id. That includes parsers with a blank schema,
            // because GetJsonInfos leaves them out.
            var jsonParserInfo = jsonParserInfos.First(e => e.Id == scriptId);

            schema = jsonParserInfo.Schema;
         }

         // A live parser with no schema yields empty source, and the generator is not called.
         if (string.IsNullOrWhiteSpace(schema))
            return string.Empty;

         var className = scriptId.Replace("\\", string.Empty).Replace("-", string.Empty);
         return mJsonCodeGenerator.GenerateJsonClassesSource(className, schema);
      }

      public override bool OwnsScript(string scriptId)
      {
         if (string.IsNullOrWhiteSpace(scriptId))
            throw new ArgumentNullException(scriptId);

         // Ids that are not in the dictionary are not owned. Otherwise the component's type
         // decides, so subclasses of JsonParser also count.
         if (!mComponentDictionaryService.TryGet(new ComponentIdentity(scriptId), out IComponent component))
            return false;

         var componentType = mComponentInfoService.GetComponentType(component);

         return typeof(JsonParser).IsAssignableFrom(componentType);
      }

      public override bool OwnsScriptFile(string filePath)
      {
         if (string.IsNullOrWhiteSpace(filePath))
            throw new ArgumentNullException(filePath);

         // Parsers live inside design files, so after the argument check no file path is owned.
         return false;
      }

      private IEnumerable<JsonInfo> GetJsonInfos(string filePath)
      {
         var jsonInfos = new List<JsonInfo>();

         try
         {
            var fileComponentId = mDesignComponentHelperService.GetFileComponentId(filePath);
            var fileContent = mFileService.ReadAllText(filePath);

            // Default reader settings apply here, so characters that are invalid in XML stop the
            // read and surface through the catch below.
            using (var r = XmlReader.Create(new StringReader(fileContent)))
            {
               // Stops at each element named after the JsonParser type's full name.
               while (r.ReadToElement(r => typeof(JsonParser).FullName.Equals(r.Name)))
               {
                  var elementName = r.Name;
                  var idValue = r.GetAttribute(ID_ATTRIBUTE);
                  // Consumes the whole element, so the next search resumes after it.
                  var innerXml = r.ReadInnerXml();
                  // The inner XML may hold several siblings, so it is wrapped in one root element
                  // before parsing.
                  var doc = XDocument.Parse("<r>" + innerXml + "</r>");

                  // Unlike the expression scan, the Schema node is optional. A missing node or
                  // Value attribute gives null, and the parser is skipped.
                  var schemaNode = doc.Root.Descendants().FirstOrDefault(
                     n => n.Name.ToString() == SCHEMA_NAME);

                  var schemaAttributeValue = schemaNode?.Attribute(SCHEMA_ATTRIBUTE)?.Value;

                  if (!string.IsNullOrWhiteSpace(schemaAttributeValue))
                  {
                     var jsonInfo = new JsonInfo
                     {
                        Id = $"{fileComponentId}\\{idValue}",
                        FileId = filePath + " (" + idValue + ")",
                        Schema = schemaAttributeValue,
                     };

                     jsonInfos.Add(jsonInfo);
                  }
               }
            }
         }
         catch (Exception ex)
         {
            // Any read or parse failure is rethrown with the file path and the original exception
            // as the inner exception.
            throw new ApplicationException("Error processing json info in: '" + filePath + "'", ex);
         }

         return jsonInfos;
      }

      /// <summary>
      /// Holds one parser whose schema is not blank.
      /// </summary>
      private class JsonInfo
      {
         public string Id { get; set; }
         public string FileId { get; set; }
         public string Schema { get; set; }
      }
   }
}
