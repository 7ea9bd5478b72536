/*
 * Tells component-change listeners that a component was matched or unmatched during playback. It
 * does this by raising a global component-changed notification with a made-up property descriptor
 * and old and new values 0 and 1.
 */
namespace Torrovio.Studio.Debugging.Services.Playback
{
    using System;
    using System.ComponentModel;
    using Torrovio.RaltaRix;
    using Torrovio.RaltaRix.Design;

    [Service(typeof(IPlaybackMatchingService))]
    public class PlaybackMatchingService : IPlaybackMatchingService
    {
        private readonly IGlobalComponentChangeService mGlobalComponentChangeService;

        public PlaybackMatchingService(IGlobalComponentChangeService globalComponentChangeService)
        {
            mGlobalComponentChangeService = globalComponentChangeService;
        }

        public void Matched(IComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }

            // The descriptor is built for the name "_Match_" with type int. UnMatched differs only
            // in its name, "_UnMatch_", and its type, object.
            var property = TypeDescriptor.CreateProperty(component.GetType(), "_Match_", typeof(int));

            // raise component changed event so that all part items will be updated
            mGlobalComponentChangeService.OnComponentChanged(component, property, 0, 1);
        }

        public void UnMatched(IComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }

            var property = TypeDescriptor.CreateProperty(component.GetType(), "_UnMatch_", typeof(object));

            // raise component changed event so that all part items will be updated
            mGlobalComponentChangeService.OnComponentChanged(component, property, 0, 1);
        }
    }
}
