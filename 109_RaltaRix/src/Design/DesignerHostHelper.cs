/*
 * Wraps IDesignerHost component creation and destruction using static state shared across the
 * process: a list of components being destroyed, which stops re-entrant destroys, and a counter
 * that suppresses delete confirmation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using RaltaRix.Diagnostics;

namespace RaltaRix.Design
{
	public static class DesignerHostHelper
	{
		#region Fields
		private static readonly List<IComponent> mDestroyingComponents =
			new List<IComponent>();
		/// <summary>
		/// Nesting depth of Begin/EndSuppressDeleteConfirmation; each Begin needs a matching End,
		/// and SuppressDeleteConfirmation stays true while any pair is open.
		/// </summary>
		private static int mSuppressConfirmationCount;
		#endregion //Fields

		#region Exposed Methods
		public static void BeginSuppressDeleteConfirmation()
		{
			mSuppressConfirmationCount++;
		}
		public static void EndSuppressDeleteConfirmation()
		{
			mSuppressConfirmationCount--;
		}
		public static bool SuppressDeleteConfirmation
		{
			get { return mSuppressConfirmationCount > 0; }
		}
		/// <summary>
		/// Returns true when the host destroyed the component or it was already being destroyed,
		/// and false when DeleteAbortedException or CheckoutException.Canceled stops it. Any other
		/// exception is published and rethrown.
		/// </summary>
		public static bool DestroyComponent(IDesignerHost designerHost, IComponent component)
		{
			bool observeException = false;

			try
			{
				// A re-entrant call for the same component, such as one made from an event raised
				// during the destroy, returns at once.
				if (mDestroyingComponents.Contains(component))
				{
					Diagnostic.TraceWarning(TraceCategory.DESIGNER, designerHost.RootComponent as IDesignComponent,
						component, "Component already in process of being destroyed.");
					return true;
				}
				lock (mDestroyingComponents)
				{
					// The entry is removed in finally, so a failed destroy doesn't block a later
					// attempt on the same component.
					mDestroyingComponents.Add(component);
				}
				try
				{
					designerHost.DestroyComponent(component);
					observeException = true;
				}
				finally
				{
					lock (mDestroyingComponents)
					{
						mDestroyingComponents.Remove(component);
					}
				}
			}
			catch (DeleteAbortedException)
			{
			}
			catch (Exception ex)
			{
				if (!ReferenceEquals(ex, CheckoutException.Canceled))
				{
					Diagnostic.PublishException(ex);
					throw;
				}
			}
			return observeException;
		}

		public static IComponent CreateComponent(IDesignerHost designerHost, Type componentClass, BeforeAddCallback beforeAddCallback, Object[] callbackInfo)
		{
			if (designerHost == null)
				throw new ArgumentNullException(nameof(designerHost));

			IComponent result = DesignerHostHelper.CreateComponent(componentClass);
			// The callback runs before Container.Add, so the component can be set up before the
			// host sites it.
			if (beforeAddCallback != null)
				beforeAddCallback(result, callbackInfo);
			designerHost.Container.Add(result);
			return result;
		}
		public static IComponent CreateComponent(IDesignerHost designerHost, Type componentClass, CreateComponentCallback createCallback, Object[] callbackInfo)
		{
			if (designerHost == null)
				throw new ArgumentNullException(nameof(designerHost));

			if (createCallback == null)
				throw new ArgumentNullException(nameof(createCallback));

			IComponent result = createCallback(componentClass, callbackInfo);
			designerHost.Container.Add(result);
			return result;
		}
		public static IComponent CreateComponent(IDesignerHost designerHost, Type componentClass,
			string name, CreateComponentCallback createCallback, Object[] callbackInfo)
		{
			if (designerHost == null)
				throw new ArgumentNullException(nameof(designerHost));

			if (createCallback == null)
				throw new ArgumentNullException(nameof(createCallback));

			IComponent result = createCallback(componentClass, callbackInfo);
			designerHost.Container.Add(result, name);
			return result;
		}
		#endregion //Exposed Methods


		#region Implemented Methods
		/// <summary>
		/// NonPublic binding lets components with non-public parameterless constructors be created.
		/// </summary>
		private static IComponent CreateComponent(Type componentClass)
		{
			return (IComponent)Activator.CreateInstance(componentClass,
				BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, null, null);
		}
		#endregion //Implemented Methods
	}

}
