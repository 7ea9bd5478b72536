/*
 * Dialog view model that lets the user edit a list of query parameters through a method descriptor
 * built at run time. InitializeDialog takes the caller's parameter models and builds a synthetic
 * method whose parameters carry their names and resolved types. It then seeds the descriptor with
 * each model's value, or the type's default when the model has none. TestQueryExecute reads the
 * edited values back by list index, writes them into the same models as strings, and publishes the
 * list as Result before asking the window to close. Errors that the property grid reports through
 * ErrorCommand are recorded on the base class and block the test command while any remain.
 */
using RaltaRix.ApplicationFramework;
using RaltaRix.TypeManagement;
using Torrovio.Applications.Design.Services;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;
using Torrovio.Studio.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using RaltaRix.DynamicMembers;
using System.Reflection;

namespace Torrovio.Applications.Design.ViewModels
{
    [Service(typeof(QueryParametersViewModel))]
    public class QueryParametersViewModel : ModelBindableBase, IDialogResultProvider<IEnumerable<ControlQueryParameterModel>>, IDialogInitializer
    {
        /// <summary>
        /// Turns the synthetic method built in GetMethodDescriptor into the editable descriptor.
        /// </summary>
        private readonly IMethodDescriptorFactory mMethodDescriptorFactory;
        /// <summary>
        /// Maps each model's Type to the runtime type its descriptor parameter gets.
        /// </summary>
        private readonly IQueryParameterTypeService mQueryParameterTypeService;
        private readonly ITypeConversionService mTypeConversionService;
        private bool mCloseWindow;
        private IMethodDescriptor mMethodDescriptor;
        /// <summary>
        /// Parameters of the synthetic method, filled by GetMethodDescriptor, so InitializeDialog
        /// must call that before it loops over this array.
        /// </summary>
        private ParameterInfo[] mParameterInfos;

