using System;
using System.Windows.Forms;
using System.ComponentModel;
using Torrovio.Exceptions;
using System.Diagnostics;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Design;
using RaltaRix.Adapters.Text.Targets;
using RaltaRix.Adapters.Text.MatchRules;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Text.DynamicProperties;


namespace RaltaRix.Adapters.Text.Matching
{
    /// <summary>
    /// Region rule: matches when a fixed slice of a text target's screen text satisfies the rule's
    /// text data. It also acts as its own type descriptor, so the Property Control command lists
    /// decide which properties a property grid shows.
    /// </summary>
    public class RegionMatchRule : TextMatchRule, ICustomTypeDescriptor, ISupportInitialize, IDynamicTypeDescriptor
    {                         
        /// <summary>
        /// One-based start of the region, counted from the target's Offset. IsMatch subtracts 1
        /// when it turns this into a Substring index.
        /// </summary>
        private int mPosition;
        private int mLength;


        private ListViewItem mListViewItem;
        /// <summary>
        /// Created once in the constructor and never replaced. The Text setter copies values into
        /// this instance instead of swapping it.
        /// </summary>
        private readonly RegionTextMatchData mText;
        
        /// <summary>
        /// Cache shared by both GetProperties overloads. Whichever overload fills it first decides
        /// what the parameterless overload returns later.
        /// </summary>
        private PropertyDescriptorCollection mDynamicProps;
        private DynamicProperties.HelperClasses.PropertyCommands mPropertyCommands;
        private DynamicProperties.HelperClasses.CategoryCommand.CategoryCommands mCategoryCommands; 

