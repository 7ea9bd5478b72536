using System;

namespace Torrovio.Design
{
    /// <summary>
    /// Tells which tab of a designer became the active one.
    /// </summary>
    public class ActiveTabChangedArgs : EventArgs
    {
        public ActiveTabChangedArgs(int tabIndex, string tabName, Type tabType)
        {
            TabIndex = tabIndex;
            TabName = tabName;
            TabType = tabType;
        }

        public int TabIndex { get; }

        public string TabName { get; }

        public Type TabType { get; }
    }
}
