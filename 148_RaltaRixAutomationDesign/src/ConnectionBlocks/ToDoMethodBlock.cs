/*
 * A placeholder method block titled "To Do" that stores a user-editable description on its
 * ConnectableToDoMethod host. Initialize builds on MethodBlock's setup, takes the first header
 * fitting as the method name label, and appends a multi-line, fixed-width description fitting
 * whose value is read and written through callbacks against the host. MethodName and
 * UpdateDescription push changes into both the host and the visible fittings, then run layout
 * again.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using RaltaRix.Serialization;
using RaltaRix.DynamicMembers;
using Northwoods.Go;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public class ToDoMethodBlock : MethodBlock, IToDoMethodBlock
    {
        #region Constants
        /// <summary>
        /// Fixed width given to the multi-line description label.
        /// </summary>
        private const float MAX_WIDTH = 400f;
        private const string CUSTOM_TITLE = "To Do";
        /// <summary>
        /// Prefix shown before the description text, also passed as both label arguments of the
        /// description fitting.
        /// </summary>
        private const string DESCRIPTION = "Description: ";
        #endregion

        #region Constructor
        public ToDoMethodBlock()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the method name.
        /// </summary>
        public string MethodName
        {
            get { return mMethodName; }
            set
            {
                mMethodName = value;
                // MethodName must not be set before Initialize, because the name fitting is only
                // assigned there.
                mMethodNameFittingBlock.Text = mMethodName;
                ConnectableToDoMethod.DisplayName = mMethodName;
            }
        }

        /// <summary>
        /// Read from the host on every access, so it reflects edits made through the description
        /// fitting's SetDescription callback.
        /// </summary>
        public string Description => ConnectableToDoMethod.Description;

        #endregion

        #region Overridden properties
        public override Color HeaderColor
        {
            get
            {
                return mAutomationThemeService.PlaceholderHeaderColor;
            }
        }

        protected override bool ShowDesignCompName
        {
            get { return false; }
        }
        #endregion

        #region Private Variables
        private string mMethodName;

        private FittingBlock mMethodNameFittingBlock;
        private EditableFittingBlock mDescriptionFittingBlock;
        private readonly Color mDescriptionBodyColor = ColorTranslator.FromHtml("#fff5b3");
        #endregion

        #region Overridden Methods
        public override string FullName => CUSTOM_TITLE;

        /// <summary>
        /// The cast throws if the host is of any other type, and every description read or write
        /// goes through it.
        /// </summary>
        private ConnectableToDoMethod ConnectableToDoMethod => (ConnectableToDoMethod)ConnectableHost;

        public override void Initialize(IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate)
        {
            // The base call runs first because the lines below read ConnectableHost and
            // HeaderFittings.
            base.Initialize(connectableHost, serviceProvider, initialCreate);
            this.ConnectableHost.CustomTitle = CUSTOM_TITLE;

            // The first header fitting is taken as the method name label; if it is not a
            // FittingBlock, the field stays null.
            mMethodNameFittingBlock = this.HeaderFittings[0] as FittingBlock;

            // The description is exposed as a string property whose getter and setter are
            // GetDescription and SetDescription, so edits go straight to the host.
            var propertyInfo = new CallbackPropertyInfo("Description", typeof(string), true, true, GetDescription, SetDescription);

            // hasValue is false for a null or empty description.
            var hasValue = !string.IsNullOrEmpty(ConnectableToDoMethod.Description);
            // Both the in and out ports are hidden, so the description fitting cannot be linked;
            // it is owned by a fresh header FittingCollection.
            var editFitting = new EditableFitting(ConnectableHost.InstanceUniqueId, propertyInfo,
                                                          ConnectableHost.InstanceUniqueId,propertyInfo, FittingEditStyle.Silent,
                                                          DESCRIPTION, DESCRIPTION, hasValue, serviceProvider)
                                                          {
                                                              PropertyOnHost = true,
                                                              HideInPort = true,
                                                              HideOutPort = true,
                                                              Owner = new FittingCollection(FittingGroup.Header)
                                                          };


            mDescriptionFittingBlock = new EditableFittingBlock();
            this.Add(mDescriptionFittingBlock);
            // Adding the fitting to HeaderFittings makes it a header row for the Layout call
            // below.
            HeaderFittings.Add(mDescriptionFittingBlock);
            mDescriptionFittingBlock.AllowMultiLine = true;
            mDescriptionFittingBlock.Initialize(editFitting,ConnectableHost,this.ServiceProvider);
            mDescriptionFittingBlock.Label.Width = MAX_WIDTH;
            mDescriptionFittingBlock.BackColor = mDescriptionBodyColor;

            Layout();
        }

        public void UpdateDescription(string description)
        {
            ConnectableToDoMethod.Description = description;
            // Before Initialize the fitting does not exist yet, so only the host is updated;
            // Initialize later reads the stored description for hasValue.
            if (mDescriptionFittingBlock != null)
            {
                // The visible text carries the prefix, for example "Description: Call vendor",
                // while the edit label gets the bare description.
                mDescriptionFittingBlock.Text = DESCRIPTION + description;
                mDescriptionFittingBlock.ResetEditLabel(description);
            }
            Layout();
        }
        #endregion

        #region MyRegion
        private object GetDescription(string propertyName)
        {
            return ConnectableToDoMethod.Description;
        }

        private void SetDescription(string propertyName, object value)
        {
            // A value that is not a string is stored as null because of the as cast.
            ConnectableToDoMethod.Description = value as string;
        }
        #endregion

        #region IObjectPosition
        /// <summary>
        /// The explicit IObjectPosition members forward to the node's base position and size.
        /// </summary>
        float IObjectPosition.Left
        {
            get { return base.Left; }
            set { base.Left = value; }
        }

        float IObjectPosition.Top
        {
            get { return base.Top; }
            set { base.Top = value; }
        }

        float IObjectPosition.Right
        {
            get { return base.Right; }
            set { base.Right = value; }
        }

        float IObjectPosition.Bottom
        {
            get { return base.Bottom; }
            set { base.Bottom = value; }
        }

        float IObjectPosition.Width
        {
            get { return base.Width; }
            set { base.Width = value; }
        }

        float IObjectPosition.Height
        {
            get { return base.Height; }
            set { base.Height = value; }
        }
        #endregion
    }
}
