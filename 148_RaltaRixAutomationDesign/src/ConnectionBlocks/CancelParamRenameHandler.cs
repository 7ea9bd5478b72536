/*
 * Declares the delegate signature for handlers that receive a sender object and
 * CancelParamRenameArgs.
 */
using RaltaRix.Design;
using System;
using System.ComponentModel.Design.Serialization;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public delegate void CancelParamRenameHandler(Object sender, CancelParamRenameArgs e);
}
