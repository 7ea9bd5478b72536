/*
 * Instance-scoped hub through which the toolbox window and its panels share state and raise
 * events. Each Notify method first stores the new value where a matching property exists and then
 * raises its event, so handlers can read either the event args or the property. The service also
 * finds toolbox manager controls by reflection on the first call to GetToolboxManagers or
 * GetContentControl. It caches their types and creates a requested one through the DI provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace Torrovio.Toolbox.Services
{
	[Service ( typeof(IManageToolboxWindowService), ServiceType.InstanceService, SupportedContainers.RaltaRixStudio )]
	public class ManageToolboxWindowService : IManageToolboxWindowService
	{
		private readonly IDIProvider mDIProvider;

		public ManageToolboxWindowService ( IDIProvider diProvider )
		{
			mDIProvider = diProvider;
		}

		public event EventHandler<AssemblyChangedEventArgs>        AssemblyChanged;
		public event EventHandler                                  WindowClosed;
		public event EventHandler<SelectedItemChangedEventArgs>    SelectedComponentsChanged;
		public event EventHandler<SelectedItemChangedEventArgs>    SelectedStaticMembersChanged;
		public event EventHandler<SearchTextChangedEventArgs>      SearchTextChanged;

		/// <summary>
		/// ToolboxFilter and SelectedSource are plain state; nothing here raises an event when they
		/// change.
		/// </summary>
		public ToolboxCategoryFilter   ToolboxFilter       { get; set; }
		public IAssembly               SelectedAssembly    { get; set; }
		public string                  SelectedSource      { get; set; }
		public string                  SearchText          { get; set; }

		public void NotifyWindowClosed ( )
		{
			WindowClosed?.Invoke(this, new EventArgs());
		}

		public void NotifyAssemblyChanged ( IAssembly assembly )
		{
			SelectedAssembly = assembly;
			AssemblyChanged?.Invoke(this, new AssemblyChangedEventArgs( assembly ));
		}

		public void NotifySearchTextChanged ( string searchText )
		{
			SearchText = searchText;
			SearchTextChanged?.Invoke(this, new SearchTextChangedEventArgs( searchText ));
		}

		public IEnumerable<Type> GetToolboxManagers ( )
		{
			// Initialize runs the reflection scan only once, and later calls return the cached
			// list.
			Initialize();
			return ToolboxManagerTypes;
		}

		public IToolboxManagerControl GetContentControl( Type type )
		{
			if (type == null) throw new ArgumentNullException( "type" );

			Initialize();
			// Only types found by the scan can be created, so any other type passed in yields null
			// instead of an instance.
			if (!ToolboxManagerTypes.Contains( type ))
				return null;

			// ToolboxManagerTypes can be replaced from derived or same-assembly code, so list
			// membership alone doesn't prove the type implements the interface.
			if (!typeof(IToolboxManagerControl).IsAssignableFrom( type )) {
				return null;
			}

			// The DI provider builds the instance and so resolves its constructor dependencies; a
			// result that is not a ContentControl becomes null through the as cast.
			var control = mDIProvider.GetInstance( type ) as ContentControl;

			// Initialize the loaded control, if a data context with it and it implements IStartupInitialization.
			if (control.DataContext is IStartupInitialization initialization) {
				initialization.Initialize();
			}

			return control as IToolboxManagerControl;
		}

		public void NotifySelectedComponentsChanged ( int count )
		{
			SelectedComponentsChanged?.Invoke(this, new SelectedItemChangedEventArgs(count));
		}

		public void NotifySelectedStaticMembersChanged ( int count )
		{
			SelectedStaticMembersChanged?.Invoke(this, new SelectedItemChangedEventArgs(count));
		}

		protected internal bool Initialized { get; set; }

		/// <summary>
		/// The flag is set only after PopulateDictionary returns, so an exception during the scan
		/// leaves it false and the next call scans again.
		/// </summary>
		protected internal void Initialize ( )
		{
			if (!Initialized) {
				PopulateDictionary();
				Initialized = true;
			}
		}

		protected internal void PopulateDictionary ( )
		{
			// Replaces any earlier list instead of appending to it, so a repeated call doesn't
			// duplicate entries.
			ToolboxManagerTypes = new List<Type>();

			// Scans only the assembly this service is compiled into and keeps concrete classes
			// that implement IToolboxManagerControl, which skips interfaces and abstract bases.
			var types = Assembly.GetExecutingAssembly().GetTypes().Where( t => (t.IsClass && !t.IsAbstract) &&
																			   typeof(IToolboxManagerControl).IsAssignableFrom( t ) );
			ToolboxManagerTypes.AddRange( types );
		}

		protected internal List<Type> ToolboxManagerTypes { get; set; }
	}
}
