/*
 * Converts the polymorphic automation step tree to and from JSON with Json.NET. Reading buffers
 * each object, picks a concrete step class from its StepType string, then lets the serializer fill
 * that instance. Writing builds a JObject by hand from the shared base fields, the non-blank
 * optional fields and the fields of the matched subtype. Nested step lists and dictionaries go
 * through JToken.FromObject with the same serializer, so its settings and converters also apply to
 * children.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrovio.Design.Models;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.ResponseModels.StepModels;
[ExcludeFromCodeCoverage]
public class AutomationStepJsonConverter : JsonConverter<BaseAutomationStep>, ISerializerConverter
{
    
    public override BaseAutomationStep ReadJson(JsonReader reader, Type objectType, BaseAutomationStep existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        JObject jsonObject = JObject.Load(reader);
        // A missing StepType yields null, which falls to the default case.
        string stepType = jsonObject["StepType"]?.Value<string>();

        BaseAutomationStep targetObj;
        // Keys match exactly, case included. A new step class needs a case here as well as in
        // WriteJson, or reading it throws.
        switch (stepType)
        {
            case "ApplicationMethodStep":
                targetObj = new ApplicationMethodStep();
                break;
            case "ApplicationValueStep":
                targetObj = new ApplicationValueStep();
                break;
            case "ApplicationDecisionStep":
                targetObj = new ApplicationDecisionStep();
                break;
            case "DecisionStep":
                targetObj = new DecisionStep();
                break;
            case "DoWhileLoopStartStep":
                targetObj = new DoWhileLoopStartStep();
                break;
            case "ForLoopStartStep":
                targetObj = new ForLoopStartStep();
                break;
            case "JumpToLabelStep":
                targetObj = new JumpToLabelStep();
                break;
            case "LabelStep":
                targetObj = new LabelStep();
                break;
            case "TodoStep":
                targetObj = new TodoStep();
                break;
            case "MethodStep":
                targetObj = new MethodStep();
                break;
            case "ListLoopStartStep":
                targetObj = new ListLoopStartStep();
                break;
            case "ValueStep":
                targetObj = new ValueStep();
                break;
            case "WhileLoopStartStep":
                targetObj = new WhileLoopStartStep();
                break;
            case "WaitOnStep":
                targetObj = new WaitOnStep();
                break;
            default:
                // Any unlisted or missing StepType stops deserialization of the whole document
                // with an ApplicationException.
                throw new ApplicationException($"Unexpected StepType: '{stepType}'");
        }
        // Populate fills the instance already created instead of requesting a new
        // BaseAutomationStep, so this converter is not entered again for the same object. Its
        // properties, child step lists included, are read with the serializer's own settings.
        serializer.Populate(jsonObject.CreateReader(), targetObj);
        return targetObj;
        
    }
    /// <summary>
    /// Only the properties named below reach the output. Any other public property, such as
    /// ApplicationId or the bounding rectangles on application steps, is left out.
    /// </summary>
    public override void WriteJson(JsonWriter writer, BaseAutomationStep value, JsonSerializer serializer)
    {
        // StepType is always written so the object can be dispatched on read. These three base
        // fields are present even when null.
        JObject jsonObject = new JObject
        {
            ["StepType"] = value.StepType,
            ["StepNumber"] = value.StepNumber,
            ["StepDescription"] = value.StepDescription,
        };
        // The optional context strings are omitted when null, empty or whitespace, so a blank
        // value and an absent one read back alike as null.
        if (!string.IsNullOrWhiteSpace(value.ApplicationType))
        {
            jsonObject["ApplicationType"] = value.ApplicationType;
        }
        if (!string.IsNullOrWhiteSpace(value.AutomationContext))
        {
            jsonObject["AutomationContext"] = value.AutomationContext;
        }
        if (!string.IsNullOrWhiteSpace(value.AutomationCategory))
        {
            jsonObject["AutomationCategory"] = value.AutomationCategory;
        }
        // Cases are tried top to bottom and the first match wins. Derived application steps must
        // therefore sit above the BaseApplicationStep case. WhileLoopStartStep derives from
        // DoWhileLoopStartStep and is written by that case, with its StepType keeping it distinct.
        // A type matching no case gets only the base fields above.
        switch (value)
        {
            case ApplicationDecisionStep appDecisionStep:
                jsonObject["Decision"] = appDecisionStep.Decision;
                jsonObject["DecisionOperator"] = appDecisionStep.DecisionOperator;
                // Child steps are serialized with the same serializer, so each nested step can
                // pass through this converter again when it is registered there.
                if (appDecisionStep.Cases != null)
                {
                    jsonObject["Cases"] = JToken.FromObject(appDecisionStep.Cases, serializer);
                }

                if (appDecisionStep.DefaultCaseSteps != null)
                {
                    jsonObject["DefaultCaseSteps"] = JToken.FromObject(appDecisionStep.DefaultCaseSteps, serializer);
                }
                PopulateValuesForApplicationStep(appDecisionStep, jsonObject);
                break;
            case ApplicationMethodStep appMethodStep:
                jsonObject["MethodName"] = appMethodStep.MethodName;
                // MethodResultType is skipped only when null here, so an empty string is still
                // written, unlike the whitespace checks on other optional strings.
                if (appMethodStep.MethodResultType != null)
                {
                    jsonObject["MethodResultType"] = appMethodStep.MethodResultType;
                }
                if (appMethodStep.OutParameters != null)
                {
                    jsonObject["OutParameters"] = JToken.FromObject(appMethodStep.OutParameters, serializer);
                }
                PopulateValuesForApplicationStep(appMethodStep, jsonObject);
                break;
            case ApplicationValueStep appValueStep:
                jsonObject["IsSensitiveData"] = appValueStep.IsSensitiveData;
                if (!string.IsNullOrWhiteSpace(appValueStep.StaticValue))
                {
                    jsonObject["StaticValue"] = appValueStep.StaticValue;
                }
                if (!string.IsNullOrWhiteSpace(appValueStep.GetValueControl))
                {
                    jsonObject["GetValueControl"] = appValueStep.GetValueControl;
                }

                if (!string.IsNullOrWhiteSpace(appValueStep.GetValueProperty))
                {
                    jsonObject["GetValueProperty"] = appValueStep.GetValueProperty;
                }

                if (!string.IsNullOrWhiteSpace(appValueStep.SetValueControl))
                {
                    jsonObject["SetValueControl"] = appValueStep.SetValueControl;
                }

                if (!string.IsNullOrWhiteSpace(appValueStep.SetValueProperty))
                {
                    jsonObject["SetValueProperty"] = appValueStep.SetValueProperty;
                }
                PopulateValuesForApplicationStep(appValueStep, jsonObject);
                break;
            // Must stay above the BaseApplicationStep case or SetupStep would be dropped.
            case WaitOnStep appWaitOnStep:
                PopulateValuesForApplicationStep(appWaitOnStep, jsonObject);
                if (appWaitOnStep.SetupStep != null)
                {
                    jsonObject["SetupStep"] = JToken.FromObject(appWaitOnStep.SetupStep, serializer);
                }
                break;
            // Catch-all for the other application steps, such as WaitForCreateStep and
            // WaitForInputAllowedStep, which add no fields.
            case BaseApplicationStep appBaseStep:
                PopulateValuesForApplicationStep(appBaseStep, jsonObject);
                break;
            // Same layout as the application decision case, without ApplicationName, ControlName
            // or ControlType.
            case DecisionStep decisionStep:
                jsonObject["Decision"] = decisionStep.Decision;
                jsonObject["DecisionOperator"] = decisionStep.DecisionOperator;
                if (decisionStep.Cases != null)
                {
                    jsonObject["Cases"] = JToken.FromObject(decisionStep.Cases, serializer);
                }

                if (decisionStep.DefaultCaseSteps != null)
                {
                    jsonObject["DefaultCaseSteps"] = JToken.FromObject(decisionStep.DefaultCaseSteps, serializer);
                }
                break;
            case DoWhileLoopStartStep doWhileLoopStartStep:
                // Scalar loop settings are always written. Each child list is written only when
                // not null, so null and absent read back alike, while an empty list stays an empty
                // array.
                jsonObject["LoopConditionVariable"] = doWhileLoopStartStep.LoopConditionVariable;
                jsonObject["InitialValue"] = doWhileLoopStartStep.InitialValue;
                jsonObject["LoopName"] = doWhileLoopStartStep.LoopName;

                if (doWhileLoopStartStep.LoopBreakSteps != null)
                {
                    jsonObject["LoopBreakSteps"] = JToken.FromObject(doWhileLoopStartStep.LoopBreakSteps, serializer);
                }

                if (doWhileLoopStartStep.LoopCompleteSteps != null)
                {
                    jsonObject["LoopCompleteSteps"] = JToken.FromObject(doWhileLoopStartStep.LoopCompleteSteps, serializer);
                }

                if (doWhileLoopStartStep.DoSteps != null)
                {
                    jsonObject["DoSteps"] = JToken.FromObject(doWhileLoopStartStep.DoSteps, serializer);
                }

                if (doWhileLoopStartStep.WhileSteps != null)
                {
                    jsonObject["WhileSteps"] = JToken.FromObject(doWhileLoopStartStep.WhileSteps, serializer);
                }
                break;
            case ForLoopStartStep forLoopStartStep:
                jsonObject["Initial"] = forLoopStartStep.Initial;
                jsonObject["Increment"] = forLoopStartStep.Increment;
                jsonObject["Limit"] = forLoopStartStep.Limit;
                jsonObject["LoopName"] = forLoopStartStep.LoopName;

                if (forLoopStartStep.LoopBreakSteps != null)
                {
                    jsonObject["LoopBreakSteps"] = JToken.FromObject(forLoopStartStep.LoopBreakSteps, serializer);
                }

                if (forLoopStartStep.LoopCompleteSteps != null)
                {
                    jsonObject["LoopCompleteSteps"] = JToken.FromObject(forLoopStartStep.LoopCompleteSteps, serializer);
                }

                if (forLoopStartStep.LoopingSteps != null)
                {
                    jsonObject["LoopingSteps"] = JToken.FromObject(forLoopStartStep.LoopingSteps, serializer);
                }
                break;
            // InputParameters is a public field on both label step types. It still round-trips
            // because Json.NET includes public fields by default.
            case JumpToLabelStep jumpToLabelStep:
                jsonObject["JumpToLabelName"] = jumpToLabelStep.JumpToLabelName;
                if (jumpToLabelStep.InputParameters != null)
                {
                    jsonObject["InputParameters"] = JToken.FromObject(jumpToLabelStep.InputParameters, serializer);
                }
                break;
            case LabelStep labelStep:
                jsonObject["LabelName"] = labelStep.LabelName;
                if (labelStep.InputParameters != null)
                {
                    jsonObject["InputParameters"] = JToken.FromObject(labelStep.InputParameters, serializer);
                }

                if (labelStep.LabelSteps != null)
                {
                    jsonObject["LabelSteps"] = JToken.FromObject(labelStep.LabelSteps, serializer);
                }
                break;
            case MethodStep methodStep:
                // Unlike ApplicationMethodStep, MethodResultType is written here even when null.
                jsonObject["ParentObject"] = methodStep.ParentObject;
                jsonObject["MethodName"] = methodStep.MethodName;
                jsonObject["MethodResultType"] = methodStep.MethodResultType;

                if (methodStep.OutParameters != null)
                {
                    jsonObject["OutParameters"] = JToken.FromObject(methodStep.OutParameters, serializer);
                }
                break;
            case ListLoopStartStep listLoopStartStep:
                if (listLoopStartStep.LoopBreakSteps != null)
                {
                    jsonObject["LoopBreakSteps"] = JToken.FromObject(listLoopStartStep.LoopBreakSteps, serializer);
                }

                if (listLoopStartStep.LoopCompleteSteps != null)
                {
                    jsonObject["LoopCompleteSteps"] = JToken.FromObject(listLoopStartStep.LoopCompleteSteps, serializer);
                }

                // List is typed object, so FromObject writes whatever runtime value it holds. On
                // read it comes back in the serializer's form for untyped JSON, not necessarily
                // the original type.
                if (listLoopStartStep.List != null)
                {
                    jsonObject["List"] = JToken.FromObject(listLoopStartStep.List, serializer);
                }
                jsonObject["LoopName"] = listLoopStartStep.LoopName;

                if (listLoopStartStep.LoopingSteps != null)
                {
                    jsonObject["LoopingSteps"] = JToken.FromObject(listLoopStartStep.LoopingSteps, serializer);
                }
                break;
            case TodoStep todoStep:
                jsonObject["TodoDescription"] = todoStep.TodoDescription;
                jsonObject["IsComplex"] = todoStep.IsComplex;
                break;
            case ValueStep valueStep:
                // These four names are written even when null, unlike ApplicationValueStep, which
                // omits blank ones. StaticValue is still omitted when blank.
                jsonObject["GetValueControl"] = valueStep.GetValueControl;
                jsonObject["GetValueProperty"] = valueStep.GetValueProperty;
                jsonObject["SetValueControl"] = valueStep.SetValueControl;
                jsonObject["SetValueProperty"] = valueStep.SetValueProperty;
                if (!string.IsNullOrWhiteSpace(valueStep.StaticValue))
                {
                    jsonObject["StaticValue"] = valueStep.StaticValue;
                }
                jsonObject["IsSensitiveData"] = valueStep.IsSensitiveData;
                break;
        }
        jsonObject.WriteTo(writer);
    }

    /// <summary>
    /// Adds the three application fields shared by every application case, always written even when
    /// null.
    /// </summary>
    private void PopulateValuesForApplicationStep(BaseApplicationStep appStep, JObject jsonObject)
    {
        jsonObject["ApplicationName"] = appStep.ApplicationName;
        jsonObject["ControlName"] = appStep.ControlName;
        jsonObject["ControlType"] = appStep.ControlType;
    }
}
