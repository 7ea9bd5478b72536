#region Namespace

using System;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

#endregion

namespace Torrovio.Studio.UI.ViewModels
{
    /// <summary>
    /// Base class for a UI declared as a content - able to be displayed in a content presenter.
    /// </summary>
    public abstract class ContentBindableBase : BindableBase, IContentProviderViewModel, IDisposable
    {
        /// <summary>
        /// The container.
        /// </summary>
        public abstract IDIContainer Container { get; }

        /// <summary>
        /// The id
        /// </summary>
        public abstract string Id { get; }

        /// <summary>
        /// The additional model data.
        /// </summary>
        public abstract object Data { get; }

        /// <summary>
        /// Initialize.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="data">The data.</param>
        public abstract void Initialize(IDIContainer container, object data);

        /// <summary>
        /// Dispose
        /// </summary>
        public abstract void Dispose();


        /// <summary>
        /// A new instance of <see cref="ContentBindableBase"/> class.
        /// </summary>
        protected ContentBindableBase()
        { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="serviceProvider"></param>
        public ContentBindableBase(IDIProvider serviceProvider) : base(serviceProvider)
        { }
    }
}
