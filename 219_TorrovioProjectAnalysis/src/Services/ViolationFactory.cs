using System;
using System.ComponentModel;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;

namespace Torrovio.ProjectAnalysis.Services
{
	/// <summary>
	/// Creates the violations the analyzers report: name, description and severity come from the violation type
	/// of the code (as configured), the file is the workspace file of the component's design component, and the
	/// location names the component and holds its id and the block (part) within its automation.
	/// </summary>
	[Service(typeof(IViolationFactory))]
	public class ViolationFactory : IViolationFactory
	{
		private readonly IViolationTypeLoaderService mViolationTypeLoaderService;
		private readonly IWorkspaceIndexService mWorkspaceIndexService;
		private readonly IComponentDictionaryService mComponentDictionary;
		private readonly IComponentInfoService mComponentInfoService;

		public ViolationFactory(IViolationTypeLoaderService violationTypeLoaderService, IWorkspaceIndexService workspaceIndexService,
			IComponentDictionaryService componentDictionary, IComponentInfoService componentInfoService)
		{
			this.mViolationTypeLoaderService = violationTypeLoaderService;
			this.mWorkspaceIndexService = workspaceIndexService;
			this.mComponentDictionary = componentDictionary;
			this.mComponentInfoService = componentInfoService;
		}

		public Violation CreateViolation(string code, ComponentIdentity compId)
		{
			return this.CreateViolation(code, compId, -1, null);
		}

		public Violation CreateViolation(string code, ComponentIdentity compId, string description)
		{
			return this.CreateViolation(code, compId, -1, description);
		}

		public Violation CreateViolation(string code, ComponentIdentity compId, int partId)
		{
			return this.CreateViolation(code, compId, partId, null);
		}

		public Violation CreateViolation(string code, ComponentIdentity compId, int partId, string description)
		{
			if (ComponentIdentity.IsNullOrEmpty(compId))
			{
				throw new ArgumentNullException(nameof(compId));
			}

			var file = this.mWorkspaceIndexService.GetFileById(compId.ParentId.ToString());
			return this.Create(code, file?.Path, compId, partId, description);
		}

		public Violation CreateViolation(string code, string path, ComponentIdentity compId, string description)
		{
			if (ComponentIdentity.IsNullOrEmpty(compId))
			{
				throw new ArgumentNullException(nameof(compId));
			}

			return this.Create(code, path, compId, -1, description);
		}

		private Violation Create(string code, string path, ComponentIdentity compId, int partId, string description)
		{
			var violationType = this.mViolationTypeLoaderService.GetViolationType(code);

			// A component that is not loaded is named by its id.
			var locationText = this.mComponentDictionary.TryGet(compId, out IComponent component)
				? this.mComponentInfoService.GetName(component)
				: compId.ToString();

			return new Violation
			{
				Code = code,
				Severity = violationType.Severity,
				Name = violationType.Name,
				Description = string.IsNullOrEmpty(description) ? violationType.Description : description,
				File = path ?? string.Empty,
				LocationText = locationText,
				Location = new ViolationLocation { ComponentId = compId, PartId = partId }
			};
		}
	}
}
