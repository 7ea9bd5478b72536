/*
 * Converts a match control's query between its stored JSON form and a QueryModel, and keeps the
 * control's generated members in step with the model's parameters. GetModel and GetConditionCount
 * only read the control's QuerySourceJson. SaveModel serializes the model and writes it back. It
 * then builds a parameter name to runtime type map through the parameter type service, regenerates
 * the extraction or execute methods from that map, and marks the owning designer dirty. Loading
 * never throws for bad JSON, but saving does for null arguments or duplicate parameter names.
 */
using System.ComponentModel;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Design;
using Torrovio.Applications.Design.Models;
using Torrovio.Applications.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Extensions;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.Services;

[Service(typeof(IQueryModelLoaderService), ServiceType.Design, SupportedContainers.Designer)]
[Service(typeof(IRuntimeQueryModelLoaderService), ServiceType.Design, SupportedContainers.Designer)]
public class QueryModelLoaderService : IQueryModelLoaderService, IRuntimeQueryModelLoaderService
{
    private readonly ISerializerService mSerializerService;
    private readonly ILogger mLogger;
    private readonly IDesignerIndexService mDesignerIndexService;
    private readonly IComponentInfoService mComponentInfoService;
    private readonly IQueryParameterTypeService mQueryParameterTypeService;

    public QueryModelLoaderService(ISerializerService serializerService
        , ILogger logger
        , IDesignerIndexService designerIndexService
        , IComponentInfoService componentInfoService
        , IQueryParameterTypeService queryParameterTypeService)
    {
        mSerializerService = serializerService;
        mLogger = logger;
        mDesignerIndexService = designerIndexService;
        mComponentInfoService = componentInfoService;
        mQueryParameterTypeService = queryParameterTypeService;
    }

    /// <summary>
    /// Blank or whitespace JSON yields a fresh empty model, so callers always get a non-null
    /// QueryModel.
    /// </summary>
    public QueryModel GetModel(MatchControl control)
    {
        if (control == null) throw new ArgumentNullException(nameof(control));
        if (string.IsNullOrWhiteSpace(control.QuerySourceJson))
        {
            return new QueryModel();
        }

        // JSON that cannot be deserialized is logged under the designer category with the
        // control's unique id, and an empty model is returned instead of the exception.
        try
        {
            return mSerializerService.Deserialize<QueryModel>(control.QuerySourceJson);
        }
        catch (Exception ex)
        {
            mLogger.LogError<QueryModelLoaderService>(StudioLoggerConsts.DESIGNER, ex, $"Failed to load Query model for control: {control.GetUniqueId()}");
               return new QueryModel();
        }
    }

    public void SaveModel(MatchControl control, QueryModel model)
    {
        if (control == null) throw new ArgumentNullException(nameof(control));
        if (model == null) throw new ArgumentNullException(nameof(model));
       
        // The serialized text doubles as a change check: when it equals the stored JSON, nothing
        // is written, no methods are regenerated and the designer stays clean.
        var json = mSerializerService.Serialize(model);
        if (json == control.QuerySourceJson)
        {
            return;
        }

        // The new JSON is stored before the parameter map is built, so a failure further down
        // still leaves the control holding the new query text.
        control.QuerySourceJson = json;

        // Keys are parameter names, so two parameters with the same name make ToDictionary throw;
        // a type with no mapping gives a null value.
        var modelProperties = model.Parameters.ToDictionary(
            pm => pm.Name,
            pm => mQueryParameterTypeService.GetParameterType(pm.Type));

        // Table extraction controls get their extraction methods regenerated from the map, and
        // every other control gets its query execute method regenerated.
        if (control is ITableExtractionControl co)
        {
            co.AddDynamicExtractionMethods(modelProperties);
        }
        else
        {
            control.AddDynamicQueryExecuteMethod(modelProperties);
        }

        // The dirty flag is set on the parent id, that is, on the designer that owns the control,
        // not on the control itself.
        var id = mComponentInfoService.GetUniqueId(control);
        mDesignerIndexService.SetDesignerDirty(id.ParentId.ToString());
    }

    /// <summary>
    /// Deserializes the stored JSON on every call, and counts zero when the JSON is blank or
    /// invalid.
    /// </summary>
    public int GetConditionCount(MatchControl control) => GetModel(control).Conditions.Count;
}
