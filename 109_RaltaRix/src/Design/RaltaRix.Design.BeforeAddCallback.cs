using System.ComponentModel;

namespace RaltaRix.Design;

/// <summary>
///  Represents a method that is invoked on the UI thread for users to configure
/// 	the component.
/// </summary>
/// <param name="component">the component about to be added to the host.</param>
public delegate void BeforeAddCallback(IComponent component, object[] callbackInfo);
