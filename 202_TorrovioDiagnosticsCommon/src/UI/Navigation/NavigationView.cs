/*
 * Wraps a navigation user control and the diagnostics views it steps through. Instances come only
 * from the nested Builder. The Builder creates the control, collects views and can hook an
 * external navigation manager. On Build it hands the views to the UtilityNavigationViewModel that
 * must already be the control's DataContext. NavigateView later drives that same view model
 * forward to a named view.
 */
using System.Windows.Controls;
using Torrovio.Diagnostics.Common.Interfaces;
using Torrovio.Diagnostics.Common.ViewModels;

namespace Torrovio.Diagnostics.Common.UI.Navigation;

public class NavigationView : INavigationView
{
    private const string CLASS_NAME = nameof(NavigationView);

    public UserControl View { get; private set; }

    public List<IDiagnosticsView> NavViews { get; private set; }

    public void NavigateView(string viewName)
    {
        string function = $"{CLASS_NAME}.{nameof(NavigateView)}";

        UtilityNavigationViewModel vm = View.DataContext as UtilityNavigationViewModel;
        if (vm == null)
        {
            throw new ApplicationException($"{function}: LightInject failed to set the UtilityNavigationViewModel on the View: {View}");
        }

        // Checked before any move, so an unknown name throws without calling NavForward.
        if (!vm.NavViews.Any(view => view.ViewName == viewName))
        {
            throw new ApplicationException(viewName + " doesn't exist");
        }

        // Calls NavForward once for each view ahead of the first name match in the view model's
        // list; a target at index 2 gives two calls. The count is the same whichever view is
        // currently shown.
        foreach (IDiagnosticsView navView in vm.NavViews)
        {
            if (navView.ViewName == viewName)
            {
                break;
            }

            vm.NavForward();
        }
    }

    public string ViewName { get; } = "Navigation View";

    private NavigationView()
    {
    }

    public class Builder
    {
        private NavigationView mNavView;

        public Builder()
        {
            // Build and UseExternalNavigationControl throw unless the control already carries a
            // UtilityNavigationViewModel as its DataContext.
            mNavView = new NavigationView { View = new UtilityNavigationView() };
        }

        public INavigationView Build()
        {
            string function = $"{CLASS_NAME}.{nameof(Build)}";

            UtilityNavigationViewModel vm = mNavView.View.DataContext as UtilityNavigationViewModel;
            if (vm == null)
            {
                throw new ApplicationException(function + ": LightInject failed to set the UtilityNavigationViewModel on the NavigationView");
            }

            if (mNavView.NavViews == null || mNavView.NavViews.Count == 0)
            {
                throw new InvalidOperationException("NavigationView has to contain at least one DiagnosticsView");
            }

            // Passes the builder's own list instance. Building again returns the same
            // NavigationView and initializes the view model a second time.
            vm.InitNavViews(mNavView.NavViews);

            return mNavView;
        }

        public Builder AddNavView(IDiagnosticsView navView)
        {
            if (mNavView.NavViews == null)
            {
                // Created on the first add; duplicates are kept in call order.
                mNavView.NavViews = new();
            }

            mNavView.NavViews.Add(navView);

            return this;
        }

        public Builder UseExternalNavigationControl(INavigationViewManager navigationManager)
        {
            string function = $"{CLASS_NAME}.{nameof(UseExternalNavigationControl)}";

            if (navigationManager == null)
            {
                throw new InvalidOperationException("Don't call UseExternalNavigationControl if an external navigation manager is not needed");
            }

            // At least two views must already be added, so AddNavView has to be called twice
            // before this.
            if (mNavView.NavViews == null || mNavView.NavViews.Count <= 1)
            {
                throw new InvalidOperationException("Add at least 2 NavViews before setting up external navigation control");
            }

            UtilityNavigationViewModel vm = mNavView.View.DataContext as UtilityNavigationViewModel;
            if (vm == null)
            {
                throw new ApplicationException(function + ": LightInject failed to set the UtilityNavigationViewModel on the NavigationView");
            }

            vm.UseExternalNavigationControl(navigationManager);
            return this;
        }
    }
}
