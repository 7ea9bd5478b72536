/*
 * Method call request carrying the method name and the serialized arguments under the JSON keys
 * Method and Params.
 */
using System.Collections.Generic;
using System.Text;
using Torrovio.Shared.Remoting.Common;
using Newtonsoft.Json;

namespace Torrovio.Shared.Remoting.Messages
{
    [MessageName( "Invoke" )]
    public class InvokeMethodMessage : ProxyMessage
    {
        [JsonProperty( "Method" )]
        public string MethodName { get; set; } = null!;

        [JsonProperty( "Params" )]
        public IEnumerable<ObjectInfo> ParamsObjectInfo { get; set; } = null!;

        /// <summary>
        /// Lists only arguments whose TypeName starts with the full name of string and whose value
        /// is non-blank. For arguments "abc" and 5, the text contains just param [abc].
        /// </summary>
        public override string LogData
        {
            get
            {
                var paramsList = new StringBuilder();

                foreach ( var item in this.ParamsObjectInfo )
                {
                    if ( item.TypeName != null &&
                        item.TypeName.StartsWith( typeof( string ).FullName! ) &&
                        !string.IsNullOrWhiteSpace( item.Value?.ToString() ) )
                    {
                        paramsList.Append( $"param [{item.Value}] " );
                    }
                }
                return $"[{ this.GetType().Name }] methodName [{this.MethodName}] {paramsList}. {base.LogData}";
            }
        }
    }
}
