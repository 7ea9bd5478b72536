/*
 * Holds a dependency's required id and optional path; a null or empty id throws
 * ArgumentNullException at construction.
 */
using System;

namespace Torrovio.Design.Services
{
    public class DependencyInfo 
    {
        public DependencyInfo(string id, string path = null)
        {
            if (String.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            Id = id;
            Path = path;
        }

        public string Id { get; }

        public string Path { get; }
    }
}
