using RaltaRix.TypeManagement;

namespace RaltaRix.Design;

/// <summary>
/// Represents the method that will handle the AssemblyTypesModified event.
/// </summary>
public delegate void AssemblyTypesModifedDelegate(object sender, AssemblyTypesModifedEventArgs args);
