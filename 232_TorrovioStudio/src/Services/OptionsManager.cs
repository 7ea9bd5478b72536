using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// The options pages of the studio: the controls of the library marked with <see cref="OptionsAttribute"/>, each
    /// listed under its display name (its <see cref="DisplayNameAttribute"/>, else its type's name). A page is made
    /// by the container; its values may be kept when its view model (or the page itself) reports no errors.
    /// </summary>
    [Service(typeof(IOptionsManager), ServiceType.Singleton, SupportedContainers.Studio)]
    public class OptionsManager : IOptionsManager
    {
        private readonly IDIProvider mDIProvider;

        public OptionsManager(IDIProvider diProvider)
        {
            mDIProvider = diProvider;
        }

        public IDictionary<Type, string> GetAllOptions()
        {
            return GetOptionsTypes(typeof(OptionsManager).Assembly)
                .ToDictionary(t => t, t => t.GetCustomAttribute<DisplayNameAttribute>(false)?.DisplayName ?? t.Name);
        }

        public IOptionsControl GetContentControl(Type optionsType)
        {
            if (optionsType == null)
            {
                throw new ArgumentNullException(nameof(optionsType));
            }

            return mDIProvider.GetInstance(optionsType) as IOptionsControl;
        }

        public bool ValidateOption(IOptionsControl optionsControl)
        {
            var values = (optionsControl as FrameworkElement)?.DataContext ?? optionsControl;
            return !(values is INotifyDataErrorInfo errors && errors.HasErrors);
        }

        // The library also holds types that cannot be loaded here: those are skipped.
        private static IEnumerable<Type> GetOptionsTypes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }

            return types.Where(t => t.IsClass && !t.IsAbstract && typeof(IOptionsControl).IsAssignableFrom(t) && t.GetCustomAttribute<OptionsAttribute>(false) != null);
        }
    }
}
