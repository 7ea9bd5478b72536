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
        string stepType = jsonObject["StepType"]?.Value<string>();

        BaseAutomationStep targetObj;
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
                throw new ApplicationException($"Unexpected StepType: '{stepType}'");
        }
        serializer.Populate(jsonObject.CreateReader(), targetObj);
        return targetObj;
        
    }
    public override void WriteJson(JsonWriter writer, BaseAutomationStep value, JsonSerializer serializer)
    {
        JObject obj = new JObject
        {
            ["StepType"] = value.StepType,
            ["StepNumber"] = value.StepNumber,
            ["StepDescription"] = value.StepDescription,
        };
        if (!string.IsNullOrWhiteSpace(value.ApplicationType))
        {
            obj["ApplicationType"] = value.ApplicationType;
        }
        if (!string.IsNullOrWhiteSpace(value.AutomationContext))
        {
            obj["AutomationContext"] = value.AutomationContext;
        }
        if (!string.IsNullOrWhiteSpace(value.AutomationCategory))
        {
            obj["AutomationCategory"] = value.AutomationCategory;
        }
        switch (value)
        {
            case ApplicationDecisionStep appDecisionStep:
                obj["Decision"] = appDecisionStep.Decision;
                obj["DecisionOperator"] = appDecisionStep.DecisionOperator;
                if (appDecisionStep.Cases != null)
                {
                    obj["Cases"] = JToken.FromObject(appDecisionStep.Cases, serializer);
                }

                if (appDecisionStep.DefaultCaseSteps != null)
                {
                    obj["DefaultCaseSteps"] = JToken.FromObject(appDecisionStep.DefaultCaseSteps, serializer);
                }
                PopulateValuesForApplicationStep(appDecisionStep, obj);
                break;
            case ApplicationMethodStep appMethodStep:
                obj["MethodName"] = appMethodStep.MethodName;
                if (appMethodStep.MethodResultType != null)
                {
                    obj["MethodResultType"] = appMethodStep.MethodResultType;
                }
                if (appMethodStep.OutParameters != null)
                {
                    obj["OutParameters"] = JToken.FromObject(appMethodStep.OutParameters, serializer);
                }
                PopulateValuesForApplicationStep(appMethodStep, obj);
                break;
            case ApplicationValueStep appValueStep:
                obj["IsSensitiveData"] = appValueStep.IsSensitiveData;
                if (!string.IsNullOrWhiteSpace(appValueStep.StaticValue))
                {
                    obj["StaticValue"] = appValueStep.StaticValue;
                }
                if (!string.IsNullOrWhiteSpace(appValueStep.GetValueControl))
                {
                    obj["GetValueControl"] = appValueStep.GetValueControl;
                }

                if (!string.IsNullOrWhiteSpace(appValueStep.GetValueProperty))
                {
                    obj["GetValueProperty"] = appValueStep.GetValueProperty;
                }

                if (!string.IsNullOrWhiteSpace(appValueStep.SetValueControl))
                {
                    obj["SetValueControl"] = appValueStep.SetValueControl;
                }

                if (!string.IsNullOrWhiteSpace(appValueStep.SetValueProperty))
                {
                    obj["SetValueProperty"] = appValueStep.SetValueProperty;
                }
                PopulateValuesForApplicationStep(appValueStep, obj);
                break;
            case WaitOnStep appWaitOnStep:
                PopulateValuesForApplicationStep(appWaitOnStep, obj);
                if (appWaitOnStep.SetupStep != null)
                {
                    obj["SetupStep"] = JToken.FromObject(appWaitOnStep.SetupStep, serializer);
                }
                break;
            case BaseApplicationStep appBaseStep:
                PopulateValuesForApplicationStep(appBaseStep, obj);
                break;
            case DecisionStep decisionStep:
                obj["Decision"] = decisionStep.Decision;
                obj["DecisionOperator"] = decisionStep.DecisionOperator;
                if (decisionStep.Cases != null)
                {
                    obj["Cases"] = JToken.FromObject(decisionStep.Cases, serializer);
                }

                if (decisionStep.DefaultCaseSteps != null)
                {
                    obj["DefaultCaseSteps"] = JToken.FromObject(decisionStep.DefaultCaseSteps, serializer);
                }
                break;
            case DoWhileLoopStartStep doWhileLoopStartStep:
                obj["LoopConditionVariable"] = doWhileLoopStartStep.LoopConditionVariable;
                obj["InitialValue"] = doWhileLoopStartStep.InitialValue;
                obj["LoopName"] = doWhileLoopStartStep.LoopName;

                if (doWhileLoopStartStep.LoopBreakSteps != null)
                {
                    obj["LoopBreakSteps"] = JToken.FromObject(doWhileLoopStartStep.LoopBreakSteps, serializer);
                }

                if (doWhileLoopStartStep.LoopCompleteSteps != null)
                {
                    obj["LoopCompleteSteps"] = JToken.FromObject(doWhileLoopStartStep.LoopCompleteSteps, serializer);
                }

                if (doWhileLoopStartStep.DoSteps != null)
                {
                    obj["DoSteps"] = JToken.FromObject(doWhileLoopStartStep.DoSteps, serializer);
                }

                if (doWhileLoopStartStep.WhileSteps != null)
                {
                    obj["WhileSteps"] = JToken.FromObject(doWhileLoopStartStep.WhileSteps, serializer);
                }
                break;
            case ForLoopStartStep forLoopStartStep:
                obj["Initial"] = forLoopStartStep.Initial;
                obj["Increment"] = forLoopStartStep.Increment;
                obj["Limit"] = forLoopStartStep.Limit;
                obj["LoopName"] = forLoopStartStep.LoopName;

                if (forLoopStartStep.LoopBreakSteps != null)
                {
                    obj["LoopBreakSteps"] = JToken.FromObject(forLoopStartStep.LoopBreakSteps, serializer);
                }

                if (forLoopStartStep.LoopCompleteSteps != null)
                {
                    obj["LoopCompleteSteps"] = JToken.FromObject(forLoopStartStep.LoopCompleteSteps, serializer);
                }

                if (forLoopStartStep.LoopingSteps != null)
                {
                    obj["LoopingSteps"] = JToken.FromObject(forLoopStartStep.LoopingSteps, serializer);
                }
                break;
            case JumpToLabelStep jumpToLabelStep:
                obj["JumpToLabelName"] = jumpToLabelStep.JumpToLabelName;
                if (jumpToLabelStep.InputParameters != null)
                {
                    obj["InputParameters"] = JToken.FromObject(jumpToLabelStep.InputParameters, serializer);
                }
                break;
            case LabelStep labelStep:
                obj["LabelName"] = labelStep.LabelName;
                if (labelStep.InputParameters != null)
                {
                    obj["InputParameters"] = JToken.FromObject(labelStep.InputParameters, serializer);
                }

                if (labelStep.LabelSteps != null)
                {
                    obj["LabelSteps"] = JToken.FromObject(labelStep.LabelSteps, serializer);
                }
                break;
            case MethodStep methodStep:
                obj["ParentObject"] = methodStep.ParentObject;
                obj["MethodName"] = methodStep.MethodName;
                obj["MethodResultType"] = methodStep.MethodResultType;

                if (methodStep.OutParameters != null)
                {
                    obj["OutParameters"] = JToken.FromObject(methodStep.OutParameters, serializer);
                }
                break;
            case ListLoopStartStep listLoopStartStep:
                if (listLoopStartStep.LoopBreakSteps != null)
                {
                    obj["LoopBreakSteps"] = JToken.FromObject(listLoopStartStep.LoopBreakSteps, serializer);
                }

                if (listLoopStartStep.LoopCompleteSteps != null)
                {
                    obj["LoopCompleteSteps"] = JToken.FromObject(listLoopStartStep.LoopCompleteSteps, serializer);
                }

                if (listLoopStartStep.List != null)
                {
                    obj["List"] = JToken.FromObject(listLoopStartStep.List, serializer);
                }
                obj["LoopName"] = listLoopStartStep.LoopName;

                if (listLoopStartStep.LoopingSteps != null)
                {
                    obj["LoopingSteps"] = JToken.FromObject(listLoopStartStep.LoopingSteps, serializer);
                }
                break;
            case TodoStep todoStep:
                obj["TodoDescription"] = todoStep.TodoDescription;
                obj["IsComplex"] = todoStep.IsComplex;
                break;
            case ValueStep valueStep:
                obj["GetValueControl"] = valueStep.GetValueControl;
                obj["GetValueProperty"] = valueStep.GetValueProperty;
                obj["SetValueControl"] = valueStep.SetValueControl;
                obj["SetValueProperty"] = valueStep.SetValueProperty;
                if (!string.IsNullOrWhiteSpace(valueStep.StaticValue))
                {
                    obj["StaticValue"] = valueStep.StaticValue;
                }
                obj["IsSensitiveData"] = valueStep.IsSensitiveData;
                break;
        }
        obj.WriteTo(writer);
    }

    private void PopulateValuesForApplicationStep(BaseApplicationStep appStep, JObject obj)
    {
        obj["ApplicationName"] = appStep.ApplicationName;
        obj["ControlName"] = appStep.ControlName;
        obj["ControlType"] = appStep.ControlType;
    }
}