        public RegionMatchRule()
        {            
            this.mText = new RegionTextMatchData(this);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [System.ComponentModel.Editor("", typeof(System.Drawing.Design.UITypeEditor))]
        public override TextMatchData Text
        {
            get { return this.mText; }
            set 
            {
                // Copies only Text, Mode, IgnoreCase and TrimSpaces. Culture stays as it was,
                // unlike in CopyMatchRule.
                this.mText.Text = value.Text;
                this.mText.Mode = value.Mode;       
                this.mText.IgnoreCase = value.IgnoreCase;
                this.mText.TrimSpaces = value.TrimSpaces;                
            }
        }

        public int Position
        {
            get { return this.mPosition; }
            set { this.mPosition = value; }
        }

        public int Length
        {
            get { return this.mLength; }
            set { this.mLength = value; }
        }

        protected override System.Diagnostics.TraceLevel FailureTraceLevel
        {
            get
            {
                // Failed region matches are traced at Verbose level.
                return TraceLevel.Verbose;
            }
        }

        /// <summary>
        /// Copies field by field, so this rule keeps its own text data instance and list item.
        /// </summary>
        public void CopyMatchRule(RegionMatchRule rule)
        {
            this.Position = rule.Position;
            this.Length = rule.Length;
            this.Text.Text = rule.Text.Text;
            this.Text.Mode = rule.Text.Mode;
            this.Text.Culture = rule.Text.Culture;
            this.Text.IgnoreCase = rule.Text.IgnoreCase;
            this.Text.TrimSpaces = rule.Text.TrimSpaces;            
        }

        public bool IsRegexMode()
        {
            return this.mText.IsRegexMode();
        }

        /// <summary>
        /// The slice runs from Position + Offset - 1 for Length characters. For example, Position
        /// 5, Offset 0 and Length 3 read Substring(4, 3), which needs a screen text of at least 7
        /// characters. When the text is missing or too short, the method writes an error trace and
        /// returns false.
        /// </summary>
        public override bool IsMatch(ITarget findObject)
        {
            bool result = false;

            TextTarget textTarget = findObject as TextTarget;

            // Any target that is not a TextTarget is a caller error, so it throws instead of
            // returning false.
            if (textTarget == null)
                throw new BaseApplicationException("Parameter passed to RegionMatchRule is not TextTarget");
            
            
            if (textTarget.NativeScreen == null)
            {
                Diagnostic.TraceVerbose(TraceCategory.MATCHING, this.Control.Adapter,this.Control, string.Format("{0} aborted for target {1} because NativeScreen is null", this.GetType().Name, findObject));
                return false;
            }

            string textFromPosition = string.Empty;
            // Needs mPosition + Offset - 1 + mLength characters. A shorter text would make
            // Substring throw.
            if (textTarget.NativeScreen.Text != null && textTarget.NativeScreen.Text.Length >= this.mPosition + textTarget.Offset - 1 + this.mLength)
            {
                // The slice keeps its spaces when compared. This setting stays on the rule after
                // the call.
                this.Text.TrimSpaces = false;
                textFromPosition = textTarget.NativeScreen.Text.Substring(this.mPosition + textTarget.Offset - 1, this.mLength);
                // Passes the extracted slice to the base class overload, which applies the text
                // data's matching.
                result = IsMatch(findObject, textFromPosition);
                
                if (!result)
                {
                    Diagnostic.TraceVerbose(TraceCategory.MATCHING, this.Control.Adapter,this.Control, string.Format("{0} failed for target {1} - Position: {2}, Target offset: {3}, Text: {4}, Target text: {5}",
                            this.GetType().Name,
                            findObject,
                            this.mPosition,
                            textTarget.Offset,
                            this.Text,
                            textFromPosition));
                }                    
            }
            else if (textTarget.NativeScreen.Text == null)
            {
                Diagnostic.TraceError(TraceCategory.MATCHING, this.Control.Adapter, this.Control, string.Format("{0} aborted for target {1} because NativeScreen.Text is null [{2}]",
                        this.GetType().Name, findObject, textTarget.NativeScreen));
            }
            else if (textTarget.NativeScreen.Text.Length < this.mPosition + textTarget.Offset - 1 + this.mLength)
            {
                Diagnostic.TraceError(TraceCategory.MATCHING, this.Control.Adapter,this.Control, string.Format("{0} aborted for target {1} {2} {3} < {4} + {5} - 1 + {6}",
                        this.GetType().Name, findObject, "because NativeScreen.Text length is less than position + ruleParameter.offset - 1 + length",
                        textTarget.NativeScreen.Text.Length, this.mPosition, textTarget.Offset, this.mLength));
            }
            
            return result;
        }

        /// <summary>
        /// Keeps the created item so that RefreshView and later property changes can rewrite its
        /// columns. Tag points back to this rule so UI code can get from the item to the rule.
        /// </summary>
        public ListViewItem CreateListViewItem(int imageIndex)
        {
            this.mListViewItem = new ListViewItem(GetRuleName());            
            UpdateListViewItem();
            this.mListViewItem.Tag = this;
            this.mListViewItem.ImageIndex = imageIndex;

            return this.mListViewItem;
        }

        public void RefreshView()
        {
            UpdateListViewItem();

            if (mListViewItem != null)
            {
                // Turning selection off and then on leaves the item selected, even if it was not
                // selected before.
                this.mListViewItem.Selected = false;
                this.mListViewItem.Selected = true;
            }
        }

        /// <summary>
        /// Two rules are equal when Position, Length and Text agree under ==.
        /// </summary>
        public override bool Equals(object obj)
        {
	        bool result = false;
	        RegionMatchRule other = obj as RegionMatchRule;
	
	        if (other != null && other.Position == this.Position 
                              && other.Length  == this.Length 
		                      && other.Text == this.Text)		
	        {
		        result = true;

	        }
	        return result;
        }

        public override int GetHashCode()
        {
	        return base.GetHashCode();
        }

        #region Metodos Auxiliares Privados

        /// <summary>
        /// Does nothing until CreateListViewItem has run. The name is set after the subitems are
        /// cleared. Then four columns follow: mode, position, length and the bracketed text.
        /// </summary>
        private void UpdateListViewItem()
        {
            if (this.mListViewItem != null)
            {                
                mListViewItem.SubItems.Clear();

                mListViewItem.Text = GetRuleName();

                // Regex modes show their mode description, and every other mode shows "Simple".
                if (IsRegexMode())
                    mListViewItem.SubItems.Add(RegionTextMatchData.GetDescription(this.mText.Mode));
                else
                    mListViewItem.SubItems.Add("Simple");

                mListViewItem.SubItems.Add(this.mPosition.ToString());
                mListViewItem.SubItems.Add(this.mLength.ToString());
                mListViewItem.SubItems.Add(string.Format("[{0}]", this.Text.Text));
            }
        }

        /// <summary>
        /// An unsited rule has no name and gives an empty string.
        /// </summary>
        private string GetRuleName()
        {
            string name = string.Empty;
            if (this.Site != null) name = this.Site.Name;

            return name;
        }
        #endregion

        #region Implementaçãoo ICustomTypeDescriptor

        /// <summary>
        /// Created lazily on first access, so callers never see null. Its category is how the fill
        /// and filter loops exclude this property and CategoryCommands from the grid.
        /// </summary>
        [Category("Property Control"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public DynamicProperties.HelperClasses.PropertyCommands PropertyCommands
        {
            get
            {
                if (mPropertyCommands == null)
                    mPropertyCommands = new DynamicProperties.HelperClasses.PropertyCommands();

                return mPropertyCommands;
            }
        }

        [Category("Property Control"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public DynamicProperties.HelperClasses.CategoryCommand.CategoryCommands CategoryCommands
        {
            get
            {
                if (mCategoryCommands == null)
                    mCategoryCommands = new DynamicProperties.HelperClasses.CategoryCommand.CategoryCommands();

                return mCategoryCommands;
            }
        }

        /// <summary>
        /// Always true, so the designer always writes the command lists, even when they are empty.
        /// </summary>
        public bool ShouldSerializePropertyCommands()
        {
            return true;
        }

        public bool ShouldSerializeCategoryCommands()
        {
            return true;
        }

        /// <summary>
        /// Adds one command per browsable, non-design-time property outside the Property Control
        /// category, then sorts the list by the command type's own ordering.
        /// </summary>
        protected void FillPropCommColl()
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this, true);
            foreach (PropertyDescriptor item in properties)
            {
                if (!item.DesignTimeOnly && item.IsBrowsable && item.Category != "Property Control")
                {
                    DynamicProperties.HelperClasses.PropertyCommand pc = new DynamicProperties.HelperClasses.PropertyCommand(item.Name, item.IsBrowsable, item.IsReadOnly);
                    PropertyCommands.Add(pc);
                }
            }
            PropertyCommands.Sort();
        }

        protected void FillCatCommColl()
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this, true);
            foreach (PropertyDescriptor item in properties)
            {
                if (!item.DesignTimeOnly && item.IsBrowsable && item.Category != "Property Control")
                {
                    // Each category starts out visible.
                    DynamicProperties.HelperClasses.CategoryCommand.CategoryCommand cc = new DynamicProperties.HelperClasses.CategoryCommand.CategoryCommand(item.Category, true);

                    // A negative BinarySearch result is taken to mean the category is not listed
                    // yet, so it gets added.
                    if (CategoryCommands.BinarySearch(cc) < 0)
                    {
                        CategoryCommands.Add(cc);
                    }
                }
            }
            CategoryCommands.Sort();
        }

        #region ISupportInitialize Members

        public virtual void BeginInit()
        {
        }

        /// <summary>
        /// Fills the lists only when they are empty. Commands already loaded before EndInit are
        /// kept.
        /// </summary>
        public virtual void EndInit()
        {
            if (PropertyCommands.Count == 0)
            {
                FillPropCommColl();
            }

            if (CategoryCommands.Count == 0)
            {
                FillCatCommColl();
            }
        }

        #endregion

        #region IDynamicTypeDescriptor Members

        /// <summary>
        /// Unlike FillPropCommColl, this covers every property, including Property Control ones, in
        /// descriptor order. It does not touch the stored command list.
        /// </summary>
        public DynamicProperties.HelperClasses.PropertyCommand[] GetPropertyCommands()
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this, true);
            DynamicProperties.HelperClasses.PropertyCommand[] propCommand = new DynamicProperties.HelperClasses.PropertyCommand[properties.Count];
            for (int i = 0; i < properties.Count; i++)
            {
                propCommand[i] = new DynamicProperties.HelperClasses.PropertyCommand(properties[i].Name, properties[i].IsBrowsable, properties[i].IsReadOnly);
            }
            return propCommand;
        }

