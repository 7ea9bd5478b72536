/*
 * Base class for match rules, which decide whether a given target belongs to a control. Subclasses
 * implement IsMatch. They can override Initialize, AllowMatchRule and CanDelete, which by default
 * do nothing, allow every rule and allow deletion. The designer attributes keep the rule off the
 * toolbox, the object explorer and the property viewer. Control is set by the owning rule list
 * when the rule is added and cleared when it is removed.
 */
using System;

namespace RaltaRix.Adapters
{
    using System.ComponentModel;
    using System.Reflection;

    using RaltaRix.Design;
    using RaltaRix.TypeManagement;

    [ObjectExplorer(false)]
    [PropertyViewer(false)]
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public abstract class MatchRule : Component, IMatchRule
    {
        private IMatchControl mControl;

        /// <summary>
        /// This will be called if the <see cref="MatchRule"/> is associated with a <see cref="MatchControl"/>.
        /// </summary>
        public abstract bool IsMatch(ITarget target);

        [Browsable(false)]
        [Description("Control this match rule performs matching for.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IMatchControl Control
        {
            get { return mControl; }
            set { mControl = value; }
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Hidden)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool CanDelete
        {
            get { return true; }
        }

        public virtual void Initialize(IControl control, ITarget target) { }

        public virtual bool AllowMatchRule(IControl control, ITarget target)
        {
            return true;
        }

        /// <summary>
        /// Reads a public property of the concrete rule type by name through reflection and casts
        /// it to T. An unknown name throws ArgumentNullException. A property whose value is not a T
        /// fails at the cast with InvalidCastException.
        /// </summary>
        public T GetValue<T>(string field)
        {
            PropertyInfo matchProp = GetType().GetProperty(field);

            if (matchProp == null)
            {
                throw new ArgumentNullException("field", "Field: %s does not exist on MatchControl.");
            }

            return (T)matchProp.GetValue(this);
        }

        protected override void Dispose(bool disposing)
        {
            // Drops only the reference to the owning control on an explicit dispose and leaves the
            // control itself untouched.
            if (disposing)
            {
                mControl = null;
            }

            base.Dispose(disposing);
        }
    }
}
