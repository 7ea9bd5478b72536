/*
 * Marks a single field with an AutoExpandable flag that can be read through reflection.
 */
using System;

namespace Torrovio.ObjectExplorer.Models
{
   [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
   public class ObjectExplorerCategoryAttribute : Attribute
   {
      public bool AutoExpandable { get; set; }
   }
}
