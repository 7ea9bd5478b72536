/*
 * Decides which types a legacy binary stream may name. BindToType rejects any assembly that the
 * assembly helper service reports as neither framework nor Torrovio, then resolves the type
 * through Type.GetType with ResolveAllowedAssembly as the assembly resolver. That resolver applies
 * the same check to every assembly name Type.GetType asks for, and loads only the ones that pass.
 */
using Torrovio.Core.AssemblyServices;
using Torrovio.RaltaRix;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Torrovio.Upgrade.Services
{
    [Service(typeof(ILegacySafeSerializationBinder), ServiceType.Transient)]
    public class LegacySafeSerializationBinder : SerializationBinder, ILegacySafeSerializationBinder
    {
        private readonly IAssemblyHelperService mAssemblyHelperService;

        public LegacySafeSerializationBinder(IAssemblyHelperService assemblyHelperService)
        {
            mAssemblyHelperService = assemblyHelperService;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            if (string.IsNullOrWhiteSpace(assemblyName))
                throw new ArgumentNullException(nameof(assemblyName));
            if (string.IsNullOrWhiteSpace(typeName))
                throw new ArgumentNullException(nameof(typeName));

            // Only the part before the first comma is kept, and only for the error message; e.g.
            // "Lib, Culture=neutral" gives "Lib". The checks below receive the full name.
            string baseAssemblyName = assemblyName.Split(',')[0].Trim();

            // Only deserialize types from framework or Torrovio assemblies. Deserializing types from other third-party assemblies
            // during project upgrade might execute untrusted code or perform other unexpected actions, so we restrict it to known assemblies.
            if (!mAssemblyHelperService.IsFrameworkAssembly(assemblyName) && !mAssemblyHelperService.IsTorrovioAssembly(assemblyName))
            {
                throw new SerializationException(
                    $"Blocked deserialization of type '{typeName}' from assembly '{baseAssemblyName}'. " +
                    "Only framework and Torrovio assemblies are permitted in legacy project upgrade.");
            }

            // Passing the resolver means assemblies named inside the type string, such as those of
            // generic arguments, also go through the check in ResolveAllowedAssembly.
            return Type.GetType($"{typeName}, {assemblyName}", ResolveAllowedAssembly, null);
        }

        private Assembly ResolveAllowedAssembly(AssemblyName name)
        {
            string fullName = name.FullName;
            if (!mAssemblyHelperService.IsFrameworkAssembly(fullName) && !mAssemblyHelperService.IsTorrovioAssembly(fullName))
            {
                throw new SerializationException(
                    $"Blocked deserialization of a type from assembly '{name.Name}'. " +
                    "Only framework and Torrovio assemblies are permitted in legacy project upgrade.");
            }

            // A missing assembly is not treated as an error: returning null makes Type.GetType
            // return null for the type.
            try
            {
                return Assembly.Load(name);
            }
            catch (System.IO.FileNotFoundException)
            {
                return null;
            }
        }
    }
}
