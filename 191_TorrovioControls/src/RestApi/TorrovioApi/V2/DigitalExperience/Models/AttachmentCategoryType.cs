/*
 * A serializable enum with two values: File, which is 0, and Url, which is 1.
 */
using Torrovio.Core;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Controls.RestApi.TorrovioApi.V2.DigitalExperience.Models;

[SuppressMessage("Sonar", "S101", Justification = "Enum should match assessor naming")]
[Serializable]
public enum AttachmentCategoryType
{
	File,
	Url,
}
