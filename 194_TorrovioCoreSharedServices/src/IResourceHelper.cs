/*
 * Holds named resource values behind a ResourceModel: Initialize loads from a contents string,
 * Add, Delete and Clear edit entries, and Get reads them, with Get<T> returning them typed.
 */
using System.Windows;
using Torrovio.Core.Shared.Models;

namespace Torrovio.Core.Shared.Services
{
    public interface IResourceHelper
    {
        ResourceModel Model { get; }
        void Initialize(string contents);
        void Add(string resourceName, object resourceValue);
        bool Delete(string resourceName);
        void Clear();
        object Get(string resourceName);
        T Get<T>(string resourceName);
    }
}
