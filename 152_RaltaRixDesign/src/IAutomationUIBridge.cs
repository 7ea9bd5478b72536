using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using RaltaRix.Adapters;
using RaltaRix.Automation;

namespace RaltaRix.Design;

public interface IAutomationUIBridge {
    event EventHandler OnShowAutomationValues;

    /// <summary>
    /// When omitted, selected is null and the position is (0, 0).
    /// </summary>
    MemberSelection PromptUserForMemberSelect(ComponentIdentity automationId, string name, object instanceOrType, MemberInfo[] selected = null, int x = 0, int y = 0);

    MemberSelection GetRecentAvailableMember(object instanceOrType);

    void FindUsages(ComponentIdentity selectedComponentIdentity, bool isServiceOrStatic);

    IComponent CreateComponentInGlobalContainer(ComponentIdentity id, ToolboxItem toolboxItem);

    void OpenDesigner(string id, bool activate = true);

    void OpenDesignerFromActiveDesigner(ComponentIdentity id, bool activate = true);

    void CreateComponentFromToolbox(ComponentIdentity automationId, ToolboxItem toolboxItem, PointF docPoint);

    void CreateComponentFromObjectExplorer(ComponentIdentity automationId, ComponentIdentity componentId, PointF docPoint);

    Type ShowPickTypeWindow();

    Type ShowFilteredPickTypeWindow(Type filterType);

    Type ShowPlaceholderPickTypeWindow();

    void ShowComponentErrors(string designComponentName, ComponentError[] componentErrors);

    bool ShowQuickAdd(IDesignComponent designComponent, PointF windowDocPoint, PointF itemDocPoint);

    MethodBase ShowMethodOverloadWindow(MemberInfo[] overloads);

    MethodBase ShowMethodOverloadWindow(MemberInfo[] overloads, MemberInfo selected);

    bool CreateQuickAddItem(ComponentIdentity automationId, ToolboxItem toolboxItem, PointF docPoint);

    bool CreateQuickAddItem(ComponentIdentity automationId, ComponentIdentity componentIdentity, PointF docPoint);

    bool IsDesignerReadOnly(ComponentIdentity componentIdentity);

    IEnumerable<string> ManageProperties(ConnectableProperties connectableProperties);

    List<string> ManageEventSources(IDesignComponent designComponent, MemberPrototype eventPrototype, ComponentIdentity instanceId, List<string> initialSources);

    bool CreateUnitTest(ComponentIdentity automationId, string testCaseName);

    void ShowAutomationValues();

    void OpenAutomationOverview(ComponentIdentity automationId, bool closeOnDesignerClosed);

    object CreateNewSubAutomation(ComponentIdentity parentId, PointF docPoint);

    string ShowTextInputWindow();

    void ArrangeBlocks(ComponentIdentity automationId);

    bool UpdateLegacyUnitTest(ComponentIdentity automationId);

    void SuppressShowComponentErrors();

    void SuppressShowComponentErrors(ComponentIdentity designComponentId);

    void EnableShowComponentErrors();

    bool EnableShowComponentErrors(ComponentIdentity designComponentId);
}
