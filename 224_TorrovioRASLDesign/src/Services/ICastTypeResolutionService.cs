namespace Torrovio.RASL.Design.Services;

using System;

/// <summary>
/// Service for resolving type names to System.Type objects, used during cast operations.
/// Handles short type names by searching common System namespaces, with caching for performance.
/// </summary>
public interface ICastTypeResolutionService {
	/// <summary>
	/// Resolves a type name to a System.Type object.
	/// First tries GetType. If that fails and the name has no dots (short name),
	/// searches common System namespaces (System.String, System.Text, etc.) and caches the result.
	/// </summary>
	/// <param name="castTypeName">The type name to resolve (may be short or fully qualified)</param>
	/// <returns>The resolved Type, or null if not found</returns>
	Type? ResolveCastType(string castTypeName);

	/// <summary>
	/// Gets the fully qualified name for a cast type name.
	/// This is the key used for caching and output annotation.
	/// </summary>
	/// <param name="castTypeName">The type name to qualify</param>
	/// <returns>The fully qualified name (e.g., "System.String" instead of "String")</returns>
	string ResolveCastTypeFullName(string castTypeName);
}
