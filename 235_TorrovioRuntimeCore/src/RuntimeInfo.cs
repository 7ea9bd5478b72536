/*
 * Holds a project path with its deployment and runtime versions.
 */
using System;

namespace Torrovio.Runtime.Core;

public class RuntimeInfo
{
	public string ProjectPath { get; set; }

	public Version DeploymentVersion { get; set; }

	public Version RuntimeVersion { get; set; }
}
