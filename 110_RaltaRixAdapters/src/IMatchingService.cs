/*
 * Disposable service that matches controls to targets at several scopes: a set of controls under a
 * parent provider, one target against a set of controls, or a single control. It also finds the
 * target for a match control, iterates candidate targets for a control, and rematches either
 * everything or one control and its children. The detach flag is passed to both the full rematch
 * and the rematch of children.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RaltaRix.Adapters
{
    public interface IMatchingService : IDisposable
    {
        void MatchControls(IEnumerable controls, ITargetProvider parent, bool executingQuery = false);
        void MatchTarget(ITarget target, IEnumerable controls);
        bool MatchControl(IControl control, ITargetProvider provider, bool executingQuery = false);
        IEnumerable<ITarget> IterateTargets(IControl control, ICollection targets);
        ITarget FindMatchingTarget(IMatchControl control, ITargetProvider parent);
        void Rematch(bool detach);
        void Rematch(IControl control, bool executingQuery = false);
        void RematchChildren(IControl control, bool detach, bool executingQuery = false);
    }
}
