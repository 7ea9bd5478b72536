/*
 * Internal hook for mouse enter and leave; the leave call receives the object being entered.
 */
using System;

namespace RaltaRix.Automation.Design
{
    interface IMouseEnterLeave
    {
        void OnMouseEnter();
        void OnMouseLeave(Object enteringObject);
    }
}
