/*
 * Holds an exception type by full name and turns it into a Type on request through the designer's
 * type resolution service, with a type converter and UI editor attached for property editing.
 * Until ResolveExceptionType succeeds, ExceptionType is null and ShortName is empty. Changing
 * FullName later does not clear a type resolved earlier. ToString returns the full name when one
 * is set.
 */
using RaltaRix;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace RaltaRix.Automation
{
    [TypeConverter(typeof(ExceptionTypeInfoConverter))]
    [Editor("RaltaRix.Automation.Design.ExceptionTypeInfoEditor, RaltaRix.Automation.Design", typeof(System.Drawing.Design.UITypeEditor))]
    public class ExceptionTypeInfo
    {
        #region ctor
        public ExceptionTypeInfo(Type exceptionType)
        {
            // Only the name is stored; the Type object is not kept until ResolveExceptionType
            // runs.
            this.mFullName = exceptionType.FullName;
        }

        public ExceptionTypeInfo(string exceptionTypeName)
        {
            this.mFullName = exceptionTypeName;
        }
        #endregion

        #region Properties
        public string FullName
        {
            get { return this.mFullName; }
            set { this.mFullName = value; }
        }

        public Type ExceptionType
        {
            get { return this.mExceptionType; }
        }

        public string ShortName
        {
            get
            {
                if (this.ExceptionType == null)
                {
                    return string.Empty;
                }
                else
                {
                    return this.ExceptionType.Name;
                }
            }
        }
        #endregion

        #region Fields
        private Type mExceptionType;
        private string mFullName = string.Empty;
        #endregion

        #region Public Methods
        public void ResolveExceptionType(IServiceProvider serviceProvider)
        {
            // An empty name leaves ExceptionType as it is and needs no service.
            if (this.FullName == string.Empty) return;

            ITypeResolutionService typeResoluServ = serviceProvider.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
            if (typeResoluServ == null)
            {
                throw new ServiceNotAvailableException(typeof(ITypeResolutionService));
            }

            // throwOnError is true, so a name that cannot be resolved throws instead of leaving
            // the type null.
            this.mExceptionType = typeResoluServ.GetType(this.FullName, true);
        }
        #endregion

        public override string ToString()
        {
            if (this.FullName != null)
            {
                return this.FullName;
            }
            else
            {
                return base.ToString();
            }
        }
    }
}
