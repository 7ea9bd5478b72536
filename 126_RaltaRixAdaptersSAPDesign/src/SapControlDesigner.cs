/*
 * Base designer for SAP controls: reports SapControl as its type and tidies whitespace in proposed
 * names before the inherited unique-name logic runs.
 */
namespace RaltaRix.Adapters.SAP.Design
{
    public class SapControlDesigner : RaltaRix.Adapters.Virtual.Design.VirtualControlDesigner
    {
        public override System.Type GetControlType() { return typeof(RaltaRix.Adapters.SAP.Controls.SapControl); }
        protected override string CreateUniqueName(string baseName)
        {
            // A null or empty name skips the cleanup and goes to the base method unchanged.
            if (!string.IsNullOrEmpty(baseName))
            {
                baseName = baseName.Trim();
                // Each run of whitespace, tabs and newlines included, becomes one space, so "
                // Save\t\tOrder " ends up as "Save Order".
                baseName = System.Text.RegularExpressions.Regex.Replace(baseName, "\\s+", " ");
            }
            return base.CreateUniqueName(baseName);
        }
        public SapControlDesigner() { }
    }
}
