/*
 * Declares a contract for opening views chosen by the type argument T, either modally with a bool
 * or typed TResult outcome, or as a returned Window. The overloads differ only in which of an
 * IDIProvider, an arguments object, a string-keyed property dictionary and an owner Window they
 * pass, and the shortest forms pass none of them.
 */
using System.Collections.Generic;
using System.Windows;
using Torrovio.Shared;

namespace Torrovio.Core.Shared.Services
{
    public interface IDialogService
    {
        bool ShowDialog<T>();
        bool ShowDialog<T>(IDIProvider provider);
        bool ShowDialog<T>(IDictionary<string, object> properties);
        bool ShowDialog<T>(IDIProvider provider, IDictionary<string, object> properties);

        /// <summary>
        /// The second type argument lets a caller get a typed value back from the dialog instead of
        /// a plain bool.
        /// </summary>
        TResult ShowDialog<T, TResult>(object arguments);
        TResult ShowDialog<T, TResult>(IDIProvider provider, object arguments);
        TResult ShowDialog<T, TResult>(object arguments, IDictionary<string, object> properties);
        TResult ShowDialog<T, TResult>(IDIProvider provider, object arguments, IDictionary<string, object> properties);
        TResult ShowDialog<T, TResult>(Window ownerWindow, IDIProvider provider, object arguments, IDictionary<string, object> properties);

        /// <summary>
        /// These return the Window itself rather than an outcome, so the caller keeps a reference
        /// to the opened view.
        /// </summary>
        Window ShowWindow<T>();
        Window ShowWindow<T>(IDIProvider provider);
        Window ShowWindow<T>(IDictionary<string, object> properties);
        Window ShowWindow<T>(IDIProvider provider, IDictionary<string, object> properties);
        Window ShowWindow<T>(object arguments);
        Window ShowWindow<T>(Window ownerWindow);
        Window ShowWindow<T>(IDIProvider provider, object arguments);
        Window ShowWindow<T>(object arguments, IDictionary<string, object> properties);
        Window ShowWindow<T>(IDIProvider provider, object arguments, IDictionary<string, object> properties);
        Window ShowWindow<T>(Window ownerWindow, IDIProvider provider, object arguments, IDictionary<string, object> properties);
    }
}
