/*
 * Ties the WindowDesigner base to the HPTreeTreeView control type.
 */
namespace RaltaRix.Adapters.TeamCenterMockup.Design
{
    internal class CTeamCenterMockupTreeDesigner
    :
        RaltaRix.Adapters.Windows.Design.WindowDesigner
    {
      public override System.Type GetControlType()
      {
          // Returns the type itself, not an instance.
          return typeof(RaltaRix.Adapters.TeamCenterMockup.Controls.HPTreeTreeView);
      }

    }

}
