/*
 * A collection editor allowing item edits, single selection only, and a fixed dialog caption.
 */
using System;

namespace RaltaRix.Controls.Design.RESTClient {
  public class CustomHeaderEditor : RaltaRix.Design.CustomCollectionEditor {
    public CustomHeaderEditor(Type type) : base(type) {
      AllowItemsEdit = true;
      AllowMultiSelect = false;
      Text = "Custom Header Editor";
    }
  }
}
