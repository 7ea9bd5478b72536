/*
 * Reads values out of an analysis model's RequestedPropertyValues dictionary and converts them to
 * the caller's type through the injected conversion service. It also reports the runtime type of
 * an object. Both methods reject null or empty input with ArgumentNullException.
 */
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.ProjectAnalysis.Models;
using System;

namespace Torrovio.ProjectAnalysis.Services
{
	[Service(typeof(IAnalysisHelper))]
	public class AnalysisHelper : IAnalysisHelper
	{
		private readonly ITypeConversionService mConversionService;

		public AnalysisHelper(ITypeConversionService conversionService)
		{
			this.mConversionService = conversionService;
		}

		/// <inheritdoc />
		public T GetPropertyValue<T>(BaseAnalysisModel model, string propertyName)
		{
			if (model is null)
			{
				throw new ArgumentNullException(nameof(model));
			}

			if (string.IsNullOrEmpty(propertyName))
			{
				throw new ArgumentNullException(nameof(propertyName));
			}

			// A missing key returns default(T), such as null for a reference type or 0 for int,
			// instead of throwing. A found value goes through ConvertTo and is then cast to T.
			return model.RequestedPropertyValues.TryGetValue(propertyName, out var value) ?
				(T)this.mConversionService.ConvertTo(value, typeof(T)) :
				default;
		}

		/// <inheritdoc />
		public Type GetObjectType(object obj)
		{
			if (obj is null)
			{
				throw new ArgumentNullException(nameof(obj));
			}

			return obj.GetType();
		}
	}
}
