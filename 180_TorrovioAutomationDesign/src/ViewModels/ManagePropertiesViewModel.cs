/*
 * Lets the user reorder and delete a component's property names in a single list, then returns the
 * final order on Done or null on Cancel. InitializeDialog copies the given names into
 * PropertyNames, which the Properties view presents. For reordering, the current item is dragged
 * under a format string that DropData reads back. The class acts as both drag source and drop
 * target.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Core.UI.DragDrop;
using Torrovio.RaltaRix;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Automation.Design.ViewModels
{
  [Service(typeof(ManagePropertiesViewModel), ServiceType.Transient, SupportedContainers.Design)]
  public class ManagePropertiesViewModel : BindableBase, IDialogResultProvider<IEnumerable<string>>, IDialogInitializer, IDragDropSource, IDragDropTarget
  {
    private CollectionViewSource mProperties;
    private string mInstanceName;
    private bool mCloseWindow = false;

    /// <summary>
    /// Design-time constructor with sample names. It assigns no commands and leaves PropertyNames
    /// null.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public ManagePropertiesViewModel()
    {
      InstanceName = "CompName";
      mProperties = new CollectionViewSource
      {
        Source = new List<string>
        {
          "Prop1",
          "Prop2"
        }
      };
    }

    public ManagePropertiesViewModel(ICommandFactory commandFactory)
    {
      CancelCommand = commandFactory.CreateCommand(CancelCommandExecute);
      DoneCommand = commandFactory.CreateCommand(DoneCommandExecute);
      DeleteCommand = commandFactory.CreateCommand(DeleteCommandExecute);
    }

    #region IDialogResultProvider Members

    public IEnumerable<string> Result
    {
      get;
      private set;
    }

    #endregion
    #region IDialogInitializer Members

    /// <summary>
    /// Expects an object array of exactly two items: the instance name and the property names. The
    /// names are copied into a new collection, so edits never change the caller's sequence.
    /// </summary>
    public void InitializeDialog(object arguments = null)
    {
      var args = arguments as object[];
      if (args == null)
      {
        throw new ArgumentNullException(nameof(arguments));
      }
      if (args.Length != 2)
      {
        throw new ArgumentException(nameof(arguments));
      }
      var instanceName = args[0] as string;
      if (instanceName == null)
      {
        throw new ArgumentException("First element has invalid type.");
      }
      InstanceName = instanceName;
      var propertyNames = args[1] as IEnumerable<string>;
      if (propertyNames == null)
      {
        throw new ArgumentException("Second element has invalid type.");
      }
      PropertyNames = new ObservableCollection<string>(propertyNames);
      mProperties = new CollectionViewSource
      {
        Source = PropertyNames
      };
      RaisePropertyChanged("Properties");
    }

    #endregion
    #region IDragDropSource Members

    /// <summary>
    /// Drags whichever item is current in the view, using the same format string that DropData
    /// reads.
    /// </summary>
    public void GetData(out string format, out object data)
    {
      format = "TORROVIO_MANAGE_PROPERTIES";
      data = Properties.CurrentItem;
    }

    #endregion
    #region IDragDropTarget Members

    public bool CanDragData()
    {
      return (Properties.CurrentItem is string);
    }

    /// <summary>
    /// The target must be a property-name row, and the payload must be a DataObject so DropData can
    /// read the named format.
    /// </summary>
    public bool CanDropData(object dataContext, object data)
    {
      return (dataContext is string) && (data is DataObject);
    }

    /// <summary>
    /// Moves the dragged name to the target's position. The index is taken before removal. With
    /// [A,B,C,D], dropping A on C gives index 2, then [B,C,D], then [B,C,A,D]. Dropping D on B
    /// gives [A,D,B,C]. So dragging down lands after the target and dragging up lands before it.
    /// </summary>
    public void DropData(object dataContext, object data)
    {
      var property = dataContext as string;
      if (property == null)
      {
        return;
      }
      var dataObject = data as DataObject;
      if (dataObject == null)
      {
        return;
      }
      var movingProperty = dataObject.GetData("TORROVIO_MANAGE_PROPERTIES") as string;
      if (movingProperty == null)
      {
        return;
      }
      int index = PropertyNames.IndexOf(property);
      if (index < 0)
      {
        return;
      }
      PropertyNames.Remove(movingProperty);
      PropertyNames.Insert(index, movingProperty);
    }

    #endregion

    public bool CloseWindow
    {
      get => mCloseWindow;
      set
      {
        mCloseWindow = value;
        RaisePropertyChanged(nameof(CloseWindow));
      }
    }
    public string InstanceName
    {
      get => mInstanceName;
      set
      {
        mInstanceName = value;
        RaisePropertyChanged(nameof(InstanceName));
      }
    }

    public ICommand CancelCommand { get; private set; }
    public ICommand DoneCommand { get; private set; }
    public ICommand DeleteCommand { get; private set; }

    public ICollectionView Properties => mProperties?.View;

    protected internal ObservableCollection<string> PropertyNames { get; set; }

    protected internal void CancelCommandExecute(object parameter)
    {
      Result = null;
      CloseWindow = true;
    }

    protected internal void DoneCommandExecute(object parameter)
    {
      // Returns the edited collection itself, not a separate list.
      Result = PropertyNames;
      CloseWindow = true;
    }

    /// <summary>
    /// Removes the first name equal to the parameter. A non-string parameter is ignored.
    /// </summary>
    protected internal void DeleteCommandExecute(object parameter)
    {
      string property = parameter as string;
      if (property == null)
      {
        return;
      }
      PropertyNames.Remove(property);
    }
  }
}
