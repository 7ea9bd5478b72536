/*
 * Shows one design component as a tree node with its site name, a small icon taken from its type,
 * a match marker, and an outline or filled clone marker. When the component is a ControlBase, its
 * Created, Initialized and Destroyed events are handled by queuing work on the item's Dispatcher,
 * so every image change runs on the item's own thread. That work updates the markers and has the
 * form cache its target type. When this item is the tree's selected item, it also copies the
 * marker states into the tree and refreshes the form target. Dispose detaches those handlers and
 * drops the form and tree references.
 */
using RaltaRix.Design;
using RaltaRix.ApplicationFramework;
using RaltaRix.Adapters.Virtual;
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace RaltaRix.Adapters.Design
{
  public partial class ComponentTreeItem : TreeViewItem, IDisposable
  {
    private ComponentTree mComponentTree;
    private InterrogationForm mForm;
    private ControlBase mControlBase;

    public System.ComponentModel.IComponent Component { get; set; }

    public string ComponentName
    {
      get => txtControl.Text;
      set => txtControl.Text = value;
    }

    public System.Windows.Media.ImageSource ImageControlSource => imgControl.Source;

    public Visibility ImageMatchVisibility => imgMatch.Visibility;

    public Visibility ImageCloneVisibility => imgClone.Visibility;

    public Visibility ImageCloneFilledVisibility => imgCloneFilled.Visibility;

    /// <summary>
    /// True only when the component implements ICloneableControl and its UseKeys is set; any other
    /// component, including null, is not treated as a clone.
    /// </summary>
    private bool IsClone
    {
      get
      {
        if (!(Component is ICloneableControl cloneableControl))
          return false;
        IKeyProvider keyProvider = cloneableControl;
        return keyProvider != null && keyProvider.UseKeys;
      }
    }

    public ComponentTreeItem(System.ComponentModel.IComponent component, ComponentTree owner, InterrogationForm form)
    {
      this.InitializeComponent();
      this.mForm = form;
      this.mComponentTree = owner;
      // Site can be null, in which case the name and tooltip stay null.
      string componentName = component.Site?.Name;
      this.txtControl.Text = componentName;
      this.txtControl.ToolTip = componentName;
      this.imgControl.Source = this.ConvertToBitmapImage(RaltaRix.ImageHelper.GetSmallImageFromAttribute(component.GetType()));
      this.Component = component;
      this.UpdateCloneImageVisibility();
      // Events are attached only when the component is a ControlBase; other components get no
      // automatic updates and change only through RefreshMatchedImageVisibility or
      // UpdateCloneImageVisibility.
      this.mControlBase = this.Component as ControlBase;
      if (this.mControlBase == null)
        return;
      this.mControlBase.Created += new EventHandler(this.MatchControl_Created);
      this.mControlBase.Initialized += new EventHandler(this.MatchControl_Initialized);
      this.mControlBase.Destroyed += new EventHandler<ControlDestroyedEventArgs>(this.MatchControl_Destroyed);
    }

    private void MatchControl_Created(object sender, EventArgs e)
    {
      this.Dispatcher.BeginInvoke(new Action(() =>
      {
        this.imgMatch.Visibility = Visibility.Visible;
        // IsClone is read once and reused, so the clone flags below are copied only for clone
        // components; for others the tree's clone flags keep their previous values.
        bool isClone = this.IsClone;
        if (isClone)
          this.UpdateCloneImageVisibility();
        InterrogationForm form = this.mForm;
        if (form != null)
          form.CacheTargetType();
        ComponentTree componentTree = this.mComponentTree;
        if (componentTree == null)
          return;
        // Tree-level flags are pushed only for the selected item, so events on other nodes change
        // just their own icons.
        if (componentTree.SelectedItem == this)
        {
          componentTree.IsSelectedItemMatched = true;
          if (isClone)
          {
            componentTree.IsSelectedItemCloneFilled = this.imgCloneFilled.Visibility == Visibility.Visible;
            componentTree.IsSelectedItemClone = this.imgClone.Visibility == Visibility.Visible;
          }
          InterrogationForm formToRefresh = this.mForm;
          if (formToRefresh == null)
            return;
          formToRefresh.RefreshFormTarget();
        }
      }));
    }

    private void MatchControl_Initialized(object sender, EventArgs e)
    {
      this.Dispatcher.BeginInvoke(new Action(() =>
      {
        InterrogationForm form = this.mForm;
        if (form == null)
          return;
        form.CacheTargetType();
      }));
    }

    private void MatchControl_Destroyed(object sender, ControlDestroyedEventArgs e)
    {
      this.Dispatcher.BeginInvoke(new Action(() =>
      {
        // Mirror of the Created handler, except that the match marker is hidden and
        // IsSelectedItemMatched is cleared.
        this.imgMatch.Visibility = Visibility.Collapsed;
        bool isClone = this.IsClone;
        if (isClone)
          this.UpdateCloneImageVisibility();
        InterrogationForm form = this.mForm;
        if (form != null)
          form.CacheTargetType();
        ComponentTree componentTree = this.mComponentTree;
        if (componentTree == null)
          return;
        if (componentTree.SelectedItem == this)
        {
          componentTree.IsSelectedItemMatched = false;
          if (isClone)
          {
            componentTree.IsSelectedItemCloneFilled = this.imgCloneFilled.Visibility == Visibility.Visible;
            componentTree.IsSelectedItemClone = this.imgClone.Visibility == Visibility.Visible;
          }
          InterrogationForm formToRefresh = this.mForm;
          if (formToRefresh == null)
            return;
          formToRefresh.RefreshFormTarget();
        }
      }));
    }

    public void RefreshMatchedImageVisibility()
    {
      // Looks for the nearest MatchControl at or above this component; if there is none or it has
      // no Target, the match marker keeps its current visibility.
      MatchControl matchControl = this.GetMatchControl(this.Component as IControl);
      if (matchControl != null && matchControl.Target != null)
        this.imgMatch.Visibility = matchControl.IsMatch(matchControl.Target) ? Visibility.Visible : Visibility.Collapsed;
      if (!this.IsClone)
        return;
      this.UpdateCloneImageVisibility();
    }

		/// <summary>
		/// Updates the visibility of the <see cref="imgClone"/> and <see cref="imgCloneFilled"/> images to be based on the clone control and its clone children.
		/// </summary>
		public void UpdateCloneImageVisibility()
    {
      // Components that are not IControl leave both clone images as they are.
      if (!(this.Component is IControl component))
        return;
      if (!this.IsClone)
      {
        this.imgClone.Visibility = Visibility.Collapsed;
        this.imgCloneFilled.Visibility = Visibility.Collapsed;
      }
      else
      {
        IControl control = component;
        // A clone component that is not yet created shows the outline marker.
        if (!control.IsCreated)
        {
          this.imgClone.Visibility = Visibility.Visible;
          this.imgCloneFilled.Visibility = Visibility.Collapsed;
        }
        else
        {
          ControlList clones = ((ICloneableControl) control).Clones;
					// The count is read under the list's SyncRoot so it agrees with any change
					// made under the same lock; for example, two existing clones show the filled
					// marker and zero shows the outline.
					lock (clones.SyncRoot)
					{
						if (clones.Count > 0)
						{
							this.imgClone.Visibility = Visibility.Collapsed;
							this.imgCloneFilled.Visibility = Visibility.Visible;
						}
						else
						{
							this.imgClone.Visibility = Visibility.Visible;
							this.imgCloneFilled.Visibility = Visibility.Collapsed;
						}
					}
				}
      }
    }

    public void Dispose()
    {
      if (this.mControlBase != null)
      {
        // Removal with new delegate instances works because delegates compare equal by target and
        // method.
        this.mControlBase.Created -= new EventHandler(this.MatchControl_Created);
        this.mControlBase.Initialized -= new EventHandler(this.MatchControl_Initialized);
        this.mControlBase.Destroyed -= new EventHandler<ControlDestroyedEventArgs>(this.MatchControl_Destroyed);
        this.mControlBase = null;
      }
      // Once these are null, dispatcher work still queued skips the form and tree calls.
      this.mForm = null;
      this.mComponentTree = null;
    }

    private BitmapImage ConvertToBitmapImage(System.Drawing.Image img)
    {
      using (MemoryStream memoryStream = new MemoryStream())
      {
        img.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
        memoryStream.Position = 0L;
        BitmapImage bitmapImage = new BitmapImage();
        bitmapImage.BeginInit();
        bitmapImage.StreamSource = memoryStream;
        // OnLoad decodes the whole image during EndInit, so the stream can be disposed when the
        // using block ends.
        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
        bitmapImage.EndInit();
        return bitmapImage;
      }
    }

    private MatchControl GetMatchControl(IControl control)
    {
      if (control == null)
        return null;
      // Recurses up the Parent chain and returns null once a control without a parent is reached.
      return control is MatchControl matchControl ? matchControl : this.GetMatchControl(control.Parent);
    }
  }
}
