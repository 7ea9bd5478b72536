/*
 * Contract with the same members as IPersistenceService, for objects handed out by
 * IPersistorFactory. The Type-based Load reports success as a bool.
 */
using System;

namespace Torrovio.Shared
{
    public interface IPersistor
    {
        string Load(string fileName);
        bool Load(string fileName, Type type, out object instance);

        T Load<T>(string fileName);
        T Load<T>(string fileName, string name);

        string LoadContent(string fileName, string name);

        bool Save(string fileName, object instance);
        bool Save(string fileName, object instance, string name);

        bool Save(string fileName, string content);
    }
}
