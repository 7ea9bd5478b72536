/*
 * Minimal translator contract: it exposes the wrapped native control, subscribes to an event by
 * name and reports a designer type name through the try pattern.
 */
namespace RaltaRix.Adapters.ExpressTranslators
{
    public interface IExpressTranslatorBase
    {
        object NativeControl { get; }
        bool TryGetTargetDesignerTypeName(out string typeName);
        void Subscribe(string eventName);
    }
}
