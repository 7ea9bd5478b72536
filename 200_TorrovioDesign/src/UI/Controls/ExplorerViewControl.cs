using Torrovio.Core.UI.Controls;
using System.Windows;

namespace Torrovio.Design.UI.Controls
{
	/// <summary>
	/// Base of the studio's explorer views (toolbox, object explorer): tells a view when its data context
	/// (its view model) changes, and carries whether the view stands in the quick add window.
	/// </summary>
	public class ExplorerViewControl : TorrovioUserControl
	{
		public static readonly DependencyProperty QuickAddProperty =
			DependencyProperty.Register(nameof(QuickAdd), typeof(bool), typeof(ExplorerViewControl), new PropertyMetadata(false));

		public ExplorerViewControl()
		{
			this.DataContextChanged += this.OnDataContextChanged;
		}

		public bool QuickAdd
		{
			get => (bool)this.GetValue(QuickAddProperty);
			set => this.SetValue(QuickAddProperty, value);
		}

		protected virtual void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
		}
	}
}
