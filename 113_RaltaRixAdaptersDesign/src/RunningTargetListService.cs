/*
 * Keeps the list of running targets of type T and raises TargetCreated and TargetDestroyed as they
 * come and go. AddTarget adds a target and subscribes to its container's destroy event. When that
 * event fires, the handler removes the target, unhooks itself and raises TargetDestroyed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace RaltaRix.Adapters.Design
{

    public partial class RunningTargetListService<T> : IRunningTargetListService<T> where T : Target
    {
        public void AddTarget(T target)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            mTargets.Add(target);
            DoTargetCreated(target);
            target.TargetContainer.TargetDestroyed += TargetDestroyedEventHandler;
        }   //AddTarget()


        public IList<T> Targets
        {
            // Returns the internal list itself, so changes made through it neither raise events
            // nor hook the destroy handler.
            get { return mTargets; }
        }   //Targets()


        public event TargetEventHandler TargetCreated
        {
            add { mTargetCreated += value; }
            remove { mTargetCreated -= value; }
        }   //TargetCreated{}


        public event TargetEventHandler TargetDestroyed
        {
            add { mTargetDestroyed += value; }
            remove { mTargetDestroyed -= value; }
        }   //TargetDestroyed{}


        void DoTargetCreated(T newTarget)
        {
            if (mTargetCreated != null)
                mTargetCreated(this, new TargetEventArgs(newTarget));
        }   //DoTargetCreated()


        void DoTargetDestroyed(T destroyedTarget)
        {
            if (mTargetDestroyed != null)
                mTargetDestroyed(this, new TargetEventArgs(destroyedTarget));
        }   //DoTargetDestroyed()


        void TargetDestroyedEventHandler(object sender, TargetEventArgs args)
        {
            T target = args.Target as T;
            // Events for objects that are not a T, or are not in the list, are ignored. Only a
            // tracked target is unhooked and reported as destroyed.
            if (target == null || !mTargets.Remove(target))
                return;
            target.TargetContainer.TargetDestroyed -= TargetDestroyedEventHandler;
            DoTargetDestroyed(target);
        }   //TargetDestroyedEventHandler()


        IList<T> mTargets = new List<T>();
        TargetEventHandler mTargetCreated;
        TargetEventHandler mTargetDestroyed;
    }   //RunningTargetListService<>{}
}   //ns
