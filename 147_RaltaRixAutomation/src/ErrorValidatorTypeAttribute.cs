/*
 * Attribute that stores, as a plain string, the name of an error validator type; nothing here
 * resolves that name to a type.
 */
using System;

namespace RaltaRix.Automation
{
    public class ErrorValidatorTypeAttribute : Attribute
    {
        string mErrorValidatorTypeName;

        public ErrorValidatorTypeAttribute(string errorValidatorTypeName)
        {
            mErrorValidatorTypeName = errorValidatorTypeName;
        }

        public string ErrorValidatorTypeName
        {
            get
            {
                return mErrorValidatorTypeName;
            }
        }
    }
}
