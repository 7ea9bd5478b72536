/*
 * Declares one accessor that returns the CommonTypesModel.
 */
using Torrovio.Design.Models;

namespace Torrovio.Design.Services;

public interface ICommonTypesLoaderService
{
    CommonTypesModel GetModel();
}
