/*
 * Deserialisation target for a JSON object whose task_models array holds the recordings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Torrovio.RASL.Design.Recording.Models;


public class RecordingListModel
{
    [JsonProperty("task_models")]  // Maps to the JSON field
    public List<RecordingModel> RecordingModels { get; set; }
}
