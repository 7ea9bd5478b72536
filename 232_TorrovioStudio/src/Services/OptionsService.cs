/*
 * Any caller may raise OptionsChanged; the singleton registration makes every subscriber hear the
 * same event.
 */
using Torrovio.Core.Shared;
using Torrovio.Studio.Shared;
using System;

namespace Torrovio.Studio.Services
{
  [Registration(RegistrationType.Singleton)]
  public class OptionsService : IOptionsService, IOptionsEvents
  {
    public event EventHandler OptionsChanged;

    public void NotifyChanged()
    {
      OptionsChanged?.Invoke(this, new EventArgs());
    }

  }
}
