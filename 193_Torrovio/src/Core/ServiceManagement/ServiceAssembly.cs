// The service assemblies of the parts stand in this one library: it carries the mark the service library
// creator looks for before it reads the [Service] classes of an assembly.
[assembly: Torrovio.RaltaRix.ServiceAssembly]
