using RaltaRix.Design;
using Torrovio.RaltaRix.Design.Data.Entities;
using System.ComponentModel.Design.Serialization;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public delegate void CancelTextChangeEventHandler(object sender, CancelTextChangeEventArgs e);
}
