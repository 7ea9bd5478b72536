/*
 * Event data naming a designer by its component identity, together with the designer control and
 * its optional view model.
 */
using System;
using System.Windows.Controls;

using RaltaRix.Design;

using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Plugin.DesignerServices
{
	public class DesignerEventArgs : EventArgs
	{
		/// <summary>
		/// Id of the Designer
		/// </summary>
		public ComponentIdentity Id { get; }

		public ContentControl Designer { get; }

		public IContentProviderViewModel ViewModel { get; }

		/// <summary>
		/// Rejects a null or empty id and a null designer; viewModel is stored as given and may be
		/// null.
		/// </summary>
		public DesignerEventArgs(ComponentIdentity id, ContentControl designer, IContentProviderViewModel viewModel)
		{
			if (ComponentIdentity.IsNullOrEmpty(id))
			{ throw new ArgumentNullException(nameof(id)); }

			Id = id;
			Designer = designer ?? throw new ArgumentNullException(nameof(designer));
			ViewModel = viewModel;
		}
	}
}
