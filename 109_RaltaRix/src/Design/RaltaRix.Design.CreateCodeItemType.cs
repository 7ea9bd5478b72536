/*
 * Kinds of code item that can be created: an express translator, an extension or a code file.
 */
namespace RaltaRix.Design;

public enum CreateCodeItemType
{
    ExpressTranslator,
    Extension,
    CodeFile
}