        /// <summary>
        /// No translation is done; the name comes back unchanged. The same holds for the
        /// description below.
        /// </summary>
        public virtual string GetLocalizedName(string Name)
        {
            return Name;
        }

        public virtual string GetLocalizedDescription(string Description)
        {
            return Description;
        }

        #endregion

        /// <summary>
        /// These pass-through members all send true as noCustomTypeDesc to TypeDescriptor. That
        /// reads the class's plain metadata and avoids calling back into this descriptor.
        /// </summary>
        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetComponentName()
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

        /// <summary>
        /// Builds the filtered set that a property grid shows. The set is rebuilt on each call once
        /// commands exist, and it is also stored in mDynamicProps.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Before any command exists, the collection from an earlier call, if any, is returned as it is.
            if (PropertyCommands.Count == 0 && this.mDynamicProps != null)
            {
                return this.mDynamicProps;
            }

            // The raw descriptors are taken before the command lists are touched.
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this, attributes, true);
            
            // The cache is replaced before filtering, so the parameterless GetProperties returns
            // this filtered set from now on.
            mDynamicProps = new PropertyDescriptorCollection(null);

            // Tratamento Propriedades com alterações de permissão
            EndInit();

            // Text and Length start out writable on every call, and the Browsable branch below may
            // lock Length again.
            PropertyCommands["Text"].ReadOnly = false;
            PropertyCommands["Length"].ReadOnly = false;

            // Only the first attribute is checked. Attribute filters that do not start with a
            // BrowsableAttribute skip the Text and Length adjustments.
            if (attributes.Length > 0 && attributes[0] is BrowsableAttribute)
            {
                // Reativando a propriedade texto para quando passar parametro Browsable
                PropertyCommands["Text"].Visible = true;

                // Se não estiver em modo REGEX desativa length
                if (!IsRegexMode())
                {
                    // Outside regex mode the region is as long as the literal text. For example, a
                    // text of "ABC" forces Length to 3, and the grid shows it read-only.
                    PropertyCommands["Length"].ReadOnly = true;
                    this.Length = this.Text.Text.Length;
                }
            }

            // Realiza as Alterações definidas na coleção de PropriedadesPR e Categorias
            foreach (PropertyDescriptor item in properties)
            {
                // A property is shown only if its own command and its category command are both
                // visible or missing. Property Control entries are always left out.
                if (item.Category != "Property Control")
                {
                    if (PropertyCommands[item.Name] == null || PropertyCommands[item.Name].Visible)
                    {
                        if (CategoryCommands[item.Category] == null || CategoryCommands[item.Category].Visible)
                        {
                            // Each kept descriptor is wrapped so that reads and writes go through
                            // this rule.
                            mDynamicProps.Add(new DynamicPropertyDescriptor(this, item));
                        }
                    }
                }
            }
            return mDynamicProps;
        }

        /// <summary>
        /// Builds an unfiltered set only when the cache is empty. Otherwise it returns whatever the
        /// other overload cached last.
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {
            if (mDynamicProps == null)
            {
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this, true);
                mDynamicProps = new PropertyDescriptorCollection(null);
                foreach (PropertyDescriptor item in properties)
                {
                    mDynamicProps.Add(new DynamicPropertyDescriptor(this, item));
                }
            }
            return mDynamicProps;
           
        }

        /// <summary>
        /// Every descriptor is served by this object itself, including ones wrapped in
        /// DynamicPropertyDescriptor.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        public void Refresh()
        {
            // Clears TypeDescriptor's cached metadata for this instance, so the next lookup reads
            // it again.
            TypeDescriptor.Refresh(this);
        }
        #endregion

    }    
}
