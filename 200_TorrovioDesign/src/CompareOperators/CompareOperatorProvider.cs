/*
 * Finds every ICompareOperator service in its own assembly through IServiceDiscovery and answers
 * queries from that set. Discovery is lazy: both lookups call VerifyInitialized, which runs
 * Initialize once and then sets mInitialized. GetOperators narrows the set to operators that
 * support a type and carry a Relationship attribute, sorted by its Order. GetOperator picks an
 * operator by Id.
 */
using Torrovio.Testing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.CompareOperators
{
    /// <summary>The default provider for ICompareOperator</summary>
    [Service(typeof(ICompareOperatorProvider), ServiceType.Singleton, SupportedContainers.Desktop | SupportedContainers.Network)] // the containers of its user, TestCaseResultValidator
    public class CompareOperatorProvider : ICompareOperatorProvider, IStartupInitialization
    {
        private readonly IServiceDiscovery mServiceDiscovery;

        /// <summary>
        /// Filled by Initialize; until then it is null.
        /// </summary>
        private IEnumerable<ICompareOperator> mCompareOperators;
        private bool mInitialized;

        /// <summary>Initializes a new instance of the CompareOperatorProvider class</summary>
        /// <param name="serviceDiscovery"></param>
        public CompareOperatorProvider(IServiceDiscovery serviceDiscovery)
        {
            mServiceDiscovery = serviceDiscovery;
        }

        /// <summary>Gets compare operators that support a particular type</summary>
        /// <param name="type">The requested type.</param>
        /// <returns>An ordered enumerable of CompareOperators</returns>
        /// <exception cref="ArgumentNullException"/>
        public IEnumerable<ICompareOperator> GetOperators(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            VerifyInitialized();

            // Operators without a Relationship attribute are never offered. For typeof(int), the
            // four numeric ordering operators are included, while IsNull and IsNotNull are left
            // out because they reject primitives.
            return mCompareOperators?.Where(compareOperator => compareOperator.SupportsType(type) && compareOperator.GetType().GetCustomAttribute<RelationshipAttribute>() != null).OrderBy(o => o.GetType().GetCustomAttribute<RelationshipAttribute>().Order);
        }

        /// <summary>Gets the specified operator by id</summary>
        /// <param name="operatorId">The operator's id to look for.</param>
        /// <returns>The operator with the specified id, null if not found if found</returns>
        public ICompareOperator GetOperator(CompareOperator operatorId)
        {
            VerifyInitialized();

            // Returns the first match, or null when no operator has that Id.
            return mCompareOperators?.FirstOrDefault(op => op.Id == operatorId);
        }

        /// <inheritdoc />
        public void Initialize()
        {
            // Looks up ICompareOperator services by this assembly's simple name. Calling
            // Initialize directly leaves mInitialized false, so the first query runs discovery
            // again.
            mCompareOperators = mServiceDiscovery.GetServices(GetType().Assembly.GetName().Name, true, new[] { typeof(ICompareOperator) }).Cast<ICompareOperator>();
        }

        /// <summary>The initialization verification.</summary>
        public void VerifyInitialized()
        {
            if (mInitialized)
            {
                return;
            }

            Initialize();
            mInitialized = true;
        }
    }
}
