/*
 * Kinds of item that can be created, including private and public automations.
 */
namespace RaltaRix.Design;

public enum CreateItemType
{
    Automation,
    PublicAutomation,
    ExpressTranslator,
    Extension,
    CodeFile
}
