/*
 * Reads typed property values from analysis models and resolves the type of an object.
 */
using System;
using RaltaRix;
using Torrovio.ProjectAnalysis.Models;

namespace Torrovio.ProjectAnalysis.Services
{
    public interface IAnalysisHelper
    {
        T GetPropertyValue<T>(BaseAnalysisModel model, string propertyName);

        Type GetObjectType(object obj);
    }
}
