using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Torrovio.Remoting.ExpressTranslators
{
    public enum ResultStatus
    {
        Unknown,
        Success,
        Error,
        MemberNotFound,
        IndexerNotFound,
        ConversionError,
        RefNotFound,
        TypeResolutionError,
        ArgumentOutOfRange
    }

    /// <summary>
    /// The answer of an express translator to a get, set or invoke: the status, the result and the out parameters.
    /// </summary>
    public class ReturnInfo
    {
        [DefaultValue(ResultStatus.Unknown)]
        public ResultStatus Status { get; set; }

        [JsonProperty("Result")]
        public ObjectInfo ObjectInfo { get; set; }

        [JsonProperty("Error")]
        public string ErrorMessage { get; set; }

        [JsonProperty("OutParams")]
        public List<OutParamInfo> OutParamInfos { get; } = new List<OutParamInfo>();

        /// <summary>
        /// Returns the result of a successful answer; throws the error an answer carries.
        /// </summary>
        public static ObjectInfo Validate(ReturnInfo returnInfo)
        {
            if (returnInfo == null)
            {
                throw new ArgumentNullException(nameof(returnInfo));
            }

            switch (returnInfo.Status)
            {
                case ResultStatus.Success:
                    return returnInfo.ObjectInfo;
                case ResultStatus.MemberNotFound:
                case ResultStatus.IndexerNotFound:
                    throw new MissingMemberException(returnInfo.ErrorMessage);
                case ResultStatus.ConversionError:
                    throw new InvalidCastException(returnInfo.ErrorMessage);
                case ResultStatus.TypeResolutionError:
                    throw new TypeLoadException(returnInfo.ErrorMessage);
                case ResultStatus.ArgumentOutOfRange:
                    throw new ArgumentOutOfRangeException(null, returnInfo.ErrorMessage);
                case ResultStatus.Unknown:
                    throw new ApplicationException("ReturnInfo result unknown. Message: " + returnInfo.ErrorMessage);
                default:
                    throw new ApplicationException(returnInfo.ErrorMessage);
            }
        }
    }

    /// <summary>
    /// The value an out parameter of an invoked method came back with.
    /// </summary>
    public class OutParamInfo
    {
        [JsonConstructor]
        private OutParamInfo()
        {
        }

        public OutParamInfo(int index, string name, object value, Type type)
        {
            Index = index;
            Name = name;
            ValueInfo = ObjectInfoHelper.CreateObjectInfo(value, type);
        }

        public int Index { get; set; }

        public string Name { get; set; }

        public ObjectInfo ValueInfo { get; set; }
    }
}
