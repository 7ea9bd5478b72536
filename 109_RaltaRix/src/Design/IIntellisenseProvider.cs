/*
 * Supplies a member prefix string and a collection of lightweight member prototypes.
 */
using System.Collections.Generic;
using SC = System.ComponentModel;
using RaltaRix.CrossPlatform.Prototypes;
using VeracodeAttributes;

namespace RaltaRix.Design
{
    #region IIntellisenseProvider

    public interface IIntellisenseProvider
    {
        string GetMemberPrefix();
        ICollection<MemberPrototypeSlim> GetMembers();
    }

    #endregion
}
