using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Reflection;
using RaltaRix.Serialization;
using RaltaRix.Utils;
using Torrovio.RaltaRix;

namespace Torrovio.Core.ComponentServices
{
    public interface IHierarchyHelperService
    {
        string GetMemberDisplayName(MemberInfo memberInfo);
        bool CanCreateObject( ToolboxItem toolboxItem, IDesignerHost designerHost, out IComponent existingComponent, out string cannotCreateReason);
        IEnumerable<IComponent> GetChildren(IComponent component);
        IEnumerable<IComponent> GetAllChildren(IComponent component);
        IEnumerable<IComponent> GetComponents(IDesignComponent designComponent);
        IComponent GetParent(IComponent component);
        bool CanShow(IComponent component, ShowType type);
        IEnumerable<IComponent> GetControlList(IComponent component, string propertyName);
        System.Collections.IList GetHierarchyControlList(IComponent component);
        IEnumerable<System.Collections.IList> GetNonHierarchyControlLists(IComponent component);
        bool IsCloneableRoot(IComponent component);
        ComponentIdentity GetCloneContextId(IComponent component);
        IEnumerable<ComponentIdentity> GetParentCloneContextIds(IComponent component);
        IEnumerable<ComponentIdentity> GetCloneContextIds(IComponent component);
    }
}
