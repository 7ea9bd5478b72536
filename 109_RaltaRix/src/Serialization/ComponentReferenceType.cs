/*
 * Declares two enumerations for serialization; they hold no logic.
 */
using System.ComponentModel.Design.Serialization;
using System.Xml.Serialization;
using RaltaRix.Design;
using RaltaRix.Serialization.CodeDom;
using RaltaRix.TypeManagement;
using VeracodeAttributes;

namespace RaltaRix.Serialization
{
    #region ComponentReferenceType

    /// <summary>
    /// Any, being zero, is the default value.
    /// </summary>
    public enum ComponentReferenceType { Any, Property, ListItem }

    #endregion

    #region EncryptionMethod

    /// <summary>
    /// Byte-backed: None is zero and DES is three.
    /// </summary>
    public enum EncryptionMethod : byte { None, Simple, Aes, DES }

    #endregion
}
