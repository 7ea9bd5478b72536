using System.ComponentModel;

namespace RaltaRix.Design;

/// <summary>
///  Represents the method that will handle the create component for a class.
/// </summary>
/// <param name="type">type of component to create.</param>
/// <returns>component created.</returns>
public delegate IComponent CreateComponentCallback(System.Type type, object[] callbackInfo);
