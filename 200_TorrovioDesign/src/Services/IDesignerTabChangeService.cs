/*
 * Declares only an ActiveTabChanged event, raised with ActiveTabChangedArgs.
 */
using System;

namespace Torrovio.Design.Services;

public interface IDesignerTabChangeService
{
    event EventHandler<ActiveTabChangedArgs> ActiveTabChanged;
}
