/*
 * Adapts a text match setting for region rules and controls which of its properties a property
 * grid exposes. The inherited TextMatchMode is hidden and surfaced as a RegionTextMatchMode
 * through two static mapping functions. Per-property and per-category command lists are created on
 * first access and filled by EndInit from the object's browsable properties.
 * GetProperties(Attribute[]) then checks those lists to pick which properties to expose, wrapping
 * each in a DynamicPropertyDescriptor. Every TypeDescriptor query passes true for
 * noCustomTypeDesc, so reflection sees the plain type instead of re-entering these overrides.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Text.DynamicProperties;
using RaltaRix.Adapters.Text.DynamicProperties.HelperClasses;
using RaltaRix.Adapters.Text.DynamicProperties.HelperClasses.CategoryCommand;
using RaltaRix.Adapters.Text.Matching;

namespace RaltaRix.Adapters.Text.MatchRules
{
    public class RegionTextMatchData : TextMatchData, ICustomTypeDescriptor, ISupportInitialize, IDynamicTypeDescriptor
    {
        /// <summary>
        /// Set only by the RegionMatchRule constructor; the other two constructors leave it null,
        /// and GetRegionMatchRule returns it as is.
        /// </summary>
        private readonly RegionMatchRule mRegionMatchRule;
        /// <summary>
        /// Cache of wrapped descriptors; the filtered GetProperties replaces it on every call, and
        /// the parameterless overload returns whatever it last held.
        /// </summary>
        private PropertyDescriptorCollection mDynamicProps = null;
        private PropertyCommands mPropertyCommands = null;
        private CategoryCommands mCategoryCommands = null;

        public RegionTextMatchData()
            : base()
        {
        }

        public RegionTextMatchData(RegionMatchRule matchRule)
        {
            this.mRegionMatchRule = matchRule;
        }

        public RegionTextMatchData(string text)
            : base(text)
        {
        }

        /// <summary>
        /// Hidden from browsing so the grid shows MatchMode instead; being non-browsable also keeps
        /// Mode out of the filled property commands.
        /// </summary>
        [Browsable(false)]
        public override TextMatchMode Mode
        {
            get => base.Mode;
 
            set => base.Mode = value;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RegionTextMatchMode MatchMode
        {
            get
            {
                // Simple reads back as Contains, so reading MatchMode while Mode is Simple and
                // writing it back stores TextMatchMode.Contains.
                return TextToRegionMatchMode(base.Mode);
            }

            set
            {
                base.Mode = RegionToTextMatchMode(value);
            }
        }

        public RegionMatchRule GetRegionMatchRule()
        {
            return mRegionMatchRule;
        }

        public bool IsRegexMode()
        {
            // True for every mode except Simple, so Contains and DoesNotContain count here too;
            // GetProperties uses it to decide whether MatchMode is shown.
            return Mode != TextMatchMode.Simple;
        }

        public static RegionTextMatchMode TextToRegionMatchMode(TextMatchMode textMode)
        {
            // Defaults to Contains, so every TextMatchMode besides Regex and DoesNotContain maps
            // to Contains, Simple included.
            var mode = RegionTextMatchMode.Contains;
            switch (textMode)
            {
                case TextMatchMode.Regex:
                    mode = RegionTextMatchMode.Regex;
                    break;
                case TextMatchMode.DoesNotContain:
                    mode = RegionTextMatchMode.DoesNotContain;
                    break;
            }

            return mode;
        }

        public static TextMatchMode RegionToTextMatchMode(RegionTextMatchMode textMode)
        {
            // Defaults to Simple for any value outside the three handled cases.
            var mode = TextMatchMode.Simple;

            switch (textMode)
            {
                case RegionTextMatchMode.Contains:
                    mode = TextMatchMode.Contains;
                    break;
                case RegionTextMatchMode.DoesNotContain:
                    mode = TextMatchMode.DoesNotContain;
                    break;
                case RegionTextMatchMode.Regex:
                    mode = TextMatchMode.Regex;
                    break;
            }

            return mode;
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <param name="value">The Text Match Mode.</param>
        /// <returns>The description</returns>
        public static string GetDescription(TextMatchMode value)
        {
            // Goes through the region mapping, so Simple yields the Contains description.
            return GetDescription(TextToRegionMatchMode(value));
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <param name="value">The Region Match Mode.</param>
        /// <returns>The description</returns>
        public static string GetDescription(RegionTextMatchMode value)
        {
            // Finds the enum member's field by name and returns its DescriptionAttribute text, or
            // the member name when it has none.
            var fi = value.GetType().GetField(value.ToString());
            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length == 0)
            {
                return value.ToString();
            }
            return attributes[0].Description;
        }

        [Category("Property Control")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public PropertyCommands PropertyCommands
        {
            get
            {   
                // Created on first access, so the Count checks in EndInit and GetProperties never
                // see null.
                if (mPropertyCommands == null)
                {
                    mPropertyCommands = new PropertyCommands();
                }
                return mPropertyCommands;
            }
        }
        
        [Category("Property Control")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public CategoryCommands CategoryCommands
        {
            get
            {                
                if (mCategoryCommands == null)
                {
                    mCategoryCommands = new CategoryCommands();
                }
                
                return mCategoryCommands;
            }
        }

        /// <summary>
        /// Tells designer serialization to always write this collection, even when it is empty.
        /// </summary>
        public bool ShouldSerializePropertyCommands()
        {
            return true;
        }

        public bool ShouldSerializeCategoryCommands()
        {
            return true;
        }        
        
        protected void FillPropCommColl()
        {
            // Passing true skips this class's own ICustomTypeDescriptor, so filling does not
            // recurse into GetProperties.
            var pdColl = TypeDescriptor.GetProperties(this, true);
            foreach (PropertyDescriptor pd in pdColl)
            {
                // Only browsable runtime properties outside the command category get a command,
                // which records their current browsability and read-only state.
                if (!pd.DesignTimeOnly && pd.IsBrowsable && (pd.Category != "Property Control"))
                {
                    var pc = new PropertyCommand(pd.Name, pd.IsBrowsable, pd.IsReadOnly);
                    PropertyCommands.Add(pc);
                }
            }
            this.PropertyCommands.Sort();
        }

        protected void FillCatCommColl()
        {
            var pdColl = TypeDescriptor.GetProperties(this, true);
            foreach (PropertyDescriptor pd in pdColl)
            {
                if (!pd.DesignTimeOnly && pd.IsBrowsable && (pd.Category != "Property Control"))
                {
                    var cc = new CategoryCommand(pd.Category, true);
                    // A negative BinarySearch result means the category was not found, and only
                    // then is it added.
                    if (CategoryCommands.BinarySearch(cc) < 0)
                    {
                        CategoryCommands.Add(cc);
                    }
                }
            }
            this.CategoryCommands.Sort();

        }

        #region ISupportInitialize
        public virtual void BeginInit()
        {
        }
        
        public virtual void EndInit()
        {

            // Each list is filled only while empty, so repeated EndInit calls, including the two
            // made by GetProperties, add nothing twice.
            if (this.PropertyCommands.Count == 0)
            {
                FillPropCommColl();
            }
            if (this.CategoryCommands.Count == 0)
            {
                FillCatCommColl();
            }
        }
        #endregion

        #region IDynamicTypeDescriptor
        public PropertyCommand[] GetPropertyCommands()
        {
            // Unlike FillPropCommColl, this covers every property, including non-browsable and
            // command-category ones, and returns a new array without touching PropertyCommands.
            var propColl = TypeDescriptor.GetProperties(this, true);
            var props = new PropertyCommand[propColl.Count];
            var index = 0;

            foreach (PropertyDescriptor pd in propColl)
            {
                props[index] = new PropertyCommand(pd.Name, pd.IsBrowsable, pd.IsReadOnly);
                index++;
            }

            return props;
        }

        public virtual string GetLocalizedName(string Name)
        {
            // Returns the name unchanged; subclasses can override this to translate it.
            return Name;
        }

        public virtual string GetLocalizedDescription(string Description)
        {
            return Description;
        }
        #endregion

        #region ICustomTypeDescriptor
        public String GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public String GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // With no property commands yet, fills them before building the collection.
            if (PropertyCommands.Count == 0)
            {
                EndInit();
            }
            // Collects the raw descriptors without custom description, filtered by the caller's
            // attributes.
            var pdColl = TypeDescriptor.GetProperties(this, attributes, true);

            // Replaces the cache on each call, so a later parameterless GetProperties returns this
            // filtered set.
            mDynamicProps = new PropertyDescriptorCollection(null);
            EndInit();

            {
                // These three are made editable on every call, overriding whatever read-only state
                // their commands recorded.
                PropertyCommands["Text"].ReadOnly = false;
                PropertyCommands["IgnoreCase"].ReadOnly = false;
                PropertyCommands["Culture"].ReadOnly = false;                
            }

            // Only when the first filter attribute is a BrowsableAttribute does MatchMode's
            // visibility follow the mode: hidden while Mode is Simple, shown otherwise.
            if (attributes.Length > 0 && attributes[0] is BrowsableAttribute)
            {
                PropertyCommands["MatchMode"].Visible = IsRegexMode();
            }

            foreach (PropertyDescriptor pd in pdColl)
            {
                if (pd.Category != "Property Control")
                {
                    // A property or category without a command is shown; one with a command is
                    // shown only while it is marked visible. For example, Mode Simple with a
                    // BrowsableAttribute filter leaves MatchMode's command invisible, so MatchMode
                    // is skipped.
                    if ((PropertyCommands[pd.Name] == null) || PropertyCommands[pd.Name].Visible)
                    {
                        if ((CategoryCommands[pd.Category] == null) || (CategoryCommands[pd.Category].Visible))
                        {
                            mDynamicProps.Add(new DynamicPropertyDescriptor(this, pd));
                        }
                    }
                }
            }
            return mDynamicProps;
        }
 
        public PropertyDescriptorCollection GetProperties()
        {
            // Built once and reused; it wraps every property without checking commands, unless the
            // filtered overload has already filled the cache.
            if (mDynamicProps is null)
            {
                PropertyDescriptorCollection pdColl = TypeDescriptor.GetProperties(this, true);
                mDynamicProps = new PropertyDescriptorCollection(null);
                foreach (PropertyDescriptor pd in pdColl)
                {
                    mDynamicProps.Add(new DynamicPropertyDescriptor(this, pd));
                }
            }
            return mDynamicProps;

        }  

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            // Every wrapped descriptor reads and writes this same instance.
            return this;
        }

        public void Refresh()
        {
            // Clears cached type information so descriptors are queried afresh; mDynamicProps is
            // left unchanged.
            TypeDescriptor.Refresh(this);
        }

        #endregion

    }
}
