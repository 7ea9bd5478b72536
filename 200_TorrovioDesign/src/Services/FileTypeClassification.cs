/*
 * File categories; Default is zero, the value of an unset field.
 */
namespace Torrovio.Design.Services
{
    public enum FileTypeClassification
    {
        Default = 0,
        PublicMethod,
        PrivateMethod,
        ApplicationForm,
        Asset
    }
}
