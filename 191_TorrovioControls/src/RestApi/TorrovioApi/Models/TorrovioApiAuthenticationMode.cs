/*
 * Authentication modes with values Basic 0, OAuth 1 and RobotManager 2.
 */
#nullable enable
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Controls.RestApi.TorrovioApi.Models;

public enum TorrovioApiAuthenticationMode
{
	Basic = 0,
	OAuth,
	RobotManager,
}
