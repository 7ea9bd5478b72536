/*
 * Declares the handler signature used while fittings are being removed, passing
 * FittingsRemoveEventArgs.
 */
using RaltaRix.Design;
using System.ComponentModel.Design.Serialization;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public delegate void FittingsRemovingHandler(object sender, FittingsRemoveEventArgs e);
}
