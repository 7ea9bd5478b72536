/*
 * Declares loading template item models for one TemplateItemType, with a TemplatesChanged event.
 */
using System;
using System.Collections.Generic;
using Torrovio.Design.Models;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Design.Services;

public interface ISelectTemplateModelLoaderService
{
    event EventHandler TemplatesChanged;
    IEnumerable<SelectTemplateItemModel> LoadModels(TemplateItemType templateItemType);
}
