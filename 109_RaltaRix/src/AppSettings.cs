/*
 * Keeps a process-wide set of string settings in memory and persists them through the manifest
 * helper singleton under an AppSettings section. The static constructor loads the section once,
 * GetValue reads under the reader lock, and SetValue changes the collection and rewrites the whole
 * section while holding the writer lock. The reader/writer lock guards the collection, while
 * mHelperLock serialises use of the helper during load and save. A save writes one add element per
 * key with key and value attributes, the same shape LoadManifest reads back, and LoadManifest can
 * be called again later to reload.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Specialized;

using RaltaRix.Serialization;
using RaltaRix.Configuration;
using System.Threading;

namespace RaltaRix
{
	public static class AppSettings 
    {
        #region Class Variables
        /// <summary>
        /// Set by LoadManifest; SaveManifest uses it without a null check, which holds because the
        /// static constructor loads before any public member can run.
        /// </summary>
        private static ConfigManifestHelper mHelper;
        private static object mHelperLock = new object();
        private static NameValueCollection mAppSettings = new NameValueCollection();
        /// <summary>
        /// Guards mAppSettings; either acquire throws if the lock is not granted within the 5000 ms
        /// timeouts below, before the try blocks begin, so no lock is released that was never
        /// taken.
        /// </summary>
        private static ReaderWriterLock mLock = new ReaderWriterLock();

        private const string APP_SETTINGS_NODE = "AppSettings";
        private const string ADD_NODE = "add";
        private const string KEY_ATTRIBUTE = "key";
        private const string VALUE_ATTRIBUTE = "value";
        private const int READER_TIMEOUT = 5000;
        private const int WRITER_TIMEOUT = 5000;
        #endregion Class Variables


        #region Constructor
        /// <summary>
        /// A failure here surfaces as a TypeInitializationException, and the class then stays
        /// unusable for the rest of the process.
        /// </summary>
        static AppSettings()
        {
            try
            {
                LoadManifest();
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion Constructor


        #region Methods
        /// <summary>
        /// Reached only from SetValue while the writer lock is held, so the collection cannot
        /// change during the walk. For example, settings A=1 and B=2 become an AppSettings element
        /// with two add children, and the helper receives the whole section each time.
        /// </summary>
        private static void SaveManifest()
        {
            lock (mHelperLock)
            {
                XmlDocument xml = new XmlDocument();

                XmlNode appsettings = xml.CreateElement(APP_SETTINGS_NODE);
                foreach (string s in mAppSettings.Keys)
                {
                    XmlNode add = xml.CreateElement(ADD_NODE);
                    appsettings.AppendChild(add);

                    XmlAttribute att = xml.CreateAttribute(KEY_ATTRIBUTE);
                    att.Value = s;
                    add.Attributes.Append(att);

                    att = xml.CreateAttribute(VALUE_ATTRIBUTE);
                    // The indexer joins a key's values with commas, so a key that LoadManifest
                    // filled twice is saved as one add element with the joined value.
                    att.Value = mAppSettings[s];
                    add.Attributes.Append(att);
                }

                mHelper.Save(APP_SETTINGS_NODE, appsettings);
            }
        }
        #endregion Methods


        #region Static Functions
        /// <summary>
        /// Get the value for the key, or null if doesnt exist
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetValue(string key)
        {
            mLock.AcquireReaderLock(READER_TIMEOUT);
            try
            {
                return mAppSettings[key];
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }
        }


        /// <summary>
        /// Set the value for the specified key
        /// If the key already exits, its value is replace, else added
        /// </summary>
        /// <param name="key">The key of the setting</param>
        /// <param name="value">The value for the key</param>
        public static void SetValue(string key, string value)
        {
            mLock.AcquireWriterLock(WRITER_TIMEOUT);
            try
            {
                // The indexer set replaces every value of the key or adds it. If the save throws,
                // the in-memory change stays and the exception reaches the caller.
                mAppSettings[key] = value;
                SaveManifest();
            }
            finally
            {
                mLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Load previously saved settings
        /// </summary>
        public static void LoadManifest()
        {
            // The writer lock is always taken before mHelperLock, the same order SetValue follows
            // through SaveManifest, so the two paths cannot block each other in reverse.
            mLock.AcquireWriterLock(WRITER_TIMEOUT);
            try
            {
                lock (mHelperLock)
                {
                    mHelper = RaltaRix.Configuration.ConfigManifestHelper.GetSingleton();

                    // Clearing first makes a reload replace rather than merge, and a missing or
                    // childless section leaves no settings at all.
                    mAppSettings.Clear();

                    XPathNavigator node = mHelper.Load(APP_SETTINGS_NODE);
                    if ((node != null) && (node.HasChildren))
                    {
                        // Visits every sibling under the section; comment nodes are skipped and an
                        // entry lacking either attribute is dropped silently.
                        node.MoveToFirstChild();

                        do
                        {
                            if (node.NodeType != XPathNodeType.Comment)
                            {
                                String key = SerializationHelper.GetAttributeValue(node, KEY_ATTRIBUTE, null);
                                String val = SerializationHelper.GetAttributeValue(node, VALUE_ATTRIBUTE, null);
                                if ((key != null) && (val != null))
                                {
                                    // Add appends to an existing key instead of replacing it, so a
                                    // key repeated in the section holds both values.
                                    mAppSettings.Add(key, val);
                                }
                            }
                        }
                        while (node.MoveToNext());
                    }
                }
            }
            finally
            {
                mLock.ReleaseWriterLock();
            }
        }
        #endregion
    }
}
