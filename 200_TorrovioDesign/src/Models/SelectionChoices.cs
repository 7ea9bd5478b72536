/*
 * Describes a multi-select prompt: the question, headers, the operation and the choices offered.
 */
using System.Collections.Generic;

namespace Torrovio.Design.Models
{
    public class SelectionChoices
    {
        public string Question { get; set; }
        public string HeaderText { get; set; }
        public MultiSelectOperation Operation { get; set; }
        public IEnumerable<SelectionChoice> Choices { get; set; }
        public string ColumnHeaderText { get; set; }
    }
}
