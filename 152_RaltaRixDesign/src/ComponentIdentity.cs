using System;
using System.ComponentModel;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace RaltaRix.Design
{
	/// <summary>
	/// Identifies a component across design time and runtime. A design component (a project file)
	/// has a single id such as "Automation-4F7Q0K2M9ZB1XAC"; a component inside it has the unique id
	/// "designComponentId\componentId". The text is what is persisted, and two identities are equal
	/// when their texts are equal (ordinal). A dependency identity also carries the id of the project
	/// that holds it (<see cref="ProjectId"/>), which takes no part in equality or in the text.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ComponentIdentityConverter))]
	public partial class ComponentIdentity : IEquatable<ComponentIdentity>, IComparable<ComponentIdentity>, IComparable
	{
		/// <summary>
		/// Separates the design component id from the id of a component inside it.
		/// </summary>
		public const char Separator = '\\';

		private const string ID_CHARACTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
		private const int ID_LENGTH = 15;

		/// <summary>
		/// The identity of a component that has none. Its text is the empty string.
		/// </summary>
		public static readonly ComponentIdentity Empty = new ComponentIdentity(string.Empty);

		private static readonly RandomNumberGenerator sRandom = RandomNumberGenerator.Create();

		private readonly string mId;
		private readonly ComponentIdentity mProjectId;

		/// <summary>
		/// An empty identity: the serializer makes one before it reads a property's value into it (a type's extended
		/// metadata, such as an entry point's InstanceUniqueId).
		/// </summary>
		public ComponentIdentity() : this(string.Empty)
		{
		}

		/// <summary>
		/// Creates an identity from its persisted text. A null text gives an empty identity.
		/// </summary>
		public ComponentIdentity(string id)
		{
			mId = id ?? string.Empty;
		}

		/// <summary>
		/// Creates an identity of a component that lives in the project <paramref name="projectId"/>.
		/// A null or empty project id leaves <see cref="ProjectId"/> null.
		/// </summary>
		public ComponentIdentity(string projectId, string id) : this(id)
		{
			if (!string.IsNullOrEmpty(projectId))
			{
				mProjectId = new ComponentIdentity(projectId);
			}
		}

		/// <summary>
		/// Creates a copy of <paramref name="id"/>, project id included.
		/// </summary>
		public ComponentIdentity(ComponentIdentity id)
		{
			if (id == null)
			{
				throw new ArgumentNullException("id");
			}
			mId = id.mId;
			mProjectId = id.mProjectId;
		}

		/// <summary>
		/// The id of the project holding the component; null when none was given.
		/// </summary>
		public ComponentIdentity ProjectId
		{
			get { return mProjectId; }
		}

		/// <summary>
		/// The id of the design component: the part before the first '\'. An id without '\' is a
		/// design component id and is its own parent.
		/// </summary>
		public ComponentIdentity ParentId
		{
			get
			{
				int index = mId.IndexOf(Separator);
				return index == -1 ? this : new ComponentIdentity(mId.Substring(0, index));
			}
		}

		/// <summary>
		/// The id of the component inside its design component: the part after the first '\'.
		/// An id without '\' is a design component id and is its own child, so ParentId == ChildId
		/// tells a design component id from the id of a component inside one.
		/// </summary>
		public ComponentIdentity ChildId
		{
			get
			{
				int index = mId.IndexOf(Separator);
				return index == -1 ? this : new ComponentIdentity(mId.Substring(index + 1));
			}
		}

		/// <summary>
		/// A 64-bit hash of the id text (FNV-1a over its UTF-16 code units). It is the same in every
		/// process and on every run, so it can identify the component in stored statistics.
		/// </summary>
		public long ExtractHash
		{
			get
			{
				unchecked
				{
					ulong hash = 14695981039346656037UL;
					foreach (char ch in mId)
					{
						hash ^= (byte)ch;
						hash *= 1099511628211UL;
						hash ^= (byte)(ch >> 8);
						hash *= 1099511628211UL;
					}
					return (long)hash;
				}
			}
		}

		/// <summary>
		/// True if <paramref name="id"/> is null or its text is empty.
		/// </summary>
		public static bool IsNullOrEmpty(ComponentIdentity id)
		{
			return ((object)id == null) || id.mId.Length == 0;
		}

		/// <summary>
		/// Makes a new unique id for <paramref name="component"/>, named after its type.
		/// </summary>
		public static ComponentIdentity Generate(IComponent component)
		{
			if (component == null)
			{
				throw new ArgumentNullException("component");
			}
			return Generate(component.GetType().Name);
		}

		/// <summary>
		/// Makes a new unique id "prefix-XXXXXXXXXXXXXXX": the prefix, a '-', then 15 random
		/// characters out of A-Z and 0-9.
		/// </summary>
		public static ComponentIdentity Generate(string prefix)
		{
			if (prefix == null)
			{
				throw new ArgumentNullException("prefix");
			}

			byte[] random = new byte[ID_LENGTH];
			sRandom.GetBytes(random);
			StringBuilder id = new StringBuilder(prefix, prefix.Length + 1 + ID_LENGTH);
			id.Append('-');
			for (int i = 0; i < ID_LENGTH; i++)
			{
				id.Append(ID_CHARACTERS[random[i] % ID_CHARACTERS.Length]);
			}
			return new ComponentIdentity(id.ToString());
		}

		/// <summary>
		/// Splits a unique id at its first '\' into the design component id and the id of the
		/// component inside it. An id without '\' gives an empty <paramref name="designId"/> and
		/// itself as <paramref name="internalId"/>.
		/// </summary>
		public static void SplitId(ComponentIdentity id, out ComponentIdentity designId, out ComponentIdentity internalId)
		{
			if (id == null)
			{
				throw new ArgumentNullException("id");
			}

			int index = id.mId.IndexOf(Separator);
			if (index == -1)
			{
				designId = Empty;
				internalId = id;
			}
			else
			{
				designId = new ComponentIdentity(id.mId.Substring(0, index));
				internalId = new ComponentIdentity(id.mId.Substring(index + 1));
			}
		}

		/// <summary>
		/// Orders identities by their text (ordinal); null comes first.
		/// </summary>
		public static int Compare(ComponentIdentity x, ComponentIdentity y)
		{
			if (ReferenceEquals(x, y))
			{
				return 0;
			}
			if ((object)x == null)
			{
				return -1;
			}
			if ((object)y == null)
			{
				return 1;
			}
			return string.CompareOrdinal(x.mId, y.mId);
		}

		public int CompareTo(ComponentIdentity other)
		{
			return Compare(this, other);
		}

		int IComparable.CompareTo(object obj)
		{
			if (obj != null && !(obj is ComponentIdentity))
			{
				throw new ArgumentException("Object must be of type ComponentIdentity.", "obj");
			}
			return Compare(this, (ComponentIdentity)obj);
		}

		public bool Equals(ComponentIdentity other)
		{
			return (object)other != null && string.Equals(mId, other.mId, StringComparison.Ordinal);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as ComponentIdentity);
		}

		public override int GetHashCode()
		{
			return StringComparer.Ordinal.GetHashCode(mId);
		}

		/// <summary>
		/// The persisted text of the identity.
		/// </summary>
		public override string ToString()
		{
			return mId;
		}

		public static bool operator ==(ComponentIdentity left, ComponentIdentity right)
		{
			if (ReferenceEquals(left, right))
			{
				return true;
			}
			return (object)left != null && left.Equals(right);
		}

		public static bool operator !=(ComponentIdentity left, ComponentIdentity right)
		{
			return !(left == right);
		}
	}

	/// <summary>
	/// Converts a <see cref="ComponentIdentity"/> to and from its persisted text, for the property
	/// grid and the serializers.
	/// </summary>
	public class ComponentIdentityConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			if (text != null)
			{
				return new ComponentIdentity(text);
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is ComponentIdentity)
			{
				return value.ToString();
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
