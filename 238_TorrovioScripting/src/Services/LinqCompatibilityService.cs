/*
 * Decides whether a runtime type can be treated as a typed IEnumerable<T> for LINQ, and converts
 * objects that cannot. Arrays count as natively compatible. So does any IEnumerable that is
 * generic or implements IEnumerable<T>; its item type comes from the array element or that
 * interface. Older non-generic collections in a fixed table get their item type from the table.
 * ConvertToLinqCompatibleObject copies the items of such collections into a new List<T> of that
 * type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using RaltaRix.Design;
using Torrovio.RaltaRix;

namespace Torrovio.Scripting.Services
{
    /// <summary>
    /// Converts types to be compatible with Linq
    /// </summary>
    [RaltaRix.Service(typeof(ILinqCompatibilityService), RaltaRix.ServiceType.Singleton, SupportedContainers.All)]
    public class LinqCompatibilityService : ILinqCompatibilityService
    {
        /// <summary>
        /// Keys are matched against the exact runtime type, so a subclass of a listed collection is
        /// not found. Example: DataRowCollection maps to DataRow, so its rows are copied into a
        /// List&lt;DataRow&gt;.
        /// </summary>
        private static readonly Dictionary<Type, Type> mTypeConversionDictionary = new Dictionary<Type, Type>
        {
            {typeof(System.Collections.Specialized.StringCollection), typeof(string)},
            {typeof(DataColumnCollection), typeof(DataColumn)},
            {typeof(DataRowCollection), typeof(DataRow)},
            {typeof(ListView.ListViewItemCollection), typeof(ListViewItem)},
            {typeof(ListView.SelectedListViewItemCollection), typeof(ListViewItem)},
            {typeof(System.ComponentModel.ComponentCollection), typeof(System.ComponentModel.IComponent)},
            {typeof(CloneCollection), typeof(System.ComponentModel.IComponent)},
            {typeof(CheckedListBox.ObjectCollection), typeof(object)},
            {typeof(ComboBox.ObjectCollection), typeof(object)},
            {typeof(DataGridViewComboBoxCell.ObjectCollection), typeof(object)},
            {typeof(ListBox.ObjectCollection), typeof(object)},
            {typeof(Form.ControlCollection), typeof(Control)},
            {typeof(Control.ControlCollection), typeof(Control)}
        };

        /// <summary>
        /// Given a type, determine if it is Linq compatible
        /// </summary>
        /// <param name="type">The type to evaluate</param>
        /// <param name="enumerableType">If this is compatible, the type that is expected to be passed to Linq</param>
        /// <param name="itemType">If this is compatible, the type of the items within the collection</param>
        /// <returns>Whether or not the type is compatible with Linq</returns>
        public bool IsLinqCompatible(Type type, out Type enumerableType, out Type itemType)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            // Both outputs stay null whenever the method returns false.
            enumerableType = null;
            itemType = null;

            //  Special case - Strings.
            if (type == typeof(string))
            {
                // String implements IEnumerable<char>, so without this case it would be reported
                // as a collection of char.
                return false;
            }

            itemType = GetListItemType(type);
            if (itemType == null)
            {
                return false;
            }

            var enumerableTypeDef = typeof(IEnumerable<>);
            // Example: List<int> yields itemType int and enumerableType IEnumerable<int>.
            enumerableType = enumerableTypeDef.MakeGenericType (itemType);
            
            return true;
        }

        /// <summary>
        /// Given a type, determine the type of item contained within the list or collection.
        /// </summary>
        /// <param name="type">The list or collection type to determine the item type.</param>
        /// <returns>The type of the item contained within the list or collection.</returns>
        public Type GetListItemType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            Type itemType = null;
            if (IsNativelyCompatible(type))
            {
                // Arrays give their element type. Otherwise the IEnumerable<T> interface is used,
                // and failing that the first generic argument. Example: Dictionary<string, int>
                // yields KeyValuePair<string, int> through its interface.
                itemType = type.IsArray ? type.GetElementType() : (GetGenericEnumerableItemType(type) ?? type.GenericTypeArguments[0]);
            }

            if (itemType == null)
            {
                //  It isn't natively compatible - see if we can find something in our list of special mappings.
                mTypeConversionDictionary.TryGetValue(type, out itemType);
            }

            return itemType;
        }


        /// <summary>
        /// Converts an object into something that's Linq compatible.
        /// </summary>
        /// <param name="obj">Object to convert</param>
        /// <returns>Object that's Linq compatible</returns>
        public object ConvertToLinqCompatibleObject(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            //  Short-circuit allowing LINQ to access it natively.
            if (IsNativelyCompatible(obj.GetType()))
            {
                return obj;
            }

            // Table conversion enumerates through ICollection, so objects that are not ICollection
            // are rejected.
            var coll = obj as ICollection;
            if (coll == null)
            {
                // ThrowIncompatibleType always throws, so execution never continues with a null
                // collection.
                ThrowIncompatibleType(obj.GetType());
            }
            
            IEnumerable convertedCollection;
            if (!TryConvertCollection(coll, out convertedCollection))
            {
                ThrowIncompatibleType(obj.GetType());
            }

            // A List<T> snapshot; later changes to the source collection are not reflected.
            return convertedCollection;
        }

        private void ThrowIncompatibleType(Type type)
        {
            throw new ApplicationException("Incompatible LINQ type: " + type.FullName);
        }

        private bool IsNativelyCompatible(Type type)
        {
            if (type.IsArray)
            {
                return true;
            }

            // Being generic is enough on its own. For example, a generic class that implements
            // only non-generic IEnumerable still counts as compatible.
            return (typeof (IEnumerable).IsAssignableFrom(type) && 
                    (type.IsGenericType || GetGenericEnumerableItemType(type) != null));
        }

        private static Type GetGenericEnumerableItemType(Type type)
        {
            // Covers a type that is IEnumerable<T> itself, since GetInterfaces on that interface
            // does not list it.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                return type.GenericTypeArguments[0];
            }

            // The first IEnumerable<T> found among the interfaces decides the item type when a
            // type implements more than one.
            foreach (var i in type.GetInterfaces())
            {
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    return i.GenericTypeArguments[0];
                }
            }

            return null;
        }

        private bool TryConvertCollection(ICollection collection, out IEnumerable convertedCollection)
        {
            Type type;
            if (!mTypeConversionDictionary.TryGetValue(collection.GetType(), out type))
            {
                convertedCollection = null;
                return false;
            }

            // Example: StringCollection maps to string, creating a List<string>.
            var listType = typeof(List<>).MakeGenericType(type);
            var newColl = (IList)Activator.CreateInstance(listType);
            foreach(var c in collection)
            {
                // Items go through the non-generic IList.Add, which throws ArgumentException if an
                // item is not of the list's item type. For object item types, every item fits.
                newColl.Add(c);
            }

            convertedCollection = newColl;
            return true;
        }
    }
}
