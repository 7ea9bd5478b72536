/*
 * The two kinds of component task operation: Add and Remove.
 */
namespace RaltaRix.Design;

public enum ComponentTaskOperationType
{
    Add,
    Remove
}
