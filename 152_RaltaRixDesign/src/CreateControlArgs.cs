/*
 * Carries the values needed to create a control in one object, as settable properties with no
 * validation or defaults beyond the type defaults.
 */
using System;
using System.Drawing;
using RaltaRix.Automation;



namespace RaltaRix.Design
{
    
    public class CreateControlArgs
    {
        public string AdapterId { get; set; }
        public IntPtr TopLevelHwnd { get; set; }
        public IntPtr ControlHwnd { get; set; }
        public Point Point { get; set; }
        public string Id { get; set; }
        public string ControlName { get; set; }
        public string ContainerName { get; set; }
        public bool FromRecording { get; set; }
        public string ElementName { get; set; }
        public string ElementTagHierarchy { get; set; }
        public int Position { get; set; }
        public int Length { get; set; }

        public CreateControlArgs()
        {
        }
    }
}
