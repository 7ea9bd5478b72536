/*
 * Turns menu queries on a Tk root window into calls on the container's broker, viewed as the
 * ITclTkBroker that GetInterfaceType declares. Every call names the window by a fresh ObjectUri
 * built from mUri.ObjectId and passes it by ref. MenuEntryList walks all paths and entries and
 * produces one readable line per menu entry.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Adapters.TclTk.Interfaces;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.TclTk.Targets
{
    [System.ComponentModel.Designer("RaltaRix.Adapters.TclTk.Design.TkRootFormDesigner,RaltaRix.Adapters.TclTk.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class TkRootTarget : RaltaRix.Adapters.Virtual.VirtualControlContainer
    {
        protected override Type GetInterfaceType()
        {
            return typeof(ITclTkBroker);
        }

        public int GetMenuEntryCount(string menuPath)
        {
            ObjectUri vcUri = new ObjectUri(mUri.ObjectId);
            // The as-cast gives null if mBroker is not an ITclTkBroker, and the call that follows
            // then throws a NullReferenceException.
            ITclTkBroker broker = mBroker as ITclTkBroker;
            return broker.GetMenuEntryCount(ref vcUri, menuPath);
        }

        public string GetMenuEntryLabel(string menuPath, int index)
        {
            ObjectUri vcUri = new ObjectUri(mUri.ObjectId);
            ITclTkBroker broker = mBroker as ITclTkBroker;
            return broker.GetMenuEntryLabel(ref vcUri, menuPath, index);
        }

        public string[] GetMenuPathNames()
        {
            ObjectUri vcUri = new ObjectUri(mUri.ObjectId);
            ITclTkBroker broker = mBroker as ITclTkBroker;
            return broker.GetMenuPathNames(ref vcUri);
        }

        public void ClickMenuEntry(string menuPath, int index, bool async)
        {
            ObjectUri vcUri = new ObjectUri(mUri.ObjectId);
            ITclTkBroker broker = mBroker as ITclTkBroker;
            broker.ClickMenuEntry(ref vcUri, menuPath, index, async);
        }

        public string[] MenuEntryList
        {
            get
            {
                // Entries are listed path by path, in the order GetMenuPathNames returns them,
                // with each path's entries in ascending index order.
                List<string> items = new List<string>();
                string[] menuPaths = GetMenuPathNames();
                foreach (string path in menuPaths)
                {
                    int entryCount = GetMenuEntryCount(path);
                    for (int i = 0; i < entryCount; i++)
                    {
                        string label = GetMenuEntryLabel(path, i);
                        // For the label Open at index 2 of path m1 the line reads Label: "Open",
                        // pathName: "m1", index: 2, and quotes inside a label are not escaped.
                        items.Add("Label: \"" + label + "\", pathName: \"" + path + "\", index: " + i.ToString());
                    }
                }

                return items.ToArray();
            }
        }
    }
}
