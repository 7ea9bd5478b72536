#region Using Directives

using System;

#endregion

namespace RaltaRix.Automation
{
    #region Class Definition

    /// <summary>
    /// Defines the exception thrown from the
    /// connectable hook ToDo.
    /// </summary>
    public class RuntimeTodoException : System.ApplicationException
    {
        public RuntimeTodoException(string message)
            : base(message)
        {

        }
    }

    #endregion
}
