/*
 * Plain holder pairing a set of reflected members with a sub-property name.
 */
using System.Reflection;
using System.Collections.Generic;

namespace RaltaRix.Design
{
    public class MemberSelection
    {
        public IEnumerable<MemberInfo> SelectedMembers { get; set; }
        public string SubPropertyName { get; set; }
    }
}
