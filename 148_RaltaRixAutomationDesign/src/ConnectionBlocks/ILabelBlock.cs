/*
 * Parameter block with a label name, settable both by property and by SetLabelName.
 */
namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface ILabelBlock : IParamBlock
    {
        string LabelName { get; set; }
        void SetLabelName(string name);
    }
}
