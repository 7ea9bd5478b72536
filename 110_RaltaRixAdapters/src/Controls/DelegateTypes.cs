/*
 * Declares handler signatures that pair a sender object with a specific argument type for form
 * creation, form, list view item and tree view events.
 */
namespace RaltaRix.Adapters.Controls
{
    public delegate void FormCreatedEventHandler(object sender, FormCreatedEventArgs args);
    public delegate void FormEventHandler(object sender, FormEventArgs args);
    public delegate void ListViewItemEventHandler(object sender, ListViewItemEventArgs args);
    public delegate void TreeViewEventHandler(object sender, TreeViewEventArgs args); 
}