        [ExcludeFromCodeCoverage]
        public QueryParametersViewModel()
        {
            // Leaves the services and commands unset, so an instance built this way cannot run any
            // command.
            Result = null;
            MethodDescriptor = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryParametersViewModel"/> class using request values.
        /// </summary>
        /// <param name="commandFactory">The service used to create commands.</param>
        /// <param name="methodDescriptorFactory">Service used to access the method descriptor</param>
        /// <param name="queryParameterTypeService">service query parameter type</param>
        /// <param name="typeConversionService">Service used to convert parameter values.</param>
        public QueryParametersViewModel(
            ICommandFactory commandFactory,
            IMethodDescriptorFactory methodDescriptorFactory,
            IQueryParameterTypeService queryParameterTypeService,
            ITypeConversionService typeConversionService
            )
        {
            mMethodDescriptorFactory = methodDescriptorFactory;
            mQueryParameterTypeService = queryParameterTypeService;
            mTypeConversionService = typeConversionService;
            TestQueryCommand = commandFactory.CreateCommand(TestQueryExecute);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
            // The test and cancel commands can always run, but ErrorCommand runs only when
            // ErrorCanExecute accepts the argument.
            ErrorCommand = commandFactory.CreateCommand(ErrorExecute, ErrorCanExecute);
        }

        /// <summary>
        /// Gets or sets whether the window should be closed [requesting feature].
        /// </summary>
        public bool CloseWindow
        {
            get
            {
                return mCloseWindow;
            }

            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        /// <summary>
        /// Gets or sets descriptor of the method.
        /// </summary>
        public IMethodDescriptor MethodDescriptor
        {
            get
            {
                return mMethodDescriptor;
            }
            set
            {
                mMethodDescriptor = value;
                RaisePropertyChanged(nameof(MethodDescriptor));
            }
        }

        /// <summary>
        /// Gets or sets the initial query parameters
        /// </summary>
        public IList<ControlQueryParameterModel> Parameters { get; set; }

        /// <summary>
        /// Gets the command used for executing test query.
        /// </summary>
        public ICommand TestQueryCommand { get; }

        /// <summary>
        /// Gets the command used for cancel query parameters.
        /// </summary>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Gets the command used for PropertyGrid validation error.
        /// </summary>
        public ICommand ErrorCommand { get; set; }

        /// <summary>
        /// Initializes the dialog with request values.
        /// </summary>
        /// <param name="argument">The request value.</param>
        public void InitializeDialog(object argument)
        {
            if (argument is null)
                throw new ArgumentNullException(nameof(argument));

            // Any argument that does not implement IList<ControlQueryParameterModel> becomes null
            // here and is rejected just below.
            Parameters = argument as IList<ControlQueryParameterModel>;
            if (Parameters is null)
            {
                throw new ArgumentException($"Expected argument to be of {typeof(IList<ControlQueryParameterModel>)} type.");
            }

            MethodDescriptor = GetMethodDescriptor();
            foreach (var parameterInfo in mParameterInfos)
            {
                // Models are matched to descriptor parameters by name.
                var param = Parameters.FirstOrDefault(p => p.Name == parameterInfo.Name);
                // A model with no value gets the type's default, so an int parameter starts at 0
                // while a string parameter starts as null.
                object value = (param?.Value) ?? (parameterInfo.ParameterType.IsValueType ? Activator.CreateInstance(parameterInfo.ParameterType) : null);
                // TestQueryExecute reads values back by the model's index in Parameters, so this
                // relies on Position equalling that index.
                MethodDescriptor.SetValue(parameterInfo.Position, value);
            }
        }

        /// <summary>
        /// Gets the test query result.
        /// </summary>
        public IEnumerable<ControlQueryParameterModel> Result { get; set; }

        /// <summary>
        /// Executes the request [requesting feature].
        /// </summary>
        /// <param name="parameter"> Command parameter.</param>
        protected internal void TestQueryExecute(object parameter)
        {
            // Stops while the property grid still has an unresolved validation error, which leaves
            // the dialog open and Result unchanged.
            if (!Validate())
                return;
            foreach (var item in Parameters)
            {
                var value = MethodDescriptor.GetValue(Parameters.IndexOf(item));
                
                //converting the values to string using the type conversion service to maintain consistency
                item.Value = mTypeConversionService.ConvertTo(value, typeof(string)) as string;

            }
            // Result is the caller's own list, so the caller's models have already been changed in
            // place.
            Result = Parameters;
            CloseWindow = true;
        }

        /// <summary>
        /// Determines whether the command can be executed.
        /// </summary>
        /// <param name="parameter">The command parameter</param>
        /// <returns>
        /// Returns <see langword="true" /> if command can be executed; otherwise <see langword="false" />.
        /// </returns>
        protected internal bool ErrorCanExecute(object parameter)
        {
            // Only property grid validation events can trigger ErrorExecute.
            return parameter is PropertyGridValidationErrorEventArgs;
        }

        /// <summary>
        /// Executes the error command.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        protected internal void ErrorExecute(object parameter)
        {
            var args = parameter as PropertyGridValidationErrorEventArgs;
            // Added records the error under the property's name, Removed clears that property's
            // errors, and any other action is ignored.
            if (args.Action == ValidationErrorEventAction.Added)
            {
                RaiseError(args.PropertyName, args.Error);
            }
            else if (args.Action == ValidationErrorEventAction.Removed)
            {
                ClearErrors(args.PropertyName);
            }
        }

        /// <summary>
        /// Executes the request [requesting feature].
        /// </summary>
        /// <param name="parameter"> Command parameter.</param>
        protected internal void CancelExecute(object parameter)
        {
            CloseWindow = true;
        }

        /// <summary>
        /// Validates the instance.
        /// </summary>
        /// <returns>A <see cref="bool"/> indicating whether the model is valid or not.</returns>
        public override bool Validate()
        {
            // HasErrors reflects only the errors recorded by ErrorExecute.
            return !HasErrors;
        }

        private IMethodDescriptor GetMethodDescriptor()
        {
            // Null entries are skipped, but each position still comes from the full list. In the
            // list [a, null, b], b keeps index 2 and stays in line with TestQueryExecute.
            var parameters = Parameters.Where(p => p != null).Select(param => 
                new DynamicParameterInfo(param.Name, mQueryParameterTypeService.GetParameterType(param.Type), false, false, Parameters.IndexOf(param)));
            // Builds a method with a fixed name and a string return type purely to carry the
            // parameters.
            var methodInfo = new DynamicMethodInfo("queryParameters", parameters.ToArray(), typeof(string));
            mParameterInfos = methodInfo.GetParameters();
            var dictionary = new Dictionary<string,List<Attribute>>();
            foreach (var item in mParameterInfos)
            {
                // Order keeps the parameters in list order, and Name shows each one under its own
                // parameter name.
                var displayAttribute = new DisplayAttribute { Order = item.Position, Name= item.Name };
                // Dictionary.Add throws on a repeated key, so two models with the same name make
                // initialization fail.
                dictionary.Add(item.Name, new List<Attribute> { displayAttribute });
            }

            return mMethodDescriptorFactory.GetDescriptor(methodInfo, false, false, dictionary);

        }
    }
}
