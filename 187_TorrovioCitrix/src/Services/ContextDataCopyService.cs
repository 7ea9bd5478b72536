/*
 * Builds a CitrixContextData from a CitrixContext by reflection. Each destination property that
 * carries MatchContextPropertyAttribute takes the value of the source property whose name equals
 * the attribute's ContextPropertyName.
 */
using System;
using System.Linq;
using System.Reflection;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Citrix;

namespace Torrovio.Citrix.Services
{
    [Service(typeof(IContextDataCopyService), ServiceType.Transient, SupportedContainers.Application | SupportedContainers.Server | SupportedContainers.Client)]
    public class ContextDataCopyService : IContextDataCopyService
    {
        public CitrixContextData CopyContextValues(CitrixContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            CitrixContextData contextData = new CitrixContextData();

            var sourceProps = context.GetType().GetProperties();
            var destProps = contextData.GetType().GetProperties();

            foreach (var destProp in destProps)
            {
                // Properties without the attribute keep their default value. When several
                // attributes are present, only the first is used.
                var attrs = destProp.GetCustomAttributes<MatchContextPropertyAttribute>().ToArray();
                if (attrs.Length == 0)
                {
                    continue;
                }

                var attr = attrs[0];
                foreach (var sourceProp in sourceProps)
                {
                    // The name match is case-sensitive. The first matching source property with a
                    // usable type wins.
                    if (sourceProp.Name.Equals(attr.ContextPropertyName))
                    {
                        // Values are copied only between identical types. A type mismatch leaves
                        // the destination at its default unless the UniqueId case below applies.
                        if (destProp.PropertyType == sourceProp.PropertyType)
                        {
                            destProp.SetValue(contextData, sourceProp.GetValue(context));
                            break;
                        }
                        else if (sourceProp.Name.Equals(nameof(CitrixContext.UniqueId), StringComparison.CurrentCultureIgnoreCase))
                        {
                            // When the mapped source property is UniqueId and the types differ,
                            // its value is stored through ToString.
                            destProp.SetValue(contextData, sourceProp.GetValue(context).ToString());
                            break;
                        }
                    }
                }
            }
            return contextData;
        }
    }
}
