/*
 * Contract for a disposable component that reports the Type of its value and carries a settable
 * Encrypt flag.
 */
using System;
using System.ComponentModel;

namespace Torrovio.Controls.Variables{
    public interface IBaseVariable: IComponent, IDisposable
    {
         Type VariableType { get; }
         bool Encrypt { get; set; }
    }
}
