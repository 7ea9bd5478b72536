/*
 * Forwards every load and save to a persistor obtained fresh from the factory on each call,
 * passing arguments through unchanged. When the factory yields no persistor, loads return null,
 * default or false and saves return false, so argument checks and file handling happen only in the
 * persistor.
 */
using System;

namespace Torrovio.Shared.Persistence
{
    public class PersistenceService : IPersistenceService
    {
        private readonly IPersistorFactory mFactory;

        public PersistenceService(IPersistorFactory factory)
        {
            // Only the factory is checked here; the persistors it produces are checked on each
            // call.
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            mFactory = factory;
        }

        public string Load(string fileName)
        {
            // No persistor is cached, so each call works with whatever the factory builds at that
            // moment.
            var persistor = mFactory.CreatePersistor();

            return persistor == null ? null : persistor.Load(fileName);
        }

        public bool Load(string fileName, Type type, out object instance)
        {
            var persistor = mFactory.CreatePersistor();

            if (persistor == null)
            {
                // The out parameter must be assigned on every path, hence the explicit null.
                instance = null;
                return false;
            }

            return persistor.Load(fileName, type, out instance);
        }

        public T Load<T>(string fileName)
        {
            var persistor = mFactory.CreatePersistor();
            return persistor == null ? default(T) : persistor.Load<T>(fileName);
        }

        public T Load<T>(string fileName, string name)
        {
            var persistor = mFactory.CreatePersistor();
            return persistor == null ? default(T) : persistor.Load<T>(fileName, name);
        }

        public string LoadContent(string fileName, string name)
        {
            var persistor = mFactory.CreatePersistor();
            return persistor == null ? null : persistor.LoadContent(fileName, name);
        }

        public bool Save(string fileName, object instance)
        {
            var persistor = mFactory.CreatePersistor();
            // The && short-circuits, so a missing persistor gives false without attempting the
            // save.
            return persistor != null && persistor.Save(fileName, instance);
        }

        public bool Save(string fileName, object instance, string name)
        {
            var persistor = mFactory.CreatePersistor();
            return persistor != null && persistor.Save(fileName, instance, name);
        }

        public bool Save(string fileName, string content)
        {
            var persistor = mFactory.CreatePersistor();
            return persistor != null && persistor.Save(fileName, content);
        }
    }
}
