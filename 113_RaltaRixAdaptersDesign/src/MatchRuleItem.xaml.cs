/*
 * Displays one match rule as its description plus a matched or not-matched icon. IsMatch is stored
 * only in the visibility of the two images: the getter reads imgMatch, and the setter shows one
 * image while collapsing the other.
 */
using System.Windows.Controls;

namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// Interaction logic for MatchRuleItem.xaml
    /// </summary>
    public partial class MatchRuleItem : UserControl
    {
        public bool IsMatch
        {
            get { return this.imgMatch.Visibility == System.Windows.Visibility.Visible; }
            private set
            {
                if (value)
                {
                    this.imgMatch.Visibility = System.Windows.Visibility.Visible;
                    this.imgNotMatch.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.imgMatch.Visibility = System.Windows.Visibility.Collapsed;
                    this.imgNotMatch.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        public MatchRuleItem()
        {
            InitializeComponent();

            //Defaults to not matched
            this.IsMatch = false;
        }

        public void SetRule(IMatchRule rule)
        {
            if (rule == null) return;

            this.txtName.Text = MatchRuleTypeEntry.GetDescription(rule);

            // A rule with no control or no target is shown as not matched and is never evaluated.
            // A null rule leaves the item unchanged.
            var target = rule.Control?.Target;
            if (target == null)
            {
                this.IsMatch = false;
                return;
            }

            this.IsMatch = rule.IsMatch(target); //Use the context of the current control to determine match
        }
    }
}
