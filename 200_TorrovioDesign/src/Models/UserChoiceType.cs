/*
 * Kinds of user choice: a Message, a List or a MultiSelect.
 */
namespace Torrovio.Design.Models
{
    public enum UserChoiceType
    {
        Message,
        List,
        MultiSelect
    }
}
