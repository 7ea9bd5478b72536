/*
 * Maps PropertyReturnType values to CLR types with a fixed table: String maps to string, Number to
 * int, and any other value to null.
 */
using Torrovio.Design.Models;
using RaltaRix;
using Torrovio.RaltaRix;
using System;
using System.Collections.Generic;

namespace Torrovio.Applications.Design.Services
{
    /// <summary>
    /// A service that handles converting <see cref="PropertyReturnType"/> enums to their corresponding <see cref="Type"/>.
    /// </summary>
    [Service(typeof(IPropertyReturnTypeService), ServiceType.UI, SupportedContainers.WPFDesigner)]
    public class PropertyReturnTypeService : IPropertyReturnTypeService
    {
        /// <summary>
        /// Each instance builds its own table, and nothing changes the table after construction.
        /// </summary>
        private readonly Dictionary<PropertyReturnType, Type> mReturnTypeDictionary = new Dictionary<PropertyReturnType, Type>()
        {
            { PropertyReturnType.String, typeof(string) },
            { PropertyReturnType.Number, typeof(int) }
        };

        /// <inheritdoc/>
        public Type GetReturnType(PropertyReturnType propertyReturnType)
        {
            // An unmapped value yields null rather than throwing.
            if (mReturnTypeDictionary.TryGetValue(propertyReturnType, out Type returnType))
            {
                return returnType;
            }

            return null;
        }
    }
}
