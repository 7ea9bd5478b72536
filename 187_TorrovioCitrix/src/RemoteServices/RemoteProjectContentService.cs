/*
 * Gives a runtime process read access to project content by forwarding each query to the remote
 * IProjectContentService through one lazily created proxy. Answers are memoized in a shared
 * ConcurrentDictionary. Every method builds a cache key from a method-specific prefix plus its
 * arguments and returns the cached value on a hit. On a miss it calls the remote method of the
 * same name and reads any out values back from the argument array. Try-methods store only
 * successful results, while plain queries store whatever comes back. Entries are never refreshed;
 * only Dispose clears them, together with the proxy.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using RaltaRix.Design;
using Torrovio.Core.Services;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared.Remoting.Common;

namespace Torrovio.Citrix.RemoteServices
{
    public class RemoteProjectContentService : IRemoteProjectContentService
    {
        private readonly IRemoteServiceCreator mRemoteServiceCreator;
        private IProxyObject mProxy;
        /// <summary>
        /// Holds byte arrays, strings, bools and string sequences as object. Each read casts back
        /// to the type implied by its own key prefix, so prefixes must stay unique per result type.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> mRemoteContentCache = new ConcurrentDictionary<string, object>();

        public RemoteProjectContentService(IRemoteServiceCreator remoteServiceCreator)
        {
            mRemoteServiceCreator = remoteServiceCreator;
        }

        public bool TryGetContent(string relativePath, out byte[] data)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                throw new ArgumentNullException();
            }

            // The Bytes prefix keeps this result apart from the string overload for the same path.
            // For example, "TryGetContent_Bytes_a/b.xml" and "TryGetContent_String_a/b.xml" are
            // separate entries.
            var key = "TryGetContent_Bytes_" + relativePath;
            if (mRemoteContentCache.TryGetValue(key, out var value))
            {
                data = (byte[])value;
                // A hit always reports success, because only successful lookups are ever stored
                // under this key.
                return true;
            }

            var proxy = GetProxy();

            // The second slot is seeded with an empty array of the out parameter's type. After the
            // call the remote out value sits in args[1], which is read back below.
            object[] args = new object[] { relativePath, new byte[0] };

            var result = proxy.InvokeMethod(nameof(TryGetContent), args);
            
            data = (byte[])args[1];

            // Failures are not stored, so a missing path is queried again on every call. If two
            // threads miss at once, both query the remote side and TryAdd keeps the first stored
            // value.
            if ((bool)result)
                mRemoteContentCache.TryAdd(key, data);

            return (bool)result;
        }

        public bool TryGetContent(string relativePath, out string content)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                throw new ArgumentNullException();
            }

            var key = "TryGetContent_String_" + relativePath;
            if (mRemoteContentCache.TryGetValue(key, out var value))
            {
                content = (string)value;
                return true;
            }

            var proxy = GetProxy();

            // Uses the same out-parameter exchange as the byte overload, with an empty string
            // seeding the slot.
            object[] args = new object[] { relativePath, string.Empty};

            var result = proxy.InvokeMethod(nameof(TryGetContent), args);

            content = (string)args[1];

            if ((bool)result)
                mRemoteContentCache.TryAdd(key, content);

            return (bool)result;
        }

        public bool TryGetContentById(string designCompId, out string content)
        {
            if (string.IsNullOrEmpty(designCompId))
            {
                throw new ArgumentNullException(nameof(designCompId));
            }

            // This goes beyond the string test: it rejects text that is non-empty yet yields an
            // empty ComponentIdentity.
            if (ComponentIdentity.IsNullOrEmpty(new ComponentIdentity(designCompId)))
            {
                throw new ArgumentNullException(nameof(designCompId));
            }

            var key = "TryGetContentById_" + designCompId;
            if (mRemoteContentCache.TryGetValue(key, out var value))
            {
                content = (string)value;
                return true;
            }

            var proxy = GetProxy();

            object[] args = new object[] { designCompId, string.Empty };

            var result = proxy.InvokeMethod(nameof(TryGetContentById), args);

            // The out value is taken from args[1] even on failure, so the caller sees whatever the
            // remote side left there.
            content = (string)args[1];

            if ((bool)result)
                mRemoteContentCache.TryAdd(key, content);

            return (bool)result;
        }

        public string GetContentById(string designCompId)
        {
            if (string.IsNullOrEmpty(designCompId))
            {
                throw new ArgumentNullException(nameof(designCompId));
            }

            var key = "GetContentById_" + designCompId;
            // A hit returns the stored value as is, which may be null if the remote side returned
            // null.
            if (mRemoteContentCache.TryGetValue(key, out var value))
            {
                return (string)value;
            }

            var proxy = GetProxy();

            object[] args = new object[] { designCompId};

            // Unlike the Try-methods, the reply is stored unconditionally, null included, so every
            // later call for this id skips the remote round trip.
            var content = (string)proxy.InvokeMethod(nameof(GetContentById), args);

            mRemoteContentCache.TryAdd(key, content);

            return content;
        }

        public bool TryGetAllRelativeFilePaths(out string fileList)
        {
            // The method name alone is the key because there are no inputs; the one stored list
            // serves all later calls until Dispose.
            var key = nameof(TryGetAllRelativeFilePaths);
            if (mRemoteContentCache.TryGetValue(key, out var value))
            {
                fileList = (string)value;
                return true;
            }

            var proxy = GetProxy();

            // The only argument is the out slot itself, so the value is read back from args[0]
            // rather than args[1].
            object[] args = new object[] { string.Empty};

            var result = proxy.InvokeMethod(nameof(TryGetAllRelativeFilePaths), args);

            fileList = (string)args[0];

            if ((bool)result)
                mRemoteContentCache.TryAdd(key, fileList);

            return (bool)result;
        }

        public bool TryGetFilePaths(out IEnumerable<string> files)
        {
            var key = nameof(TryGetFilePaths);
            if (mRemoteContentCache.TryGetValue(key, out var value))
            {
                files = (IEnumerable<string>)value;
                return true;
            }

            var proxy = GetProxy();

            // The slot is seeded with an empty string array so it has a sequence type; the remote
            // value replaces it and is cast back to IEnumerable<string>.
            object[] args = new object[] { new string[0] };

            var result = proxy.InvokeMethod(nameof(TryGetFilePaths), args);

            files = (IEnumerable<string>)args[0];

            if ((bool)result)
                mRemoteContentCache.TryAdd(key, files);

            return (bool)result;
        }

        public bool TryGetPathById(string designCompId, out string filePath)
        {
            if (string.IsNullOrEmpty(designCompId))
            {
                throw new ArgumentNullException(nameof(designCompId));
            }

            // Keyed by id only, so one cached path answers every later lookup for that component.
            var key = "TryGetPathById_" + designCompId;
            if (mRemoteContentCache.TryGetValue(key, out var value))
            {
                filePath = (string)value;
                return true;
            }

            var proxy = GetProxy();

            object[] args = new object[] { designCompId, string.Empty };

            var result = proxy.InvokeMethod(nameof(TryGetPathById), args);

            filePath = (string)args[1];

            if ((bool)result)
                mRemoteContentCache.TryAdd(key, filePath);

            return (bool)result;
        }

        public bool TryGetIdByPath(string filePath, out string designCompId)
        {
            // Reverse lookup from path to id is not offered through this remote service; every
            // call throws NotSupportedException.
            throw new NotSupportedException();
        }

        public bool IsDesignComponent(string fileId)
        {
            return IsDesignComponent(fileId, true);
        }

        public bool IsDesignComponent(string fileId, bool throwOnError)
        {
            if (string.IsNullOrEmpty(fileId))
            {
                throw new ArgumentNullException(nameof(fileId));
            }

            var key = "IsDesignComponent_" + fileId;
            if (mRemoteContentCache.TryGetValue(key, out var value))
            {
                return (bool)value;
            }

            var proxy = GetProxy();

            object[] args = new object[] { fileId };

            var result = proxy.InvokeMethod(nameof(IsDesignComponent), args);

            // Both true and false replies are stored, so a negative answer sticks just as a
            // positive one does.
            mRemoteContentCache.TryAdd(key, result);

            return (bool)result;
        }

        public IEnumerable<string> GetIdsInDirectory(string directory, bool includeSubdirectories)
        {
            if (string.IsNullOrEmpty(directory))
            {
                throw new ArgumentNullException(nameof(directory));
            }

            // Both arguments go into the key so each combination is stored separately. For
            // example, directory "Forms" with true gives "GetIdsInDirectory_Forms_True".
            var key = "GetIdsInDirectory_" + directory + "_" + includeSubdirectories;
            if (mRemoteContentCache.TryGetValue(key, out var value))
            {
                return (IEnumerable<string>)value;
            }

            var proxy = GetProxy();

            object[] args = new object[] { directory, includeSubdirectories };

            var result = proxy.InvokeMethod(nameof(GetIdsInDirectory), args);

            mRemoteContentCache.TryAdd(key, result);

            return (IEnumerable<string>)result;
        }

        public IEnumerable<string> GetFileIds(bool onlyDesignComps)
        {
            // Because bool formats as True or False, this produces exactly two keys:
            // "GetFileIds_True" and "GetFileIds_False".
            var key = $"{nameof(GetFileIds)}_{onlyDesignComps}";
            if (mRemoteContentCache.TryGetValue(key, out var value))
            {
                return (IEnumerable<string>)value;
            }

            var proxy = GetProxy();

            object[] args = new object[] { onlyDesignComps };

            var result = proxy.InvokeMethod(nameof(GetFileIds), args);

            mRemoteContentCache.TryAdd(key, result);

            return (IEnumerable<string>)result;
        }

        public bool Contains(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            var key = "Contains_" + id;
            if (mRemoteContentCache.TryGetValue(key, out var value))
            {
                return (bool)value;
            }

            var proxy = GetProxy();

            object[] args = new object[] { id };

            var result = proxy.InvokeMethod(nameof(Contains), args);

            // False is stored as well as true, so an id reported absent stays absent until
            // Dispose.
            mRemoteContentCache.TryAdd(key, result);

            return (bool)result;
        }

        public void Dispose()
        {
            if (mProxy != null)
            {
                mProxy.Dispose();
                mProxy = null;
            }

            // The cache is cleared after the proxy is dropped, so any later query starts from a
            // fresh proxy and refetches everything.
            mRemoteContentCache.Clear();
        }

        private IProxyObject GetProxy()
        {
            if (mProxy != null)
            {
                return mProxy;
            }

            // Get a proxy to the remote service
            mProxy = mRemoteServiceCreator.CreateRemoteServiceProxy(typeof(IProjectContentService));
            return mProxy;
        }
    }
}
