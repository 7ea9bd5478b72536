/*
 * Converts a ToolboxItem into a plain, serializer-friendly snapshot and back. The constructor
 * captures type and assembly names, bitmaps as BMP bytes, and filters as "FilterString:FilterType"
 * strings. It also captures the "MemberInfos" and "RequiredReferences" entries of the item's
 * property bag. GetToolboxItem reverses this: it loads the component assembly and creates the
 * ToolboxItem class by its stored name. It then restores the fields, re-resolves each member
 * through reflection by name and type, and writes the two property-bag entries back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Drawing.Imaging;
using System.ComponentModel.Design;
using RaltaRix.Utils.Extensions;
using System.Diagnostics;

namespace RaltaRix.Design
{
    [DebuggerDisplay("{TypeName,nq}")]
    public class SerializableToolboxItem
    {
        #region Constructors
        public SerializableToolboxItem()
        {
        }

        public SerializableToolboxItem(ToolboxItem toolboxItem)
        {
            if (toolboxItem == null)
                throw new ArgumentNullException(nameof(toolboxItem));

            // The runtime type is stored, so a class derived from ToolboxItem is recreated as that
            // class and not as a plain ToolboxItem.
            ToolboxItemTypeName = toolboxItem.GetType().AssemblyQualifiedName;
            AssemblyName = toolboxItem.AssemblyName?.FullName;
            TypeName = toolboxItem.TypeName;
            DependentAssemblies = toolboxItem.DependentAssemblies?.Select(a => a.FullName).ToArray();
            Bitmap = toolboxItem.Bitmap != null ? BitmapToArray(toolboxItem.Bitmap) : null;
            OriginalBitmap = toolboxItem.OriginalBitmap != null ? BitmapToArray(toolboxItem.OriginalBitmap) : null;
            
            Company = toolboxItem.Company;
            Description = toolboxItem.Description;
            DisplayName = toolboxItem.DisplayName;

            if (toolboxItem.Filter != null)
            {
                // For example, a filter with FilterString "Sample" and FilterType Require is
                // stored as "Sample:Require", which GetToolboxItem splits again on ':'.
                Filter = toolboxItem.Filter.Cast<ToolboxItemFilterAttribute>().Select(f => $"{f.FilterString}:{f.FilterType}").ToList();
            }

            IsTransient = toolboxItem.IsTransient;

            // Only an array of MemberInfo is taken; members other than methods, properties and
            // events are dropped from it.
            var memberInfos = toolboxItem.Properties["MemberInfos"] as MemberInfo[];
            if(memberInfos != null)
            {
                MemberInfos = new List<SerializableMemberInfo>(
                    memberInfos.Where(m => m.MemberType == MemberTypes.Method || m.MemberType == MemberTypes.Property || m.MemberType == MemberTypes.Event)
                               .Select(m => new SerializableMemberInfo(m))
                               );
            }
            
            // If the entry is missing or is not a string sequence, the default empty sequence is
            // kept.
            if (toolboxItem.Properties["RequiredReferences"] is IEnumerable<string> requiredReferences)
                RequiredReferences = requiredReferences;
        }
        #endregion

        #region Properties
        public string ToolboxItemTypeName { get; set; }
        public string AssemblyName { get; set; }
        public string TypeName { get; set; }
        public string[] DependentAssemblies { get; set; }
        public byte[] Bitmap { get; set; }
        public byte[] OriginalBitmap { get; set; }
        public string Company { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public List<string> Filter { get; set; }
        public bool IsTransient { get; set; }

        public List<SerializableMemberInfo> MemberInfos { get; set; }
        public IEnumerable<string> RequiredReferences { get; set; } = Enumerable.Empty<string>();
        #endregion

        public virtual ToolboxItem GetToolboxItem()
        {
            // Without a stored ToolboxItem type name, nothing can be created and null is returned.
            if (string.IsNullOrWhiteSpace(ToolboxItemTypeName))
                return null;

            // The component type is resolved only when an assembly name was stored. Assembly.Load
            // throws if that assembly cannot be found, and GetType returns null if TypeName is not
            // in it.
            Type type = string.IsNullOrWhiteSpace(AssemblyName) ? null : Assembly.Load(AssemblyName).GetType(TypeName);

            // With a resolved component type, the ToolboxItem(Type) constructor is used; otherwise
            // the parameterless one is used. Either result is null if the created object is not a
            // ToolboxItem.
            var toolboxItem = type != null ? Activator.CreateInstance(Type.GetType(ToolboxItemTypeName), type) as ToolboxItem
                : Activator.CreateInstance(Type.GetType(ToolboxItemTypeName)) as ToolboxItem;

            if (type != null)
            {
                // Values that the type-based constructor derived are overwritten with the stored
                // ones here, including null bitmaps.
                toolboxItem.AssemblyName = new AssemblyName(AssemblyName);
                if (DependentAssemblies != null)
                    toolboxItem.DependentAssemblies = DependentAssemblies.Select(a => new AssemblyName(a)).ToArray();
                toolboxItem.Bitmap = ArrayToBitmap(Bitmap);
                toolboxItem.OriginalBitmap = ArrayToBitmap(OriginalBitmap);
            }

            toolboxItem.TypeName = TypeName;
            toolboxItem.Company = Company;
            toolboxItem.Description = Description;
            toolboxItem.DisplayName = DisplayName;
            // For example, "Sample:Require" becomes a Require filter, "Sample" uses the
            // single-argument constructor, and an empty entry becomes a null element. Enum.Parse
            // throws on an unknown filter type name.
            toolboxItem.Filter = (Filter ?? new List<string>()).Select(f =>
            {
                if (string.IsNullOrEmpty(f))
                    return null;

                var splitIndex = f.Split(':');
                if (splitIndex.Length == 1)
                    return new ToolboxItemFilterAttribute(f);

                return new ToolboxItemFilterAttribute(splitIndex[0], (ToolboxItemFilterType)Enum.Parse(typeof(ToolboxItemFilterType), splitIndex[1]));
            }).ToArray();
            toolboxItem.IsTransient = IsTransient;

            List<MemberInfo> memberInfos = null;
            if (MemberInfos != null)
            {
                memberInfos = new List<MemberInfo>();
                MemberInfos.Select(m =>
                {
                    // Each stored member is looked up again on its declaring type; a member with
                    // no match yields null.
                    var returnType = Type.GetType(m.ReturnType);
                    var declaringType = Type.GetType(m.DeclaringType);

                    switch (m.MemberType)
                    {
                        case MemberTypes.Method:
                            // A method matches only on name, return type, parameter count and
                            // parameter types in order. Parameter types are resolved with
                            // throwOnError false, so one that cannot be loaded becomes null and
                            // fails the match. GetMethods without flags sees public members only.
                            var method = declaringType.GetMethods().FirstOrDefault(dm => dm.Name == m.Name && dm.ReturnType == returnType
                               && dm.GetParameters().Length == m.Parameters.Count && dm.GetParameters().Select(p => p.ParameterType).SequenceEqual(m.Parameters.Select(p => Type.GetType(p.ParameterType, false))));
                            return (MemberInfo)method;
                        case MemberTypes.Property:
                            var propertyType = Type.GetType(m.ReturnType);
                            // Properties match on name and property type among the declaring
                            // type's public properties.
                            return declaringType.GetProperties().Cast<PropertyInfo>().Where(dp => dp.Name == m.Name && dp.PropertyType == propertyType).FirstOrDefault();
                        case MemberTypes.Event:
                            var eventReturnType = Type.GetType(m.ReturnType);
                            // Events match when the stored name equals an accessor's name, or when
                            // the accessor is "add_"/"remove_" plus that name. For example,
                            // "Click" matches an event whose adder is add_Click. The stored
                            // handler type is not used in the match.
                            var eventInfo = declaringType.GetEvents().Cast<EventInfo>().Where(e => {
                                var addName = e.GetAddMethod()?.Name;
                                var removeName = e.GetRemoveMethod()?.Name;
                                return addName == m.Name || addName == "add_" + m.Name || removeName == m.Name || removeName == "remove_" + m.Name;
                            }).FirstOrDefault();
                            return eventInfo;
                        default:
                            return null;
                    }
                }).ForEach(m => memberInfos.Add(m));

                // It is written back as an array, the same form the constructor reads from the
                // property bag.
                toolboxItem.Properties["MemberInfos"] = memberInfos.ToArray();
            }

            // This entry is always written, as the empty default unless the property was set.
            toolboxItem.Properties["RequiredReferences"] = RequiredReferences;

            return toolboxItem;
        }

        public void AddProperty(string propertyName, object propertyValue)
        {
            Properties.Add(propertyName, propertyValue);
        }

        private byte[] BitmapToArray(Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                // BMP is used so that ArrayToBitmap can read the bytes back with the Bitmap stream
                // constructor.
                bitmap.Save(stream, ImageFormat.Bmp);
                return stream.ToArray();
            }
        }

        private Bitmap ArrayToBitmap(byte[] data)
        {
            if (data == null)
                return null;

            // The stream must stay open for the lifetime of the bitmap.
            return new Bitmap(new MemoryStream(data));
        }

        /// <summary>
        /// AddProperty fills this dictionary; it is separate from the ToolboxItem's own Properties
        /// bag.
        /// </summary>
        public Dictionary<string, object> Properties { get; private set; } = new Dictionary<string, object>();
    }
}
