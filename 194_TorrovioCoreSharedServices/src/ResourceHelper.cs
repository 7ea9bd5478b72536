/*
 * Stores named resources in a ResourceModel that is built from serialized text and guarded by a
 * lock. Initialize must run first; every other member throws ApplicationException until it has.
 * Byte arrays are kept as Base64 strings, and the generic Get turns stored values back into the
 * requested type, falling back to the serializer.
 */
using System;
using Torrovio.Core.Shared.Models;
using Torrovio.Shared;

namespace Torrovio.Core.Shared.Services
{
    [Registration(RegistrationType.Transient)]
    public class ResourceHelper : IResourceHelper
    {
        public ResourceHelper(ISerializerService serializerService)
        {
            mSerializerService = serializerService;
        }

        private readonly ISerializerService mSerializerService;
        private bool mInitialized = false;
        private readonly object mLock = new object();

        public ResourceModel Model { get; private set; }

        /// <summary>
        /// Ensure that you call this first passing the contents of the resource file.
        /// </summary>
        /// <param name="contents"></param>
        public void Initialize(string contents)
        {
            // Once initialized, later calls are ignored, so new contents never replace the model.
            if (mInitialized == true)
            {
                return;
            }

            lock (mLock)
            {
                // Empty or null contents, or a deserialization that yields null, leave an empty
                // model instead of a null one.
                if (!string.IsNullOrEmpty(contents))
                {
                    Model = mSerializerService.Deserialize<ResourceModel>(contents);
                }

                if (Model == null)
                {
                    Model = new ResourceModel();
                }

                mInitialized = true;
            }
        }

        public void Add(string resourceName, object resourceValue)
        {
            if (String.IsNullOrEmpty(resourceName))
            {
                throw new ArgumentNullException("resourceName");
            }

            VerifyInitialized();

            lock (mLock)
            {
                // An existing entry is removed first, so Add replaces and never duplicates a name.
                if (Model.Contains(resourceName))
                {
                    Model.Delete(resourceName);
                }

                // A null value therefore only deletes the entry.
                if (resourceValue == null)
                {
                    return;
                }

                if (resourceValue.GetType() == typeof(System.Byte[]))
                {
                    // Bytes are stored as Base64 text: {1, 2, 3} becomes "AQID".
                    Model.Add(resourceName, BinaryToString((byte[])Convert.ChangeType(resourceValue, typeof(System.Byte[]))));
                }
                else
                {
                    Model.Add(resourceName, resourceValue);
                }
            }
        }

        public bool Delete(string resourceName)
        {
            if (String.IsNullOrEmpty(resourceName))
            {
                throw new ArgumentNullException("resourceName");
            }

            VerifyInitialized();

            lock (mLock)
            {
                // Returns false for a missing name instead of throwing, so callers can tell
                // whether anything was removed.
                if (!Model.Contains(resourceName))
                {
                    return false;
                }

                Model.Delete(resourceName);
                return true;
            }
        }

        public void Clear()
        {
            VerifyInitialized();

            lock (mLock)
            {
                Model.Clear();
            }
        }

        public object Get(string resourceName)
        {
            if (String.IsNullOrEmpty(resourceName))
            {
                throw new ArgumentNullException("resourceName");
            }

            VerifyInitialized();

            lock (mLock)
            {
                // A missing name yields null, which Get<T> turns into default(T).
                return Model.Contains(resourceName) ? Model.Get(resourceName) : null;
            }
        }

        public T Get<T>(string resourceName)
        {
            if (String.IsNullOrEmpty(resourceName))
            {
                throw new ArgumentNullException("resourceName");
            }

            VerifyInitialized();

            // The lock is held only while reading the value; the conversion below happens outside
            // it.
            object value = Get(resourceName);

            if (value == null)
            {
                return default(T);
            }

            if (typeof(T) == typeof(byte[]))
            {
                // Byte arrays are decoded from their Base64 text, so "AQID" gives {1, 2, 3}; text
                // that is not valid Base64 throws FormatException.
                value = StringToBinary(value.ToString());
            }
            else
            {
                if (typeof(T) == typeof(string))
                {
                    value = value.ToString();
                }
            }

            // A value that is already of the requested type is cast directly, e.g. a stored int
            // read as int.
            if (value is T)
            {
                return (T)value;
            }

            // Any other value is serialized text that the serializer turns into T.
            return mSerializerService.Deserialize<T>(value.ToString());
        }

        private void VerifyInitialized()
        {
            if (mInitialized == false)
            {
                throw new ApplicationException("Resource helper must be initialized first.");
            }
        }

        private string BinaryToString(byte[] value)
        {
            return Convert.ToBase64String(value);
        }

        private byte[] StringToBinary(string value)
        {
            if (value == string.Empty)
            {
                return new byte[] { };
            }

            return Convert.FromBase64String(value);
        }
    }
}
