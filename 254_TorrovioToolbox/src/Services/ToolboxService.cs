/*
 * Creates designer ToolboxItem instances from toolbox entries or from plain types, and holds the
 * toolbox model loaded for one design component. Initialize picks the filter and loads the model
 * once. GetToolboxItem(ToolboxItemModel) then builds one of three kinds of item: a simple item
 * that only names a type, a custom item built from a custom ToolboxItem type plus resolved
 * members, or a regular item derived from the type's ToolboxItem attribute through
 * GetToolboxItem(Type). Assemblies and types are resolved through ITypeResolutionService, and
 * failures surface as ArgumentNullException or ApplicationException.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;

using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Reflection;
using RaltaRix.Utils.Extensions;

using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Toolbox.Models;

namespace Torrovio.Toolbox.Services;

/// <summary>
/// Registered as a singleton IToolboxService for the VisualStudioDesigner and Studio containers, so
/// every caller in a container shares the same Model and Filter.
/// </summary>
[Torrovio.RaltaRix.Service(typeof(IToolboxService), ServiceType.Singleton, SupportedContainers.VisualStudioDesigner | SupportedContainers.Studio)]
public class ToolboxService : IToolboxService, IDisposable
{
  private readonly ILogger mLogger;
  private readonly IToolboxLoaderService mToolboxLoaderService;
  private readonly ITypeResolutionService mTypeResolutionService;
  private readonly IMemberService mMemberService;
  private readonly IToolboxCategoryQualificationService mToolboxCategoryQualificationService;
  /// <summary>
  /// Maps ToolboxItemAttribute type names, with the assembly part already removed, to replacement
  /// type names before they are resolved; keys must match exactly, including case.
  /// </summary>
  private readonly Dictionary<string, string> mTranslationTypeName = new()
  {
    { "System.Windows.Forms.Design.AutoSizeToolboxItem", typeof(AutoSizeToolboxItem).FullName }
  };

  public ToolboxService(ILogger logger, IToolboxLoaderService toolboxLoaderService, ITypeResolutionService typeResolutionService, IMemberService memberService, IToolboxCategoryQualificationService toolboxCategoryQualificationService)
  {
    mLogger = logger;
    mToolboxLoaderService = toolboxLoaderService;
    mTypeResolutionService = typeResolutionService;
    mMemberService = memberService;
    mToolboxCategoryQualificationService = toolboxCategoryQualificationService;
  }

  public ToolboxModel? Model { get; private set; }
  public ToolboxCategoryFilter Filter { get; private set; }

  /// <summary>
  /// Only the first call, while Model is null, computes Filter and loads Model; later calls change
  /// nothing, even with another component, until Dispose clears Model.
  /// </summary>
  public void Initialize(IDesignComponent designComponent)
  {
    if (Model is null)
    {
      Filter = mToolboxCategoryQualificationService.GetFilter(designComponent);
      Model = mToolboxLoaderService.GetModel(Filter);
    }
  }

  public ToolboxItem? GetToolboxItem(ToolboxItemModel model)
  {
    ArgumentNullException.ThrowIfNull(model);

    // IsCustomItem guarantees a non-blank CustomItemType for both custom paths. When ShouldLoad is
    // false, a simple item is built without loading the target assembly or resolving members.
    if (model.IsCustomItem)
    {
      if (model.ShouldLoad is false)
        return GetSimpleToolboxItem(model.DisplayName, model.Type, model.CustomItemType);

      return GetCustomToolboxItem(model.DisplayName, model.Assembly, 
        model.CustomItemType, model.BlockTitle, model.Type, model.MemberName, 
        model.ToMemberType(), model.IsStatic, model.RequiredReferences);
    }

    return GetRegularToolboxItem(model.DisplayName, model.Assembly, model.Type, model.RequiredReferences);
  }

  public ToolboxItem? GetToolboxItem(Type toolType)
  {
    if (toolType is null)
      throw new ArgumentNullException(nameof(toolType));

    ToolboxItem? toolboxItem = null;

    // A type qualifies as a component only if it is public (top-level or nested), implements
    // IComponent and is concrete. Any other type gets an item only if it is itself a ToolboxItem
    // subclass; otherwise the result is null.
    if ((toolType.IsPublic || toolType.IsNestedPublic)
        && typeof(IComponent).IsAssignableFrom(toolType) && !toolType.IsAbstract)
    {
      // TypeDescriptor supplies the ToolboxItemAttribute in effect, which is the default attribute
      // when the type declares none.
      var legacyToolboxItemAttribute = (ToolboxItemAttribute)TypeDescriptor.GetAttributes(toolType)[typeof(ToolboxItemAttribute)]!;
      if (!legacyToolboxItemAttribute.IsDefaultAttribute())
      {
        // A non-default attribute with a blank type name produces no item.
        if (string.IsNullOrWhiteSpace(legacyToolboxItemAttribute.ToolboxItemTypeName))
          return null;

        string toolboxItemTypeName = legacyToolboxItemAttribute.ToolboxItemTypeName;
        // Keeps only the type part of an assembly-qualified name, so
        // "System.Windows.Forms.Design.AutoSizeToolboxItem, System.Design" becomes
        // "System.Windows.Forms.Design.AutoSizeToolboxItem", which the map then replaces with this
        // program's AutoSizeToolboxItem.
        toolboxItemTypeName = toolboxItemTypeName.Split(',')[0].Trim();

        if (mTranslationTypeName.ContainsKey(toolboxItemTypeName))
          toolboxItemTypeName = mTranslationTypeName[toolboxItemTypeName];

        // throwOnError is true here, so an item type that cannot be resolved throws instead of
        // returning null.
        Type? toolboxItemType = mTypeResolutionService.GetType(toolboxItemTypeName, true);
        if (toolboxItemType is not null)
        {
          // Prefers a constructor that takes the component Type, then falls back to a
          // parameterless constructor followed by Initialize(toolType); if neither exists, the
          // result stays null.
          System.Reflection.ConstructorInfo? toolboxItemTypeConstructor = toolboxItemType.GetConstructor([typeof(Type)]);
          if (toolboxItemTypeConstructor is not null && toolType is not null)
          {
            toolboxItem = (ToolboxItem)toolboxItemTypeConstructor.Invoke([toolType]);
            return toolboxItem;
          }

          toolboxItemTypeConstructor = toolboxItemType.GetConstructor([]);
          if (toolboxItemTypeConstructor is not null)
          {
            toolboxItem = (ToolboxItem)toolboxItemTypeConstructor.Invoke([]);
            toolboxItem.Initialize(toolType);
          }
        }
      }
      else if (!legacyToolboxItemAttribute.Equals(ToolboxItemAttribute.None))
      {
        // With the default attribute, a plain ToolboxItem wraps the type, except for types with
        // open generic parameters, which get no item.
        if (!toolType.ContainsGenericParameters)
          toolboxItem = new ToolboxItem(toolType);
      }
    }
    else if (typeof(ToolboxItem).IsAssignableFrom(toolType))
      toolboxItem = (ToolboxItem)Activator.CreateInstance(toolType, nonPublic: true)!;

    return toolboxItem;
  }

  public void Dispose()
  {
    // Clearing Model lets the next Initialize call recompute Filter and reload the model.
    Model = null;
  }

  /// <summary>
  /// Resolves the assembly by name and the type inside it, neither lookup throwing, and turns a
  /// miss into an ApplicationException that names the display name; a type that
  /// GetToolboxItem(Type) rejects returns null.
  /// </summary>
  private ToolboxItem? GetRegularToolboxItem(string displayName, string assemblyName, string typeName, string[]? requiredReferences)
  {
    if (string.IsNullOrWhiteSpace(displayName))
      throw new ArgumentNullException(nameof(displayName));
    if (string.IsNullOrWhiteSpace(assemblyName))
      throw new ArgumentNullException(nameof(assemblyName));
    if (string.IsNullOrWhiteSpace(typeName))
      throw new ArgumentNullException(nameof(typeName));

    var assembly = mTypeResolutionService.GetAssembly(new System.Reflection.AssemblyName(assemblyName), false);
    if (assembly is null)
      throw new ApplicationException($"Error creating Toolbox Item '{displayName}'. \nAssembly '{assemblyName}' is not loaded.");

    var type = assembly.GetType(typeName, false);
    if (type is null)
      throw new ApplicationException($"Error creating Toolbox Item '{displayName}'. \nType '{typeName}' in Assembly '{assemblyName}' is not found.");

    var toolboxItem = GetToolboxItem(type);
    // A locked item is returned unchanged; an unlocked one gets its display name and any
    // references before Lock, because a locked ToolboxItem is read-only.
    if (toolboxItem is not null && toolboxItem.Locked is false)
    {
      toolboxItem.DisplayName = displayName;

      // The RequiredReferences key is added only for a non-empty array, so consumers must handle
      // the case where it is missing.
      if (requiredReferences is not null && requiredReferences.Length != 0)
        toolboxItem.Properties.Add("RequiredReferences", requiredReferences);

      toolboxItem.Lock();
    }

    return toolboxItem;
  }

  /// <summary>
  /// Builds an item of a custom ToolboxItem type for a target type and, optionally, one named
  /// member; the custom type name is not checked here because callers pass only non-blank ones.
  /// </summary>
  private ToolboxItem? GetCustomToolboxItem(string displayName, string assemblyName, 
    string customItemTypeName, string? blockTitle, string typeName, 
    string memberName, System.Reflection.MemberTypes memberType, bool isStatic, string[]? requiredReferences)
  {
    if (string.IsNullOrWhiteSpace(displayName))
      throw new ArgumentNullException(nameof(displayName));
    if (string.IsNullOrWhiteSpace(assemblyName))
      throw new ArgumentNullException(nameof(assemblyName));
    if (string.IsNullOrWhiteSpace(typeName))
      throw new ArgumentNullException(nameof(typeName));

    var assembly = mTypeResolutionService.GetAssembly(new System.Reflection.AssemblyName(assemblyName), false);
    if (assembly is null)
      throw new ApplicationException($"Error creating Toolbox Item '{displayName}'. \nAssembly '{assemblyName}' is not loaded.");

    // The custom item type is resolved by name through the resolution service, while the target
    // type must be found inside the named assembly.
    var customItemType = mTypeResolutionService.GetType(customItemTypeName, false)!;
    if (customItemType is null)
      throw new ApplicationException($"Error creating Toolbox Item '{displayName}'. \nType '{customItemTypeName}' is not found.");

    var type = assembly.GetType(typeName, false);
    if (type is null)
      throw new ApplicationException($"Error creating Toolbox Item'{displayName}'. \nType '{typeName}' in Assembly '{assemblyName}' is not found.");

    // Every exception in this block, including the unsupported-kind and not-found ones thrown
    // below, is logged and rethrown as an ApplicationException whose message adds the display name
    // in front of the original message.
    try
    {
      // The custom type needs a public constructor that accepts the target Type.
      var toolboxItem = (ToolboxItem)Activator.CreateInstance(customItemType, type)!;
      if (toolboxItem.Locked is false)
      {
        toolboxItem.DisplayName = displayName;

        System.Reflection.MemberInfo[] members;

        // A blank member name means the item refers to the type alone, and it gets an empty member
        // array.
        if (!string.IsNullOrWhiteSpace(memberName))
        {
          switch (memberType)
          {
            case System.Reflection.MemberTypes.Method:
              // Every overload with the given name and matching static-ness is kept, so
              // MemberInfos can hold several methods.
              members = [.. mMemberService.GetMethods(type, MemberFlags.None).Where(info => info.Name == memberName && info.IsStatic == isStatic)];
              break;
            case System.Reflection.MemberTypes.Property:

              // The GetProperties() method isn't returning the static setter! The workaround is to check if a static get exists.
              members = [.. mMemberService.GetProperties(type, MemberFlags.None, PropertyFlags.None).Where(info =>
              {
                if (!info.Name.Equals(memberName))
                  return false;

                // For a static request the property needs at least one static accessor, non-public
                // ones included; a non-static request applies no static check.
                if (isStatic is true && info.GetAccessors(true).Any(i => i.IsStatic) is false)
                  return false;

                return true;

              }
              )];
              break;
            case System.Reflection.MemberTypes.Event:
              members = [.. mMemberService.GetEvents(type, MemberFlags.None).Where(info =>
              {
                if (info.Name.Equals(memberName) is false)
                  return false;

                // For a static request the event's add accessor must be static.
                if (isStatic is true && info.GetAddMethod(true)!.IsStatic is false)
                  return false;

                return true;
              })];
              break;

            default:
              // Component and Variable entries arrive here as MemberTypes.Custom and are rejected
              // whenever a member name is set.
              throw new ApplicationException($"{nameof(System.Reflection.MemberTypes)} '{memberType}' not supported.");
          }

          if (members.Length == 0)
            throw new ApplicationException($"Toolbox Item '{displayName}' '{memberName}' is not found.");
        }
        else
          members = [];

        // MemberInfos is always stored, and is empty for items that refer to the type alone;
        // BlockTitle is added only when it is non-blank.
        toolboxItem.Properties.Add("MemberInfos", members);

        if (!string.IsNullOrWhiteSpace(blockTitle))
          toolboxItem.Properties.Add("BlockTitle", blockTitle);

        if (requiredReferences is not null && requiredReferences.Length != 0)
          toolboxItem.Properties.Add("RequiredReferences", requiredReferences);

        toolboxItem.Lock();
      }

      return toolboxItem;
    }
    catch (Exception e)
    {
      mLogger.LogError<ToolboxService>(StudioLoggerConsts.TOOLBOX, e, $"Failed to create custom toolbox item: {type}");

      // if there is an error then let's show that error to the user
      throw new ApplicationException("Error creating Toolbox Item'" + displayName + "'. \n" + e.Message);
    }
  }

  /// <summary>
  /// Creates an item without loading the target: the custom type needs a public parameterless
  /// constructor, TypeName is set as a plain string, and the item is not locked, so it stays
  /// editable.
  /// </summary>
  private ToolboxItem? GetSimpleToolboxItem(string displayName, string typeName, string customItemTypeName)
  {
    if (string.IsNullOrWhiteSpace(displayName))
      throw new ArgumentNullException(nameof(displayName));
    if (string.IsNullOrWhiteSpace(typeName))
      throw new ArgumentNullException(nameof(typeName));

    var customItemType = mTypeResolutionService.GetType(customItemTypeName, false)!;
    if (customItemType is null)
      throw new ApplicationException($"Error creating Toolbox Item '{displayName}'. \nType '{customItemTypeName}' is not found.");

    try
    {
      var toolboxItem = (ToolboxItem)Activator.CreateInstance(customItemType)!;
      toolboxItem.DisplayName = displayName;
      toolboxItem.TypeName = typeName;

      return toolboxItem;
    }
    catch (Exception e)
    {
      mLogger.LogError<ToolboxService>(StudioLoggerConsts.TOOLBOX, e, $"Failed to create custom toolbox item: {customItemType}");

      // if there is an error then let's show that error to the user
      throw new ApplicationException("Error creating Toolbox Item'" + displayName + "'. \n" + e.Message);
    }
  }

}
