using System;

namespace RaltaRix.Solution
{
    /// <summary>
    /// Names the type of solution item that stands for the value it marks at design time
    /// (see <see cref="RaltaRix.Runtime.RuntimeContextAttribute"/> for the runtime side).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = false)]
    public class SolutionItemAttribute : Attribute
    {
        public readonly string SolutionItemType;

        public SolutionItemAttribute(string solutionItemType)
        {
            if (string.IsNullOrEmpty(solutionItemType))
            {
                throw new ArgumentNullException("solutionItemType");
            }

            this.SolutionItemType = solutionItemType;
        }
    }
}
