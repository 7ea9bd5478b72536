/*
 * A UserControl used as a property-grid field editor. When its DataContext becomes a Telerik
 * PropertyDefinition and ViewModelType is set, it resolves a BaseEditorViewModel from
 * ViewModelLocator, gives it the definition, initializes it and makes it the new DataContext. For
 * any other data context, it installs a Loaded trigger that copies the control's actual height and
 * width into the data context's Height and Width. On Loaded, IsEditorDirty is bound two-way to the
 * data context; each rise to true is reset to false, refreshes the parent PropertyGridField and
 * notifies its grid. Unloaded disposes the resolved view model and removes the handlers and the
 * trigger unless RdpRemoteDisconnect is true.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Xaml.Behaviors;
using Microsoft.Xaml.Behaviors.Core;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Core.UI.Behaviors;
using Torrovio.Core.UI.Extensions;
using Torrovio.Core.UI.ViewModels;
using Telerik.Windows.Controls.Data.PropertyGrid;

namespace Torrovio.Core.UI.Controls
{
	public class EditorViewControl : UserControl, IRdpSessionAwareControl
	{
		/// <summary>
		/// The metadata supplies only a change callback, so the default is false.
		/// </summary>
		public static readonly DependencyProperty IsEditorDirtyProperty = DependencyProperty.Register("IsEditorDirty", typeof(bool), typeof(EditorViewControl), new PropertyMetadata(OnIsEditorDirtyChanged));

		public bool IsEditorDirty
		{
			get { return (bool)GetValue(IsEditorDirtyProperty); }
			set { SetValue(IsEditorDirtyProperty, value); }
		}

		public static readonly DependencyProperty LocationProperty = DependencyProperty.Register("Location", typeof(Point), typeof(EditorViewControl));

		/// <summary>
		/// Gets/Sets Location property.
		/// </summary>
		public Point Location
		{
			get { return (Point)GetValue(LocationProperty); }
			set { SetValue(LocationProperty, value); }
		}

		public static readonly DependencyProperty ViewModelTypeProperty = DependencyProperty.Register("ViewModelType", typeof(Type), typeof(EditorViewControl));

		/// <summary>
		/// The editor's view model type: given a grid field's <see cref="PropertyDefinition"/> as data context, the control
		/// takes this view model from the container, initializes it for the definition and shows it instead.
		/// </summary>
		public Type ViewModelType
		{
			get { return (Type)GetValue(ViewModelTypeProperty); }
			set { SetValue(ViewModelTypeProperty, value); }
		}

		/// <summary>
		/// Points at the trigger added by SetLoadedTrigger so that unloading can remove exactly
		/// that trigger.
		/// </summary>
		private Microsoft.Xaml.Behaviors.EventTrigger mLoadedEventTrigger;
		/// <summary>
		/// Set only when the view model comes from ViewModelLocator; this control disposes it on
		/// unload.
		/// </summary>
		private BaseEditorViewModel mViewModel;

		public EditorViewControl()
		{
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;

			DataContextChanged += OnDataContextChanged;

			RdpSessionSupport.SetEnabled(this, true);
		}

		#region IRdpSessionAwareControl

		public bool RdpRemoteDisconnect { get; set; }

		#endregion

		#region Protected Methods

		/// <summary>
		/// Unlike the button controls here, this also detaches OnLoaded and DataContextChanged.
		/// After such an unload, a later load binds nothing, and data context changes no longer
		/// swap in a view model.
		/// </summary>
		protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (RdpRemoteDisconnect)
			{
				return;
			}

			Loaded -= OnLoaded;
			Unloaded -= OnUnloaded;
			DataContextChanged -= OnDataContextChanged;
			mViewModel?.Dispose();
			mViewModel = null;

			if (mLoadedEventTrigger != null)
			{
				Interaction.GetTriggers(this).Remove(mLoadedEventTrigger);
				mLoadedEventTrigger = null;
			}
		}

		protected virtual void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (DesignerProperties.GetIsInDesignMode(this))
			{
				return;
			}

			// Source is the DataContext at the moment of loading, so later data context changes do
			// not move this binding. TwoWay mode lets the callback's reset to false write back to
			// the data context.
			SetBinding(IsEditorDirtyProperty, new Binding("IsEditorDirty") { Mode = BindingMode.TwoWay, Source = DataContext });
			// A resource reference, so the border follows later changes to the resource
			// "TorrovioSeparatorBrush".
			SetResourceReference(BorderBrushProperty, "TorrovioSeparatorBrush");
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Setting DataContext to the view model raises this handler again. In that second pass
		/// NewValue is the view model rather than a PropertyDefinition, so it falls through to the
		/// trigger path with the view model as the trigger's target.
		/// </summary>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// If GetService returns anything other than a BaseEditorViewModel, the
			// PropertyDefinition itself stays as the data context and gets the size trigger.
			if (e.NewValue is PropertyDefinition propertyDefinition && ViewModelType != null
				&& ViewModelLocator.GetService(ViewModelType) is BaseEditorViewModel viewModel)
			{
				viewModel.PropertyDefinition = propertyDefinition;
				viewModel.Initialize();
				mViewModel = viewModel;
				DataContext = viewModel;
				return;
			}

			// Clears every trigger attached to this control, not only its own, so repeated data
			// context changes never stack Loaded triggers.
			Interaction.GetTriggers(this).Clear();
			SetLoadedTrigger();
		}

		private void SetLoadedTrigger()
		{
			if (DataContext == null)
			{
				return;
			}

			// When invoked, ChangePropertyAction sets the named property on TargetObject to its
			// Value, which is bound here to this control's ActualHeight.
			var heightTrigger = new ChangePropertyAction
			{
				TargetObject = DataContext,
				PropertyName = "Height"
			};
			BindingOperations.SetBinding(heightTrigger, ChangePropertyAction.ValueProperty, new Binding("ActualHeight") { Source = this });

			var changePropertyWidthAction = new ChangePropertyAction
			{
				TargetObject = DataContext,
				PropertyName = "Width",
			};
			BindingOperations.SetBinding(changePropertyWidthAction, ChangePropertyAction.ValueProperty, new Binding("ActualWidth") { Source = this });

			// With no source name given, the trigger listens to this control's own Loaded event. A
			// control that is already loaded when the trigger is added copies its size only on its
			// next load.
			mLoadedEventTrigger = new Microsoft.Xaml.Behaviors.EventTrigger
			{
				EventName = "Loaded"
			};

			mLoadedEventTrigger.Actions.Add(heightTrigger);
			mLoadedEventTrigger.Actions.Add(changePropertyWidthAction);

			Interaction.GetTriggers(this).Add(mLoadedEventTrigger);
		}

		/// <summary>
		/// Only a change to true does anything. The reset to false re-enters this callback with
		/// false and returns at once. If the parent is not a PropertyGridField, the value stays
		/// true, and later writes of true raise no change and so no refresh.
		/// </summary>
		private static void OnIsEditorDirtyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
		{
			//If "eventArgs.NewValue" is false, there is no need to do anything. 
			if (!(bool)eventArgs.NewValue)
			{
				return;
			}

			//Make sure the "dependencyObject" is a editor control.
			var editorControl = dependencyObject as EditorViewControl;
			if (editorControl != null)
			{
				//Editor control's parent is PropertyGridField.
				var editField = editorControl.Parent as PropertyGridField;
				if (editField != null)
				{
					//Reset the "IsEditorDirty" value to false and trigger Refresh and Edited event on PropertyGridField.
					editorControl.IsEditorDirty = false;
					// Trace: the view model sets IsEditorDirty to true, the binding pushes true
					// here, the value is reset to false (written back to the view model), and then
					// the field refreshes and the grid is notified when it implements
					// ITelerikPropertyGrid.
					editField.Refresh();
					if (editField.ParentPropertyGrid is ITelerikPropertyGrid pg)
					{
						pg.NotifyPropertyEdited(editField);
					}
				}
			}
		}

		#endregion
	}
}
