/*
 * Shows a start dialog and reports through clickedOK whether the user confirmed it;
 * ShowStartDialog also returns a list of applications.
 */
using RaltaRix.ApplicationFramework.StartMyDay;
using System.Collections.Generic;

namespace Torrovio.Controls.Services;

public interface ILegacyStartMyDayService
{
    void ShowDialog(out bool clickedOK);

    IEnumerable<StartMyDayApplication> ShowStartDialog(out bool clickedOK);
}
