/*
 * Adds nothing to DoWhileLoopStartStep; only the type and its StepType differ.
 */
using Torrovio.Design.Models;
using Torrovio.Interop;

namespace Torrovio.Autopilot.Design.ResponseModels.StepModels;

public class WhileLoopStartStep : DoWhileLoopStartStep
{
    
}
