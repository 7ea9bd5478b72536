/*
 * Enumerates the parameter kinds a credential query can use. Members take implicit values from
 * zero in declaration order, so reordering changes their numbers.
 */
namespace RaltaRix.Security
{
	/// <summary>
	/// Used internally by RaltaRix. The <see cref="AdapterFriendlyName"/> and <see cref="Workgroup"/> 
	/// type will leverage the application key and workgroup (App Session ID) parameters when querying
	/// credentials. The <see cref="Default"/> will use only the application key parameter.
	/// </summary>
	public enum CredentialParameterType
	{
		AdapterFriendlyName,
		Workgroup,
		RobotWorkgroup,
		Default,
		Multiple,
		Login
	}
}
