/*
 * Lets the designer place a placeholder component at a point on the document, forwards debugger
 * commands to a bridge, and reports the debugger's status. It also defines the nested helper types
 * the designer uses: an owner-drawn tooltip, a container of copied blocks whose permission checks
 * combine those of its blocks, a type-and-XML holder for serialization, a text box that accepts
 * Tab, an image list box, a relinking tool and a paste component creator. The relinking tool keeps
 * one designer transaction open from StartRelink until DoRelink, DoCancelRelink or DoNoRelink ends
 * it, so those calls must come in that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using RaltaRix.Automation;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Automation.Debugging;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Services;
using Northwoods.Go;

using SF = System.Windows.Forms;

namespace RaltaRix.Automation.Design;

public partial class AutomationDesignerControl : GoView, IAutomationView, Services.IAutomationDesigner, IConnectionService, RaltaRix.Design.IToolboxComponentCreator, Torrovio.RaltaRix.Design.IAutomationToolboxBridge
{
    /// <summary>
    /// 文書上で指定した場所にプレースホルダーのコンポーネントを追加します。
    /// </summary>
    public object AddPlaceholder(System.Drawing.PointF docPoint)
    {
        // プレースホルダー型をユーザに選択してもらう
        var compType = mAutomationUIBridge.ShowPlaceholderPickTypeWindow();
        // 選択結果がnullを返した場合は抜ける。
        if (compType == null)
            return null;
        // 型名称を決定
        var compName = mNamingService?.CreateName(((IComponent)mAutomator).Site?.Container, "new" + compType.Name);
        // 選択したプレースホルダー型について、参照(アクセスパス)する要素をユーザに選択してもらう。
        var memSelection = mAutomationUIBridge.PromptUserForMemberSelect(AutomationId,
                                                                         compName, 
                                                                         compType, 
                                                                         Array.Empty<MemberInfo>(), 
                                                                         0, 
                                                                         0);
        // A null selection leaves members null, so cancelling the member dialog also stops
        // placement; the dialog opens with no members preselected and both index arguments at
        // zero.
        var members = memSelection?.SelectedMembers.ToArray();
        // 選択結果がnullを返した場合は抜ける。
        if (members == null)
            return null;
        // プレースホルダの導入(コンポーネント作成)
        var compId = ComponentIdentity.Generate("PlaceHolder");
        // コンポーネントを文書に設置する。
        var block = AddComponentToDocument(null, compId, compType, members, memSelection.SubPropertyName, new Point((int)docPoint.X, (int)docPoint.Y)
                                     ,false, true, compName, true) as IConnectionBlock;
        // The block's host is flagged as a placeholder with no instance behind it, and the block,
        // not the host, is what the caller receives.
        block.ConnectableHost.IsNonInstantiatedPlaceholder = true;
        return block;
    }
    
    /// <summary>
    /// デバッガの制御をします。
    /// </summary>
    public void Stop()
    {
        // Each debugger command only forwards to the bridge; the control keeps no debugger state
        // of its own.
        mAutomationDebuggerBridge.Stop();
    }

    /// <summary>
    /// デバッガの制御をします。
    /// </summary>
    public void Continue()
    {
        // Continue is served by the bridge's Resume call.
        mAutomationDebuggerBridge.Resume();
    }

    /// <summary>
    /// デバッガの制御をします。
    /// </summary>
    public void StepInto()
    {
        mAutomationDebuggerBridge.StepInto();
    }

    /// <summary>
    /// デバッガの制御をします。
    /// </summary>
    public void StepOver()
    {
        mAutomationDebuggerBridge.StepOver();
    }

    /// <summary>
    /// デバッガの制御をします。
    /// </summary>
    public void StepOut()
    {
        mAutomationDebuggerBridge.StepOut();
    }

    /// <summary>
    /// デバッガの状態を返します。
    /// デバッガが一時停止中の場合はtrue、それ以外の場合はfalseを返します。
    /// </summary>
    public bool IsDebuggerPaused()
    {
        // A missing debugger counts as not paused, so callers need no null check of their own.
        return mDebugger != null && mDebugger.Status == DebugStatus.Paused;
    }

    /// <summary>
    /// デバッガの状態を返します。
    /// デバッガが非アクティブ状態でない場合はtrue、それ以外の場合はfalseを返します。
    /// </summary>
    public bool IsDebuggerActive()
    {
        // Every status other than Stopped counts as active, so a paused debugger is active too; a
        // missing debugger is inactive.
        return mDebugger != null && mDebugger.Status != DebugStatus.Stopped;
    }

    /// <summary>
    /// ツールチップ周りの処理を実装するクラス。
    /// </summary>
    private class AutomationDesignerToolTip : ToolTip
    {
        /// <summary>
        /// Comes from the theme service at the size of the default control font, and is used both
        /// to measure in Popup and to draw in Draw, so the popup fits the drawn text.
        /// </summary>
        private Font mToolTipFont;

        /// <summary>
        /// The same flags are used for measuring and for drawing; if they differed, the measured
        /// size would not match the drawn text.
        /// </summary>
        private TextFormatFlags mToolTipFlags = (TextFormatFlags.LeftAndRightPadding | TextFormatFlags.NoClipping |
                                                  TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);

        /// <summary>
        /// Instantiates a new instance of the <see cref="AutomationDesignerToolTip"/> class.
        /// </summary>
        public AutomationDesignerToolTip(Services.IAutomationThemeService automationThemeService)
        {
            mToolTipFont = automationThemeService.GetFont(SF.Control.DefaultFont.Size);
            // Without OwnerDraw the Draw event is never raised, and the default renderer would
            // paint the tooltip.
            OwnerDraw = true;
            Draw += ToolTip_Draw;
            Popup += ToolTip_Popup;
        }

        #region Private Methods
        private void ToolTip_Popup(object? sender, PopupEventArgs e)
        {
            // The text is read back from the tooltip that raised the event, for the control it is
            // about to show over.
            string toolTip = (sender as ToolTip)!.GetToolTip(e.AssociatedControl!);
            using (var graphics = e.AssociatedControl!.CreateGraphics())
            {
                // Adds SPACING_FROM_LAST_CONTROL to the width and 8 to the height; for example,
                // text measuring 120 by 15 gives a popup of 120 plus that spacing, by 23.
                var sz = Size.Add(TextRenderer.MeasureText(graphics, toolTip,
                                     mToolTipFont, Size.Empty, mToolTipFlags),
                                     new Size(AutomationDesignerControl.SPACING_FROM_LAST_CONTROL, 8));
                e.ToolTipSize = sz;
            }
        }

        private void ToolTip_Draw(object? sender, DrawToolTipEventArgs e)
        {
            DrawToolTip(e);
        }

        private void DrawToolTip(DrawToolTipEventArgs e)
        {
            // Always paints white text on black and ignores the event's own fore and back colours.
            e.Graphics.FillRectangle(Brushes.Black, e.Bounds);
            TextRenderer.DrawText(e.Graphics, e.ToolTipText, mToolTipFont, e.Bounds, Color.White,
                                    mToolTipFlags);
        }
        #endregion
    }

    /// <summary>
    /// IConnectionBlockオブジェクトのコピー
    /// </summary>
    public class CopiedBlock : IContextMenuValidator, IValidatePaste
    {
        /// <summary>
        /// This list instance is never replaced; Blocks returns it directly, so callers fill it in
        /// place and serialization writes its contents.
        /// </summary>
        private readonly List<IConnectionBlock> mBlocks = new(); // <IConnectionBlockオブジェクトのリスト.

        /// <summary>
        /// IConnectionBlockオブジェクトのリストを取得します。
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<IConnectionBlock> Blocks
        {
            get { return mBlocks; }
        }

        /// <summary>
        /// IConnectableHostオブジェクトを取得/設定します。
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public IConnectableHost ConnectableHost { get; set; }

        /// <summary>
        /// ホストされたインスタンスを取得/設定します。
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public object HostedInstance { get; set; }

        /// <summary>
        /// ホストがそれ自体を指しているかどうかを示す値を取得/設定します。
        /// </summary>
        public bool HostPointsToItself { get; set; }

        /// <summary>
        /// 元のIConnectableHostのIDを取得/設定します。
        /// </summary>
        public ComponentIdentity OriginalConnectableHostId { get; set; }

        /// <summary>
        /// コピーを許可しているかを取得します。
        /// </summary>
        bool IContextMenuValidator.CanCopy
        {
            // Only blocks that implement IContextMenuValidator are asked, and one refusal is
            // enough to forbid copying; an empty list, or one with no such blocks, allows it.
            get { return (!Blocks.OfType<IContextMenuValidator>().Any(b => !b.CanCopy)); }
        }

        /// <summary>
        /// カットを許可しているかを取得します。
        /// </summary>
        bool IContextMenuValidator.CanCut
        {
            // Uses the same rule as CanCopy: a single block that refuses cutting blocks the whole
            // copy.
            get { return (!Blocks.OfType<IContextMenuValidator>().Any(b => !b.CanCut)); }
        }

        /// <summary>
        /// 削除を許可しているかを取得します。
        /// </summary>
        bool IContextMenuValidator.CanDelete
        {
            get
            {
                return (!Blocks.OfType<IContextMenuValidator>().Any(b => !b.CanDelete));
            }
        }

        /// <summary>
        /// 指定するデザイナー ホストのコンテキスト内でペースト操作が許可されているかどうかを判別します。
        /// </summary>
        public bool CanPaste(IDesignerHost designerHost)
        {
            // Each block implementing IValidatePaste is asked with the same designer host, and
            // pasting is allowed only if none refuses; blocks without the interface do not count.
            return (!Blocks.OfType<IValidatePaste>().Any(b => !b.CanPaste(designerHost)));
        }

        /// <summary>
        /// ブロックをコンテナに追加する前にコールされる操作の定義です。
        /// </summary>
        public bool CheckBeforeAddToContainer()
        {
            // Uses the same all-must-agree rule as CanPaste, applied to the check made before
            // adding to the container.
            return (!Blocks.OfType<IValidatePaste>().Any(b => !b.CheckBeforeAddToContainer()));
        }
    }

    /// <summary>
    /// シリアライズ用の特殊化フォーマット
    /// </summary>
    public class AutomationSerializationHelper
    {
        // シリアライズ対象のコンポーネントの型
        public string Type { get; set; } = string.Empty;
        // シリアライズ対象のコンポーネントのXMLブロック
        public string Xml { get; set; } = string.Empty;

        /// <summary>
        /// Instantiates a new instance of the <see cref="AutomationSerializationHelper"/> class.
        /// </summary>
        public AutomationSerializationHelper()
        {
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="AutomationSerializationHelper"/> class.
        /// </summary>
        public AutomationSerializationHelper(string type)
        {
            // Xml stays empty here and is set separately.
            Type = type;
        }
    }

    /// <summary>
    /// Tabキーを入力キーとして扱うTextBox
    /// </summary>
    public class CompTextBox : TextBox
    {
        /// <summary>
        /// Tabキーの押下を入力キーとして扱うようにオーバーライド
        /// </summary>
        /// <param name="keyData">
        /// A <see cref="Keys" />.
        /// </param>
        /// <returns>
        /// true if the specified key is a regular input key; otherwise, false.
        /// </returns>
        protected override bool IsInputKey(Keys keyData)
        {
            // Returning true makes the text box receive Tab itself instead of letting the form
            // move focus to the next control.
            if (keyData == Keys.Tab)
            {
                return true; //Tabを押されたキーとして扱うように変更
            }

            return base.IsInputKey(keyData);
        }
    }

    /// <summary>
    /// ImageList付きのListBoxをエミュレートする。
    /// </summary>
    [ToolboxItem(false)]
    public class ImageListBox : SF.ListBox
    {
        /// <summary>
        /// Instantiates a new instance of the <see cref="ImageListBox"/> class.
        /// </summary>
        public ImageListBox()
        {
            // With OwnerDrawFixed, every item is drawn by OnDrawItem below and all rows have the
            // same height.
            DrawMode = SF.DrawMode.OwnerDrawFixed;
        }

        /// <summary>
        /// 画像を取得/設定します。
        /// </summary>
        public SF.ImageList ImageList { get; set; }

        /// <summary>
        /// ListBoxに画像と文字列を追加する。
        /// </summary>
        protected override void OnDrawItem(SF.DrawItemEventArgs e)
        {
            e.DrawBackground();
            e.DrawFocusRectangle();

            var tmpRec = e.Bounds;
            // ImageList must be set before any item is drawn, because its image width is the
            // offset for the text.
            var sz = ImageList.ImageSize;

            try
            {
                // Items are expected to be ListItem; a failed cast or any other exception drops to
                // the catch block, which draws plain text.
                var item = (ListItem)Items[e.Index];
                if (item.ImageIndex != -1)
                {
                    ImageList.Draw(e.Graphics, tmpRec.Left, tmpRec.Top, item.ImageIndex);
                    // The text starts right of the image; with 16-pixel images and a row at x 0,
                    // the text is drawn at x 16.
                    e.Graphics.DrawString(item.ToString(), e.Font, new SolidBrush(e.ForeColor), tmpRec.Left + sz.Width, tmpRec.Top);
                }
                else
                {
                    e.Graphics.DrawString(item.ToString(), e.Font, new SolidBrush(e.ForeColor), tmpRec.Left, tmpRec.Top);
                }
            }
            catch
            {
                // An index of -1 means there is no item to draw, so the control's Text is drawn
                // instead.
                if (e.Index != -1)
                {
                    e.Graphics.DrawString(Items[e.Index].ToString(), e.Font, new SolidBrush(e.ForeColor), tmpRec.Left, tmpRec.Top);
                }
                else
                {
                    e.Graphics.DrawString(Text, e.Font, new SolidBrush(e.ForeColor), tmpRec.Left, tmpRec.Top);
                }
            }

            // Runs after the custom drawing, so DrawItem subscribers draw over the item.
            base.OnDrawItem(e);
        }

        /// <summary>
        /// テキストの最大表示幅に従ってListBoxの幅を変更する。
        /// </summary>
        public void SetListBoxToMaxItemWidth()
        {
            // Stays 0 for an empty list, which then sets Width to 0.
            var nOutValue = 0;
            for (var i = 0; i < Items.Count; i++)
            {
                var g = CreateGraphics();
                // Each item needs the image width plus its text width; with 16-pixel images and a
                // widest text of 90.4, Convert.ToInt32 gives 90 and Width becomes 106.
                var nTemp = ImageList.ImageSize.Width + Convert.ToInt32(g.MeasureString(Items[i].ToString(), Font).Width);
                if (nTemp > nOutValue)
                {
                    nOutValue = nTemp;
                }

                g.Dispose();
            }

            Width = nOutValue;
        }
    }

    private class CustomRelinkingTool : GoToolRelinking
    {
        private readonly IDesignerHost mDesignerHost;
        private readonly IComponentChangeService mCompChangeService;
        /// <summary>
        /// Opened by StartRelink and closed by exactly one of DoRelink, DoCancelRelink or
        /// DoNoRelink; null means no relink is in progress.
        /// </summary>
        private DesignerTransaction? mTransaction;

        public CustomRelinkingTool(AutomationDesignerControl view, IServiceProvider serviceProvider)
            : base(view)
        {
            var host = serviceProvider.GetService(typeof(IDesignerHost));
            // A designer host is required and its absence throws; the change service may be
            // missing, so every use below goes through a null-conditional call.
            mDesignerHost = host as IDesignerHost ?? throw new ServiceNotAvailableException(typeof(IDesignerHost));
            mCompChangeService = serviceProvider.GetService<IComponentChangeService>(false);
        }

        public override void DoNoRelink(IGoLink oldlink, IGoPort fromPort, IGoPort toPort)
        {
            if (mTransaction != null)
            {
                // Cancels the transaction StartRelink opened, because the link is left where it
                // was.
                mTransaction.Cancel();
                mTransaction = null;
            }
            base.DoNoRelink(oldlink, fromPort, toPort);
        }

        public override void StartRelink(IGoLink oldlink, bool forwards, PointF dc)
        {
            if (mTransaction != null)
            {
                // Cancels any transaction left over from a relink that never finished, before a
                // new one is opened.
                mTransaction.Cancel();
                mTransaction = null;
            }
            // The transaction opens before the changing notice, so undo records the link's state
            // from before the move.
            mTransaction = mDesignerHost.CreateTransaction("Link port change");
            mCompChangeService?.OnComponentChanging(oldlink, null);
            base.StartRelink(oldlink, forwards, dc);
        }

        public override void DoCancelRelink(IGoLink oldlink, IGoPort fromPort, IGoPort toPort)
        {
            if (mTransaction != null)
            {
                // A cancelled drag undoes everything recorded since StartRelink.
                mTransaction.Cancel();
                mTransaction = null;
            }
            base.DoCancelRelink(oldlink, fromPort, toPort);
        }

        public override void DoRelink(IGoLink oldlink, IGoPort fromPort, IGoPort toPort)
        {
            try
            {
                base.DoRelink(oldlink, fromPort, toPort);
                // Reports the change only after the base relink succeeds, so it lands inside the
                // open transaction.
                mCompChangeService?.OnComponentChanged(oldlink, null, null!, null!);
            }
            catch
            {
                // On failure the transaction is cancelled and set to null before rethrowing, so
                // finally does not commit it; this path assumes StartRelink has opened one.
                mTransaction!.Cancel();
                mTransaction = null;
                throw;
            }
            finally
            {
                if (mTransaction != null)
                {
                    // Reached only on success, where the relink is committed as one undoable step.
                    mTransaction.Commit();
                    mTransaction = null;
                }
            }
        }
    }

    /// <summary>
    /// オートメーションデザイナ基盤でのペースト操作用コンポーネント作成クラス
    /// </summary>
    public class PasteComponentCreator : RaltaRix.Design.ComponentCreator
    {
        /// <summary>
        /// 指定したServiceProviderで初期化を行う新しいインスタンスを作成します。
        /// </summary>
        public PasteComponentCreator(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        /// <summary>
        /// ペースト操作に伴うコンポーネント作成時に使用するメソッド。
        /// </summary>
        /// <param name="componentClass">作成対象のコンポーネントの型</param>
        /// <param name="name">コンポーネント名</param>
        public override IComponent CreateComponent(Type componentClass, string name)
        {
            // The component class needs a public parameterless constructor; the site created next
            // gives it its name and ties it to the base class's designer host and that host's
            // container.
            var comp = (IComponent)Activator.CreateInstance(componentClass);
            comp.Site = new ComponentSite(comp, name, mDesignerHost, mDesignerHost.Container);
            return comp;
        }
    }

    private delegate void DragDropDelegate(SF.DragEventArgs e);
}
