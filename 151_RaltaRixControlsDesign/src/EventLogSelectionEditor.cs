/*
 * Drop-down editor for the LogName and Source properties of a System.Diagnostics.EventLog.
 * EditValue reads the edited EventLog's current log and source and picks a list by property name.
 * For LogName the list holds every log on the local machine; for Source it holds the subkey names
 * of that log's registry key. Both lists put the current value first when it is missing, so it can
 * stay selected. A ListBox subclass shows the list and closes the drop-down when the selection
 * changes, and its selected text becomes the new value.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Microsoft.Win32;

namespace RaltaRix.Controls.Design
{
    public class EventLogSelectionEditor : UITypeEditor
    {
        /// <summary>
        /// ListBox hosted in the drop-down; it keeps the editor service so that a change of
        /// selection can close the drop-down.
        /// </summary>
        private class EventLogSelectionEditorControl : ListBox
        {
            private readonly IWindowsFormsEditorService mEditorService;

            public EventLogSelectionEditorControl(IWindowsFormsEditorService editorService, string[] items)
            {
                mEditorService = editorService;

                this.Items.Clear();

                this.Items.AddRange(items);
            }

            /// <summary>
            /// Items must be added before SelectedItem is set, so this chains to the list-filling
            /// constructor first.
            /// </summary>
            public EventLogSelectionEditorControl(IWindowsFormsEditorService editorService, string[] items, string selectedItem):this(editorService,items)
            {
                this.SelectedItem = selectedItem;
            }

            public string Selection
            {
                get
                {   
                    // Returns the selected entry's text; the current value is preselected, so this
                    // is normally at least the original name.
                    return SelectedItem.ToString();
                }
            }
    
            // close the drop down as soon as a selection is made.
            protected override void OnSelectedIndexChanged(EventArgs e)  
            {
                // call the base first.
                base.OnSelectedIndexChanged(e);

                // close the drop down window.
                mEditorService.CloseDropDown();
            }
        }

        /// <summary>
        /// Each log has a key under HKEY_LOCAL_MACHINE at this path, and the subkeys of that key
        /// are its sources; the log name is appended directly.
        /// </summary>
        private const string EVENT_LOG_REG_PATH    = @"SYSTEM\CurrentControlSet\Services\EventLog\";
        /// <summary>
        /// These names are matched against PropertyDescriptor.Name to choose which list to build.
        /// </summary>
        private const string LOG_NAME_PROPERTY = "LogName";
        private const string SOURCE_PROPERTY = "Source";

        /// <summary>
        /// Populadtes array of names with all of the registered Event Log names. If curLog is not in the array, returns an array with curLog as the first item.
        /// </summary>
        /// <param name="curLog">The name of the current log.</param>
        /// <returns>Populadtes array of names with all of the registered Event Log names. If curLog is not in the array, returns an array with curLog as the first item.</returns>
        private string[] PopulateEventLogNames(string curLog)
        {
            // The array is sized from the number of logs and filled in the order GetEventLogs
            // returns them.
            string[] names=new string[System.Diagnostics.EventLog.GetEventLogs().Length];
            int index=0;
            // get all of the event logs on the local machine.
            foreach(System.Diagnostics.EventLog log in System.Diagnostics.EventLog.GetEventLogs())
            {
                names[index]=log.Log;
                index++;
            }

            // track if we found curLog in source names.
            if(!ContainsString(curLog,names))
            {   
                // With logs {Application, System} and curLog "MyLog", the result is {MyLog,
                // Application, System}; an empty current name is prepended as an entry in the same
                // way.
                string[] arrLogNames=new string[names.Length+1];
                arrLogNames[0]=curLog;
                names.CopyTo(arrLogNames,1);
                return arrLogNames;
            }

            // found curLog in array of source names, return as is
            return names;
        }

        /// <summary>
        /// Populates array of names with all of the registered Event Log Source names. If curSource is not in the array, returns an array with curSource as the first item.
        /// </summary>
        /// <param name="logName">The name of the log to get the list of sources for. If null or empty, then return an array with curSource as the first item.</param>
        /// <param name="curSource">The name of the current source.</param>
        /// <returns></returns>
        private string[] PopulateSourceNames(string logName,string curSource)
        {
            string[] names;
            // With no log name there is no registry key to read, so the list is just the current
            // source.
            if(!string.IsNullOrEmpty(logName))
            {
                // get the selected log source
                RegistryKey key=Registry.LocalMachine.OpenSubKey(EVENT_LOG_REG_PATH+logName);
                // A missing key or a key without subkeys falls back to a one-entry list with the
                // current source, which ContainsString then finds, so that list is returned as is.
                if(key!=null && key.SubKeyCount>0)
                    names=key.GetSubKeyNames();
                else
                {
                    names=new string[1];
                    names[0]=curSource;
                }
            }
            else
            {
                names=new string[1];
                names[0]=curSource;
            }

            // track if we found curSource in source names.
            if(!ContainsString(curSource,names))
            {   
                // Sources {A, B} under the log with curSource "C" give {C, A, B}.
                string[] arrSourceNames=new string[names.Length+1];
                arrSourceNames[0]=curSource;
                names.CopyTo(arrSourceNames,1);
                return arrSourceNames;
            }

            // found curSource in array of source names, return as is
            return names;
        }

        /// <summary>
        /// Determines if a string is contained in a string array.
        /// </summary>
        /// <param name="searchString">The string to look for in the string array.</param>
        /// <param name="stringArray">The array of strings to seach for the specified string..</param>
        /// <returns>Returns true if the string is found in the string array, otherwise false.</returns>
        private bool ContainsString(string searchString,string[] stringArray)
        {
            // loop through the string array.
            foreach(string arrayString in stringArray)
            {
                // if the search string matches, return true.
                if(string.Compare(arrayString,searchString,StringComparison.InvariantCultureIgnoreCase)==0)
                    return true;
            }
            
            // there was no match, return false.
            return false;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        /// <summary>
        /// Returns the incoming value unchanged when the provider, the editor service or the
        /// context is missing.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // if the provider is null, return the value.
            if(provider==null)
                return value;

            // get the drop down edit window service.
            IWindowsFormsEditorService winForms = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            // if it is null, return the value.
            if(winForms==null)
                return value;
            
            // if the context is null, return the value.
            if(context==null)
                return value;
            
            // create an instance of a custom control allowing us to define a list.
            EventLogSelectionEditorControl eventEditor=null;
            // find the appropriate context.
            if(context.PropertyDescriptor?.Name!=null)
			{
                // assign these a value so this compiles.
                string logName=string.Empty;
                // Both names stay empty unless the edited instance is an EventLog.
                string sourceName=string.Empty;

                // search for Property Browser 
                if(context.Instance!=null)
                {   
                    // Only an EventLog instance supplies current names; other instances still get
                    // a list, with an empty current entry first.
                    EventLog log=context.Instance as EventLog;
                    if(log!=null)
                    {
                        logName    = log.LogName;
                        sourceName = log.Source;
                    }
                }

                // determine the context
                switch(context.PropertyDescriptor.Name)
                {
                    // LogName shows every local log, with the current one preselected.
                    case LOG_NAME_PROPERTY:
                        eventEditor=new EventLogSelectionEditorControl(winForms,PopulateEventLogNames(logName),logName);
                        break;
                    // The source list depends on the log name already set on the instance, so
                    // LogName has to be set before Source offers real choices.
                    case SOURCE_PROPERTY:
                        eventEditor=new EventLogSelectionEditorControl(winForms,PopulateSourceNames(logName,sourceName),sourceName);
                        break;
                    default:
                        // Any other property throws, so this editor only works when attached to
                        // LogName or Source.
                        throw new ArgumentException("Property assigned to UITypeEditor not supported",context.PropertyDescriptor.Name);
                }
            }

            // if the event editor is not null, show the drop down
            if(eventEditor!=null)
            {   
                // show the drpo down control.
                winForms.DropDownControl(eventEditor);
                // DropDownControl blocks until the list closes it, and the selected text becomes
                // the property value; when the property name is null, the method falls through and
                // returns an empty string.
                return eventEditor.Selection;
            }
            
            // return an emptyString as the value.
            return string.Empty;
        }
    }	
}
