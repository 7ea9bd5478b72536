using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrovio.Design.Models;
using Torrovio.Design.Services;

namespace Torrovio.Design.UI.Converters
{
    /// <summary>
    /// Reads and writes the conditions of a query builder. The collection holds the interface
    /// <see cref="IQueryCondition"/>, so each condition is read back as the model its properties name:
    /// a condition on a control (it has a ControlId) or a LINQ condition on a field.
    /// </summary>
    public class QueryConditionCollectionConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(ObservableCollection<IQueryCondition>).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            foreach (var condition in (ObservableCollection<IQueryCondition>)value)
            {
                serializer.Serialize(writer, condition, condition?.GetType() ?? typeof(object));
            }

            writer.WriteEndArray();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var conditions = new ObservableCollection<IQueryCondition>();
            foreach (var item in JArray.Load(reader))
            {
                var conditionType = item is JObject condition && condition.Property(nameof(ControlQueryConditionModel.ControlId)) != null
                    ? typeof(ControlQueryConditionModel)
                    : typeof(LinqConditionModel);
                conditions.Add((IQueryCondition)item.ToObject(conditionType, serializer));
            }

            return conditions;
        }
    }
}
