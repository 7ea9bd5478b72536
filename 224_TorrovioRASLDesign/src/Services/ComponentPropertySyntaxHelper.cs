/*
 * Writes a component's non-default property values into the body of a NewSyntax as "Name =
 * literal;" statements, after an optional Sensitive flag. A property is included only if it is
 * writable, its type converts to and from string, and its current value differs from its default.
 * The literal kind is chosen by the property's exact type, and any other type is converted to text
 * and written as an identifier.
 */
namespace Torrovio.RASL.Design.Services;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Security;
using global::RaltaRix.Design;
using global::RaltaRix.Reflection;
using global::RaltaRix.Services;
using global::RaltaRix.Utils.Extensions;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;
using NewSyntax = Torrovio.RASL.Syntax.NewSyntax;

[ServiceAttribute(typeof(IComponentPropertySyntaxHelper), ServiceType.Local, SupportedContainers.Automation)]
public class ComponentPropertySyntaxHelper : IComponentPropertySyntaxHelper
{
    private readonly ITypeConversionService mConversionService;
    private readonly IMemberService mMemberService;
    private readonly ISensitiveDataService mSensitiveDataService;

    public ComponentPropertySyntaxHelper(ITypeConversionService conversionService, IMemberService memberService, ISensitiveDataService sensitiveDataService)
    {
        mMemberService = memberService;
        mSensitiveDataService = sensitiveDataService;
        mConversionService = conversionService;
    }

    public void CreatePropertyAssignments(NewSyntax newSyntax, IComponent component)
    {
        if (newSyntax == null)
        {
            throw new ArgumentNullException(nameof(newSyntax));
        }

        if (component == null)
        {
            throw new ArgumentNullException(nameof(component));
        }

        // The Sensitive flag comes from the sensitive data service, not from any property, and is
        // added before the property loop runs.
        if (this.mSensitiveDataService.IsSensitive(component))
        {
            AssignmentSyntax sensitiveSyntax = new AssignmentSyntax(new IdentifierSyntax("Sensitive"), new BooleanLiteralSyntax(true));
            newSyntax.Body.Add(sensitiveSyntax, 1, true);
            sensitiveSyntax.AddAfter(new SemiColonToken());
        }

        foreach (PropertyInfo property in GetProperties(component))
        {
            if (property.CanWrite
                && this.mConversionService.CanConvert(property.PropertyType, typeof(string))
                && this.mConversionService.CanConvert(typeof(string), property.PropertyType))
            {
                object propertyValue = property.GetValue(component);

                //If the component doesn't have a DefaultValue attribute, use the default value of the type
                object defaultValue;
                // A DefaultValue attribute takes precedence over the type's own default value.
                var defaultValueAttr = property.GetCustomAttribute<DefaultValueAttribute>();
                if (defaultValueAttr != null)
                {
                    defaultValue = defaultValueAttr.Value;
                }
                else
                {
                    // Value types get their zero value, so an int property without the attribute
                    // holding 0 is skipped, while one holding 5 is written as "Name = 5;".
                    // Reference types default to null, which the check below treats as "always
                    // write".
                    defaultValue = property.PropertyType.IsValueType
                        ? Activator.CreateInstance(property.PropertyType)
                        : null;
                }

                // Calling Equals on the default keeps a null current value from being
                // dereferenced. A null value with a non-null default is written as a null literal.
                if (defaultValue == null || !defaultValue.Equals(propertyValue))
                {
                    Syntax syntax;

                    //Avoid creating an empty securestring, instead use null
                    if (propertyValue == null || (propertyValue as SensitiveData)?.Data is {Length: 0})
                    {
                        syntax = new NullLiteralSyntax();
                    }
                    else
                    {
                    // Type checks compare the exact property type, so string, bool, DateTime and
                    // Color need an exact match, and numbers are recognized through IsNumber.
                    if (property.PropertyType == typeof(string))
                    {
                        syntax = new StringLiteralSyntax(propertyValue);
                    }
                    else if (property.PropertyType.IsNumber())
                    {
                        syntax = new NumericLiteralSyntax(propertyValue);
                    }
                    else if (property.PropertyType == typeof(bool))
                    {
                        syntax = new BooleanLiteralSyntax(propertyValue);
                    }
                    else if (property.PropertyType == typeof(DateTime))
                    {
                        syntax = new DateTimeLiteralSyntax(propertyValue);
                    }
                    else if (property.PropertyType == typeof(Color))
                    {
                        syntax = new ColorLiteralSyntax(propertyValue);
                    }
                    else
                    {
                        // The converted text is written unquoted as an identifier, not as a string
                        // literal.
                        var strPropertyValue = this.mConversionService.Convert<string>(propertyValue);
                        syntax = new IdentifierSyntax(strPropertyValue);
                    }
                    }

                    var propertyAssignmentSyntax = new AssignmentSyntax(new IdentifierSyntax(property.Name), syntax);
                    newSyntax.Body.Add(propertyAssignmentSyntax, 1, true);
                    propertyAssignmentSyntax.AddAfter(new SemiColonToken());
                }
            }
        }

        // The trailing new line is added even when no assignment was written.
        newSyntax.Body.AddNewLine();
    }

    /// <summary>
    /// A TypeProxy is read through plain reflection over TypeProxy's public instance properties.
    /// All other components go through the member service, which includes static and design
    /// properties that are both readable and writable.
    /// </summary>
    private IEnumerable<PropertyInfo> GetProperties(IComponent comp)
    {
        if (comp is TypeProxy)
        {
            return typeof(TypeProxy).GetProperties(
                BindingFlags.Instance | BindingFlags.Public);
        }
        else
        {
            return this.mMemberService.GetProperties(
                comp,
                MemberFlags.Instance | MemberFlags.Static | MemberFlags.Public |
                MemberFlags.IDesignProperties, PropertyFlags.Read | PropertyFlags.Write);
        }
    }
}
