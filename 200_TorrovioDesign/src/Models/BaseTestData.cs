/*
 * Test data for a call: one entry for the return value and a parameter list that can be filled but
 * not replaced.
 */
using System.Collections.Generic;

using Torrovio.Design;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Design.Models
{
	public class BaseTestData : BindableBase
	{
		public ParamTestData ReturnTestData { get; set; }

		public List<ParamTestData> ParamTestDataEntries { get; } = new List<ParamTestData>();
	}
}
