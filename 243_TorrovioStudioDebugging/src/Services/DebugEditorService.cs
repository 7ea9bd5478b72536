/*
 * Resolves the debug editors declared for a type. It reads the type's DebugEditorAttribute
 * entries, resolves each named editor type through the DI provider, and returns the instances that
 * implement IDebugEditor.
 */
using Torrovio.Shared;
using RaltaRix;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;

namespace Torrovio.Studio.Debugging.Services
{
    [ServiceAttribute(typeof(IDebugEditorService), ServiceType.Controller, SupportedContainers.All)]
    public class DebugEditorService : IDebugEditorService
    {
        private readonly IDIProvider mDIProvider;

        public DebugEditorService(IDIProvider dIProvider)
        {
            mDIProvider = dIProvider;
        }

        public IEnumerable<IDebugEditor> GetEditors(Type type)
        {
            ArgumentNullException.ThrowIfNull(type); 

            var editors = new List<IDebugEditor>();
            IList<DebugEditorAttribute> attributes = type.GetAttributes<DebugEditorAttribute>(true);
            // A type with no attributes yields an empty list, never null.
            if (!attributes.Any())
            {
                return editors;
            }

            foreach (DebugEditorAttribute debugEditorAttribute in attributes)
            {
                var editorType = Type.GetType(debugEditorAttribute.TypeName);
                // Instances the provider returns that do not implement IDebugEditor are skipped
                // without error.
                if (mDIProvider.GetInstance(editorType) is IDebugEditor editor)
                {
                    editors.Add(editor);
                }
            }

            return editors;
        }
    }
}
