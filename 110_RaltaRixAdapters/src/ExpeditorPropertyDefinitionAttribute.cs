/*
 * Attribute on events that describes one expeditor property: its name, where its value comes from
 * (a source kind and a source name) and how the value is set (a technique and a setter name).
 * Several can be applied to one event, and derived types do not inherit them. All values are fixed
 * by the constructor and read back through get-only properties.
 */
using System;

namespace RaltaRix.Adapters
{
    [AttributeUsage((System.AttributeTargets.Event), AllowMultiple = true, Inherited = false)]
    public class ExpeditorPropertyDefinitionAttribute : Attribute
    {
        private string mExpeditorPropertyName;
        private ValueSource mValueSource;
        private string mValueSourceName;
        private ValueSetTechnique mValueSetTechnique;
        private string mValueSetterName;

        public ExpeditorPropertyDefinitionAttribute(string expeditorPropertyName, 
            ValueSource valueSource, 
            string valueSourceName, 
            ValueSetTechnique valueSetTechnique, 
            string valueSetterName)
        {
            mExpeditorPropertyName = expeditorPropertyName;
            mValueSource = valueSource;
            mValueSourceName = valueSourceName;
            mValueSetTechnique = valueSetTechnique;
            mValueSetterName = valueSetterName;
        }

        /// <summary>
        /// For a property with no value source, the source kind is None and the source name is
        /// empty.
        /// </summary>
        public ExpeditorPropertyDefinitionAttribute(string expeditorPropertyName,
            ValueSetTechnique valueSetTechnique,
            string valueSetterName)
        {
            mExpeditorPropertyName = expeditorPropertyName;
            mValueSource = ValueSource.None;
            mValueSourceName = string.Empty;
            mValueSetTechnique = valueSetTechnique;
            mValueSetterName = valueSetterName;
        }
        
        /// <summary>
        /// Name-only form: both the source and the set technique are None with empty names, so
        /// callers can test for None instead of null.
        /// </summary>
        public ExpeditorPropertyDefinitionAttribute(string expeditorPropertyName)
        {
            mExpeditorPropertyName = expeditorPropertyName;
            mValueSource = ValueSource.None;
            mValueSourceName = string.Empty;
            mValueSetTechnique = ValueSetTechnique.None;
            mValueSetterName = string.Empty;
        }

        public string ExpeditorPropertyName
        {
            get { return mExpeditorPropertyName; }
        }

        public ValueSource ValueSource
        {
            get { return mValueSource; }
        }

        public string ValueSourceName
        {
            get { return mValueSourceName; }
        }

        public ValueSetTechnique ValueSetTechnique
        {
            get { return mValueSetTechnique; }
        }

        public string ValueSetterName
        {
            get { return mValueSetterName; }
        }
    }
}
