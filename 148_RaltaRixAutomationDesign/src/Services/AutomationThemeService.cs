/*
 * Supplies the colors, fonts and fixed layout metrics for drawing the automation designer, and
 * swaps part of the palette between a design look and a debugging look. Most colors are fetched by
 * resource key from the studio theme service. InitializeDefaultColors fills the mode-independent
 * set and caches the black and white values. SetDesignMode or SetDebugMode then overwrites the
 * body, background and selection colors that differ by mode. Initialize must run once after
 * construction, and the palette is rebuilt whenever the studio theme changes or a debugger
 * attaches or detaches, with ThemeChanged raised so listeners can respond.
 */
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Automation.Debugging;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;

namespace RaltaRix.Automation.Design.Services
{
    [Service(typeof(IAutomationThemeService), ServiceType.OS, SupportedContainers.AutomationDesigner | SupportedContainers.Studio)]
    public class AutomationThemeService : IAutomationThemeService, IDisposable
    {
        /// <summary>
        /// Outline around selected automation items; both mode setters assign it from the same
        /// resource, so it is only filled once SetDesignMode or SetDebugMode has run.
        /// </summary>
        public Color AutomationSelectionOutlineColor { get; private set; }
        
        /// <summary>
        /// Canvas background; design and debug modes read different resource keys, and in each mode
        /// this and the read-only background below get the same value.
        /// </summary>
        public Color AutomationBackgroundColor { get; private set; }
        
        public Color AutomationReadOnlyBackgroundColor { get; private set; }
        
        /// <summary>
        /// Category only groups these properties when they are shown in a PropertyGrid; the values
        /// come from InitializeDefaultColors, and private setters keep callers from changing them.
        /// </summary>
        [Category("Main Colors")]
        public Color GeneralBorderColor { get; private set; }
        
        [Category("Main Colors")]
        public Color GeneralBackgroundColor { get; private set; }
        
        [Category("Main Colors")]
        public Color GeneralTextColor { get; private set; }
        
        [Category("Main Colors")]
        public Color CollapseHandleColor { get; private set; }

        /// <summary>
        /// Every header color is mode-independent and set in InitializeDefaultColors; the
        /// GetMemberType helpers below choose among the Property, Method and Event variants of
        /// these.
        /// </summary>
        [Category("Header Colors")]
        public Color EntryPointHeaderColor { get; private set; }
        
        [Category("Header Colors")]
        public Color ExitPointHeaderColor { get; private set; }
        
        [Category("Header Colors")]
        public Color DesignComponentTextColor { get; private set; }
        
        [Category("Header Colors")]
        public Color PropertyHeaderColor { get; private set; }
        
        [Category("Header Colors")]
        public Color MethodHeaderColor { get; private set; }
        
        [Category("Header Colors")]
        public Color EventHeaderColor { get; private set; }
        
        [Category("Header Colors")]
        public Color PlaceholderHeaderColor { get; private set; }
        
        [Category("Header Colors")]
        public Color InvalidHeaderColor { get; private set; }
        
        [Category("Header Colors")]
        public Color DeprecatedHeaderColor { get; private set; }
        
        [Category("Header Colors")]
        public Color EntryPointTitleTextColor { get; private set; }
        
        [Category("Header Colors")]
        public Color ExitPointTitleTextColor { get; private set; }
        
        [Category("Header Colors")]
        public Color PropertyHeaderTitleTextColor { get; private set; }
        
        [Category("Header Colors")]
        public Color MethodHeaderTitleTextColor { get; private set; }
        
        [Category("Header Colors")]
        public Color EventHeaderTitleTextColor { get; private set; }
        
        [Category("Header Colors")]
        public Color PlaceholderHeaderTitleTextColor { get; private set; }
        
        [Category("Header Colors")]
        public Color InvalidHeaderTitleTextColor { get; private set; }
        
        [Category("Header Colors")]
        public Color DeprecatedHeaderTitleTextColor { get; private set; }
        
        [Category("Header Colors")]
        public Color PropertyHeaderSubTextColor { get; private set; }
        
        [Category("Header Colors")]
        public Color MethodHeaderSubTextColor { get; private set; }
        
        [Category("Header Colors")]
        public Color EventHeaderSubTextColor { get; private set; }
        
        [Category("Header Colors")]
        public Color PlaceholderHeaderSubTextColor { get; private set; }
        
        [Category("Header Colors")]
        public Color InvalidHeaderSubTextColor { get; private set; }
        
        [Category("Header Colors")]
        public Color DeprecatedHeaderSubTextColor { get; private set; }
        
        /// <summary>
        /// Bodies are the mode-dependent part of the palette, except SensitiveDataBodyColor:
        /// SetDebugMode gives every body the cached black with white text, while SetDesignMode
        /// gives them one shared design body resource with black text.
        /// </summary>
        [Category("Body Colors")]
        public Color ParamBlockBodyColor { get; private set; }
        
        [Category("Body Colors")]
        public Color PropertyBodyColor { get; private set; }
        
        [Category("Body Colors")]
        public Color MethodBodyColor { get; private set; }
        
        [Category("Body Colors")]
        public Color EventBodyColor { get; private set; }
        
        [Category("Body Colors")]
        public Color ParamBlockBodyTextColor { get; private set; }
        
        [Category("Body Colors")]
        public Color PropertyBodyTextColor { get; private set; }
        
        [Category("Body Colors")]
        public Color SensitiveDataBodyColor { get; private set; }
        
        [Category("Body Colors")]
        public Color MethodBodyTextColor { get; private set; }
        
        [Category("Body Colors")]
        public Color EventBodyTextColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color EditedFittingTextColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color KeyFittingBackgroundColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color KeyFittingTextColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color TryCatchColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color ExecutionPortColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color DataPortColor { get; private set; }
        
        /// <summary>
        /// In design mode this is derived from DataPortColor rather than fetched, so it follows the
        /// data-port resource after every theme change; in debug mode it is the cached white.
        /// </summary>
        [Category("Secondary Colors")]
        public Color DisconnectedDataPortColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color DisabledPortColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color DisabledPortOutlineColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color GeneralPortOutlineColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color ErrorBackgroundColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color ErrorTextColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color OutofScopeBackgroundColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color OutOfScopeGradientColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color LinkDataColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color LinkExecutionColor { get; private set; }
        
        /// <summary>
        /// Although grouped under debugging, these are set in InitializeDefaultColors and keep the
        /// same values while the design palette is active.
        /// </summary>
        [Category("Debugging Colors")]
        public Color DebugCurrentBlockOutlineColor { get; private set; }
        
        [Category("Debugging Colors")]
        public Color DebugActiveLinkColor { get; private set; }
        
        [Category("Debugging Colors")]
        public Color DebugActiveLinkOutlineColor { get; private set; }
        
        [Category("Debugging Colors")]
        public Color DebugNextBlockOutlineColor { get; private set; }
        
        [Category("Debugging Colors")]
        public Color DebugEvaluatingTextColor { get; private set; }
        
        [Category("Debugging Colors")]
        public Color DebugEvaluatedTextColor { get; private set; }
        
        [Category("Debugging Colors")]
        public Color DebugEvaluationErrorTextColor { get; private set; }
        
        [Category("Debugging Colors")]
        public Color DebugFittingStaticTextColor { get; private set; }
        
        [Category("Debugging Colors")]
        public Color DebugNotEvaluatedTextColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color ContextMenuItemHoverColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color ContextMenuItemColor { get; private set; }

        [Category("Secondary Colors")]
        public Color ContextMenuColor { get; private set; }

        [Category("Secondary Colors")]
        public Color ContextMenuSeparatorColor { get; private set; }

        public bool UseGradients { get; private set; }
        
        [Category("Secondary Colors")]
        public Color ShadowBlockBorderColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color ErrorBlockBorderColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color ErrorBlockTopColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color DeprecatedBlockBorderColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color DeprecatedBlockTopColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color PlaceholderBlockBorderColor { get; private set; }
        
        [Category("Secondary Colors")]
        public Color PlaceholderBlockTopColor { get; private set; }

        /// <summary>
        /// Created once at 9.75 points regular on first read and returned as the same instance
        /// afterwards, so callers must not dispose it; it keeps the family resolved at that time
        /// even after later theme changes.
        /// </summary>
        public Font ContextMenuItemFont
        {
            get
            {
                if (mContextMenuItemFont == null)
                {
                    this.mContextMenuItemFont = this.GetFont(9.75f);
                }

                return this.mContextMenuItemFont;
            }
        }
        
        /// <summary>
        /// Name of the resolved family, so it reports the system default family's name when the
        /// preferred family could not be created.
        /// </summary>
        public string Font
        {
            get { return this.FontFamily.Name; }
        }
        
        /// <summary>
        /// Resolved lazily and cached for the life of the service. The FontFamily constructor
        /// throws when the named family isn't installed, and the catch falls back to the default
        /// system font's family instead of failing the caller.
        /// </summary>
        public FontFamily FontFamily
        {
            get
            {
                if (mFontFamily == null)
                {
                    try
                    {
                        this.mFontFamily = new FontFamily(AutomationThemeService.OPEN_SANS_SEMIBOLD);
                    }
                    catch
                    {
                        this.mFontFamily = SystemFonts.DefaultFont.FontFamily;
                    }
                }

                return this.mFontFamily;
            }
        }

        /// <summary>
        /// Same lazy resolve-and-fallback as FontFamily but for the regular weight; the two fields
        /// are cached separately, so one can fall back while the other succeeds.
        /// </summary>
        public FontFamily DesignComponentFontFamily
        {
            get
            {
                if (this.mDesignComponentFontFamily == null)
                {
                    try
                    {
                        this.mDesignComponentFontFamily = new FontFamily(AutomationThemeService.OPEN_SANS);
                    }
                    catch
                    {
                        this.mDesignComponentFontFamily = SystemFonts.DefaultFont.FontFamily;
                    }
                }

                return this.mDesignComponentFontFamily;
            }
        }
        
        /// <summary>
        /// These layout metrics start at fixed values and have private setters that nothing in this
        /// class calls after construction, so they stay the same across studio theme changes and
        /// mode switches.
        /// </summary>
        public int TitleFontSize { get; private set; } = 11;
        
        public int DesignComponentTitleFontSize { get; private set; } = 10;
        
        public int FittingFontSize { get; private set; } = 10;
        public float CollapseHandleLineWidth { get; private set; } = 1.5f;
        public int ColumnWidth { get; private set; } = 22;
        public int GeneralBorderWidth { get; private set; } = 1;
        public int HighlightWidth { get; private set; } = 1;
        public int ShadowBlockBorderWidth { get; private set; } = 4;
        public int AlternativeBlockBorderWidth { get; private set; } = 1;
        public int GeneralPadding { get; private set; } = 6;
        public int TopperBottomPadding { get; private set; } = 4;
        public int ParameterSpacing { get; private set; } = 2;
        public int PortSpacing { get; private set; } = 3;
        public int TitleFontVerticalOffset { get; private set; } = 2;
        public int FittingFontVerticalOffset { get; private set; } = 2;
        public int FittingVerticalPadding { get; private set; } = 2;
        public int GeneralHeaderVerticalPadding { get; private set; } = 10;
        
        public int ParamBlockHeaderVerticalPadding { get; private set; } = 1;
        
        public int ParamBlockWidthPadding { get; private set; } = 5;
        public int ParamAddButtonVerticalPadding { get; private set; } = 6;
        public int AutomationSelectionWidth { get; private set; } = 3;
        public int LeftPortMargin { get; private set; } = 3;
        public int RightPortMargin { get; private set; } = 3;
        public int FittingIndentation { get; private set; } = 2;
        public int Corner { get; private set; } = 6;
        public int FittingCorner { get; private set; } = 2;
        /// <summary>
        /// GeneralBorderDashStyle and AlternativeBlockBorderDashStyle have no initializer, so they
        /// hold DashStyle.Solid, the enum's zero value, while shadow block borders start dashed.
        /// </summary>
        public DashStyle GeneralBorderDashStyle { get; private set; }
        public DashStyle ShadowBlockBorderDashStyle { get; private set; } = DashStyle.Dash;
        public DashStyle AlternativeBlockBorderDashStyle { get; private set; }
        public bool RoundCorners { get; private set; } = true;
        /// <summary>
        /// Get-only, so unlike the other metrics it can't be changed even from inside the class.
        /// </summary>
        public int HeaderDividerHeight { get; } = 2;

        /// <summary>
        /// Assigned only in SetMode, before the palette switch; Initialize applies a mode's colors
        /// without touching this property.
        /// </summary>
        public ThemeMode Mode { get; private set; }

        /// <summary>
        /// Only wires events; no colors are loaded here, so every color property holds
        /// default(Color) until Initialize runs.
        /// </summary>
        public AutomationThemeService(IAutomationDebuggerService debugger, IStudioThemeService studioThemeService, IAutomationDebuggerBridge automationDebuggerBridge)
        {
            mAutomationDebuggerBridge = automationDebuggerBridge;
            mStudioThemeService = studioThemeService;
            
            // A studio theme change re-reads every resource-backed color; Dispose removes this
            // handler.
            mStudioThemeService.ThemeChanged += StudioThemeService_ThemeChanged;
            
            // Attach and detach rebuild only the mode-dependent colors, using the black, white and
            // data-port values cached by the last InitializeDefaultColors call.
            debugger.Attached += (sender, args) =>
            {
                SetMode(ThemeMode.Debugging);
            };

            debugger.Detached += (sender, args) =>
            {
                SetMode(ThemeMode.Design);
            };
        }

        /// <summary>
        /// Raised by SetMode after the new colors are in place; handlers run synchronously on the
        /// thread that called SetMode.
        /// </summary>
        public event EventHandler ThemeChanged;

        /// <summary>
        /// Records the mode, rewrites the mode-dependent colors and only then notifies listeners,
        /// so handlers always read the finished palette. Calling it with the current mode still
        /// re-reads the resources and raises ThemeChanged.
        /// </summary>
        public void SetMode(ThemeMode mode)
        {
            Mode = mode;
            
            switch (mode)
            {
                case ThemeMode.Design:
                    SetDesignMode();
                    break;
                case ThemeMode.Debugging:
                    SetDebugMode();
                    break;
                // Any value outside Design and Debugging, such as an out-of-range cast, throws
                // after Mode has already been assigned but before ThemeChanged is raised, leaving
                // the previous colors in place.
                default:
                    throw new ApplicationException($"Unexpected Theme mode: {mode}");
            }
            
            ThemeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Checks run in priority order: entry points, exit points and wait-for-event hosts always
        /// get method colors, then type proxies get property colors whatever their member type, and
        /// only then does EffectiveMemberType decide. For example, a type proxy whose
        /// EffectiveMemberType is Method gets PropertyHeaderColor. Other member types, such as
        /// fields or constructors, fall through to white. The host must not be null: a null fails
        /// every type test and then throws when IsTypeProxy is read.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public Color GetMemberTypeHeaderColor(ConnectableHost host)
        {
            if (host is EntryPoint || host is ExitPoint || host is WaitForEvent)
            {
                return MethodHeaderColor;
            }
            
            if (host.IsTypeProxy)
            {
                return this.PropertyHeaderColor;
            }
            
            switch (host.EffectiveMemberType)
            {
                case MemberTypes.Method:
                    return this.MethodHeaderColor;
                
                case MemberTypes.Event:
                    return this.EventHeaderColor;
                
                case MemberTypes.Property:
                    return this.PropertyHeaderColor;
            }
            
            return Color.White;
        }

        /// <summary>
        /// Same priority order as GetMemberTypeHeaderColor, but member types with no case fall back
        /// to black instead of white.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public Color GetMemberTypeHeaderTitleTextColor(ConnectableHost host)
        {
            if (host is EntryPoint || host is ExitPoint || host is WaitForEvent)
            {
                return MethodHeaderTitleTextColor;
            }
            
            if (host.IsTypeProxy)
            {
                return this.PropertyHeaderTitleTextColor;
            }
            
            switch (host.EffectiveMemberType)
            {
                case MemberTypes.Method:
                    return this.MethodHeaderTitleTextColor;
                
                case MemberTypes.Event:
                    return this.EventHeaderTitleTextColor;
                
                case MemberTypes.Property:
                    return this.PropertyHeaderTitleTextColor;
            }

            return Color.Black;
        }
        
        /// <summary>
        /// Same selection order for header sub-text; the Invalid, Deprecated and Placeholder
        /// sub-text colors are never chosen here and have to be read directly.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public Color GetMemberTypeHeaderSubTextColor(ConnectableHost host)
        {
            if (host is EntryPoint || host is ExitPoint || host is WaitForEvent)
            {
                return MethodHeaderSubTextColor;
            }
            
            if (host.IsTypeProxy)
            {
                return this.PropertyHeaderSubTextColor;
            }
            
            switch (host.EffectiveMemberType)
            {
                case MemberTypes.Method:
                    return this.MethodHeaderSubTextColor;
                
                case MemberTypes.Event:
                    return this.EventHeaderSubTextColor;
                
                case MemberTypes.Property:
                    return this.PropertyHeaderSubTextColor;
            }

            return Color.Black;
        }
        
        /// <summary>
        /// Body colors depend on the mode, so the same host yields different results: under the
        /// debug palette a method host gets the cached black, under the design palette the design
        /// body resource. Member types with no case fall back to white in both modes.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public Color GetMemberTypeBodyColor(ConnectableHost host)
        {
            if (host is EntryPoint || host is ExitPoint || host is WaitForEvent)
            {
                return MethodBodyColor;
            }
            
            if (host.IsTypeProxy)
            {
                return this.PropertyBodyColor;
            }
            
            switch (host.EffectiveMemberType)
            {
                case MemberTypes.Method:
                    return this.MethodBodyColor;
                
                case MemberTypes.Event:
                    return this.EventBodyColor;
                
                case MemberTypes.Property:
                    return this.PropertyBodyColor;
            }

            return Color.White;
        }

        /// <summary>
        /// Pairs with GetMemberTypeBodyColor: each branch returns the text color of the same kind,
        /// so a debug-mode body gets white text and a design-mode body black text; member types
        /// with no case fall back to black.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public Color GetMemberTypeBodyTextColor(ConnectableHost host)
        {
            if (host is EntryPoint || host is ExitPoint || host is WaitForEvent)
            {
                return MethodBodyTextColor;
            }
            
            if (host.IsTypeProxy)
            {
                return this.PropertyBodyTextColor;
            }
            
            switch (host.EffectiveMemberType)
            {
                case MemberTypes.Method:
                    return this.MethodBodyTextColor;
                
                case MemberTypes.Event:
                    return this.EventBodyTextColor;

                case MemberTypes.Property:
                    return this.PropertyBodyTextColor;
            }

            return Color.Black;
        }

        /// <summary>
        /// Reads the studio theme on every call rather than using cached properties, so results
        /// follow theme changes without a rebuild; every branch assigns both out values.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public void GetHighlightColors(HighlightType highlightType, out Color innerHighlightColor, out Color outerHighlightColor)
        {
            switch (highlightType)
            {
                case HighlightType.Selected:
                    innerHighlightColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioProjectOverviewBlueBrush");
                    outerHighlightColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerSelectedOuterHighlightBrush");
                    break;
                case HighlightType.Parent:
                    // Uses the cached black, so the parent's inner color reflects the last
                    // InitializeDefaultColors call rather than a fresh lookup.
                    innerHighlightColor = this.mBlackBrush;
                    outerHighlightColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerSelectedOuterHighlightBrush");
                    break;
                case HighlightType.Child:
                    innerHighlightColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioGreenBrush");
                    outerHighlightColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerChildOuterHighlightBrush");
                    break;
                // Any highlight kind without its own case, including one added to the enum later,
                // gets the transparent resource for both inner and outer colors.
                default:
                    innerHighlightColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioTransparentBrush");
                    outerHighlightColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioTransparentBrush");
                    break;
            }
        }

        public Color AutopilotSelectionOverlayColor { get; private set; }
        
        /// <summary>
        /// Each call builds a new Font that the caller owns and must dispose; only
        /// ContextMenuItemFont is cached.
        /// </summary>
        public Font GetFont(float fontSize)
        {
            return GetFont(fontSize, FontStyle.Regular);
        }

        /// <summary>
        /// Uses the resolved FontFamily, so the first call may trigger the family lookup and its
        /// fallback; the size is in points, the default unit of this Font constructor.
        /// </summary>
        public Font GetFont(float fontSize, FontStyle fontStyle)
        {
            return new Font(this.FontFamily, fontSize, fontStyle);
        }
        
        /// <summary>
        /// Same as GetFont but with the regular-weight family; the caller owns the returned Font.
        /// </summary>
        public Font GetDesignComponentFont(float fontSize, FontStyle fontStyle)
        {
            return new Font(this.DesignComponentFontFamily, fontSize, fontStyle);
        }
        
        /// <summary>
        /// Must run before either mode setter, which read mBlackBrush, mWhiteBrush and
        /// DataPortColor set here. Several properties share one resource key, so changing that
        /// resource in the studio theme moves all of them together.
        /// </summary>
        private void InitializeDefaultColors()
        {
            // Fetched once and reused by many properties below and by both mode setters, so all of
            // those change together when the studio theme changes.
            this.mBlackBrush = this.mStudioThemeService.GetGDIColorFromResource("TorrovioBlackBrush");
            mWhiteBrush = this.mStudioThemeService.GetGDIColorFromResource("TorrovioWhiteBrush");
            
            // The current block outline, active link and evaluated text all read one resource, so
            // they always render in the same color.
            this.DebugCurrentBlockOutlineColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerEvaluatedTextBrush");
            this.DebugActiveLinkColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerEvaluatedTextBrush");
            this.DebugActiveLinkOutlineColor = this.mWhiteBrush;
            this.DebugNextBlockOutlineColor = this.mWhiteBrush;
            this.DebugEvaluatingTextColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioGoldBrush");
            this.DebugEvaluatedTextColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerEvaluatedTextBrush");
            this.DebugEvaluationErrorTextColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioRedBrush");
            this.DebugFittingStaticTextColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioOrangeRedBrush");
            this.DebugNotEvaluatedTextColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioLightGrayBrush");
            
            this.ContextMenuItemColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioTransparentBrush");
            this.ContextMenuColor = this.mWhiteBrush;
            this.ContextMenuSeparatorColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioHomePageImageGreyBrush");
            this.ContextMenuItemHoverColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerContextMenuItemHoverBrush");
            
            this.EntryPointTitleTextColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerEntryPointTitleTextBrush");
            this.EntryPointHeaderColor = this.mWhiteBrush;
            this.ExitPointHeaderColor = this.mWhiteBrush;
            this.ExitPointTitleTextColor = this.mBlackBrush;
            this.GeneralTextColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerGeneralTextBrush");
            this.GeneralBackgroundColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerGeneralBackgroundBrush");
            
            // Links read the same keys as the matching port colors further down, so a data link
            // matches DataPortColor and an execution link matches ExecutionPortColor.
            this.LinkDataColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerDataPortBrush");
            this.LinkExecutionColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioBreakpointExecutionLinkBrush");
            this.GeneralBorderColor = this.mWhiteBrush;
            this.CollapseHandleColor = this.mBlackBrush;
            
            this.DesignComponentTextColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerDesignComponentTextBrush");
            this.PropertyHeaderColor = this.mWhiteBrush;
            this.MethodHeaderColor = this.mWhiteBrush;
            this.EventHeaderColor = this.mWhiteBrush;
            this.InvalidHeaderColor = this.mWhiteBrush;
            this.DeprecatedHeaderColor = this.mWhiteBrush;
            this.PlaceholderHeaderColor = this.mWhiteBrush;
            
            this.PropertyHeaderTitleTextColor = this.mBlackBrush;
            this.MethodHeaderTitleTextColor = this.mBlackBrush;
            this.EventHeaderTitleTextColor = this.mBlackBrush;
            this.InvalidHeaderTitleTextColor = this.mBlackBrush;
            this.DeprecatedHeaderTitleTextColor = this.mBlackBrush;
            this.PlaceholderHeaderTitleTextColor = this.mBlackBrush;
            
            this.PropertyHeaderSubTextColor = this.mBlackBrush;
            this.MethodHeaderSubTextColor = this.mBlackBrush;
            this.EventHeaderSubTextColor = this.mBlackBrush;
            this.InvalidHeaderSubTextColor = this.mWhiteBrush;
            this.DeprecatedHeaderSubTextColor = this.mBlackBrush;
            this.PlaceholderHeaderSubTextColor = this.mBlackBrush;
            
            this.SensitiveDataBodyColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerSensitiveDataBodyBrush");

            this.KeyFittingBackgroundColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerKeyFittingBackgroundBrush");
            this.KeyFittingTextColor = this.mBlackBrush;
            this.TryCatchColor = this.mWhiteBrush;
            
            // DataPortColor has to be assigned here before SetDesignMode runs, because the design
            // palette derives DisconnectedDataPortColor from it.
            this.ExecutionPortColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioBreakpointExecutionLinkBrush");
            this.DataPortColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerDataPortBrush");
            
            this.GeneralPortOutlineColor = this.mWhiteBrush;
            this.DisabledPortColor = this.mWhiteBrush;
            // Disabled port outlines and placeholder block borders read the same overview border
            // resource.
            this.DisabledPortOutlineColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationOverviewBorderBrush");
            
            this.ErrorBackgroundColor = this.mWhiteBrush;
            this.ErrorTextColor = this.mBlackBrush;
            this.OutofScopeBackgroundColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerOutOfScopeBackgroundBrush");

            this.ShadowBlockBorderColor = this.mBlackBrush;
            this.ErrorBlockBorderColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerErrorBlockBorderBrush");
            this.ErrorBlockTopColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerErrorBlockTopBrush");
            
            this.DeprecatedBlockBorderColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerDeprecatedBlockBorderBrush");
            this.DeprecatedBlockTopColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerDeprecatedBlockTopBrush");
            
            this.PlaceholderBlockBorderColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationOverviewBorderBrush");
            this.PlaceholderBlockTopColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerPlaceholderBlockTopBrush");
        }

        /// <summary>
        /// Switches only the mode-dependent subset: every body becomes the cached black with white
        /// text, the background uses the debug background key, and edited fitting text shares the
        /// evaluated-text resource with the debugging colors. If InitializeDefaultColors has not
        /// run yet, the cached black and white are still default(Color).
        /// </summary>
        private void SetDebugMode()
        {
            this.AutomationBackgroundColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerDebugBackgroundBrush");
            this.AutomationReadOnlyBackgroundColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerDebugBackgroundBrush");
            this.MethodBodyColor = this.mBlackBrush;
            this.MethodBodyTextColor = this.mWhiteBrush;
            this.PropertyBodyColor = this.mBlackBrush;
            this.PropertyBodyTextColor = this.mWhiteBrush;
            this.ParamBlockBodyColor = this.mBlackBrush;
            this.ParamBlockBodyTextColor = this.mWhiteBrush;
            this.EventBodyColor = this.mBlackBrush;
            this.EventBodyTextColor = this.mWhiteBrush;
            this.DisconnectedDataPortColor = this.mWhiteBrush;
            this.EditedFittingTextColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerEvaluatedTextBrush");
            this.AutomationSelectionOutlineColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationSelectionOutlineBrush");
            this.AutopilotSelectionOverlayColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutopilotSelectionOverlayBrush");
        }

        /// <summary>
        /// Must assign every property that SetDebugMode assigns, otherwise a value from the debug
        /// palette would survive a switch back to design; the two setters currently cover the same
        /// fourteen properties.
        /// </summary>
        private void SetDesignMode()
        {
            this.AutomationBackgroundColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerBackgroundBrush");
            this.AutomationReadOnlyBackgroundColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerBackgroundBrush");
            this.AutomationSelectionOutlineColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationSelectionOutlineBrush");
            this.MethodBodyColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerParamBlockBodyBrush");
            this.MethodBodyTextColor = this.mBlackBrush;
            this.PropertyBodyColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerParamBlockBodyBrush");
            this.PropertyBodyTextColor = this.mBlackBrush;
            this.ParamBlockBodyTextColor = this.mBlackBrush;
            this.ParamBlockBodyColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerParamBlockBodyBrush");
            this.EventBodyColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutomationDesignerParamBlockBodyBrush");
            this.EventBodyTextColor = this.mBlackBrush;
            // ControlPaint.LightLight returns a much lighter shade of the given color, so
            // disconnected ports show a faded version of the data-port color and track that
            // resource after each theme change.
            this.DisconnectedDataPortColor = ControlPaint.LightLight(this.DataPortColor);
            this.EditedFittingTextColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioMethodBrush");
            this.AutopilotSelectionOverlayColor = this.mStudioThemeService.GetGDIColorFromResource("TorrovioAutopilotSelectionOverlayBrush");
        }
        
        /// <summary>
        /// A studio theme change can alter any resource, so the mode-independent colors are re-read
        /// first and the mode palette is rebuilt from the debugger bridge's current state; SetMode
        /// then raises ThemeChanged once for the whole update.
        /// </summary>
        private void StudioThemeService_ThemeChanged(object sender, EventArgs e)
        {
            InitializeDefaultColors();
            SetMode(mAutomationDebuggerBridge.IsDebugging ? ThemeMode.Debugging : ThemeMode.Design);
        }
        
        /// <summary>
        /// The null check makes a second Dispose a no-op. Once the field is cleared, any later call
        /// that reads the studio theme, such as GetHighlightColors, throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            if (mStudioThemeService != null)
            {
                mStudioThemeService.ThemeChanged -= StudioThemeService_ThemeChanged;
                mStudioThemeService = null;
            }
        }

        /// <summary>
        /// Lazily filled caches; null means the font or family has not been resolved yet.
        /// </summary>
        private Font? mContextMenuItemFont;
        /// <summary>
        /// Passed to the FontFamily constructor; each must match an installed family name or the
        /// getters fall back to the system default family.
        /// </summary>
        private const string OPEN_SANS_SEMIBOLD = "Open Sans SemiBold";
        private const string OPEN_SANS = "Open Sans";
        private FontFamily? mFontFamily;
        private FontFamily? mDesignComponentFontFamily;
        /// <summary>
        /// Despite the Brush suffix these hold Color values, cached by InitializeDefaultColors and
        /// shared by many properties and both mode setters.
        /// </summary>
        private Color mWhiteBrush;

        private Color mBlackBrush;
        /// <summary>
        /// Not readonly because Dispose clears it; everything that reads theme resources needs it
        /// to be set.
        /// </summary>
        private IStudioThemeService mStudioThemeService;
        /// <summary>
        /// Queried for IsDebugging at startup and on each studio theme change, so the rebuilt
        /// palette matches whether a debugger is active at that moment.
        /// </summary>
        private readonly IAutomationDebuggerBridge mAutomationDebuggerBridge;

        /// <summary>
        /// Must be called once after construction and before the colors are used: it loads the base
        /// colors, then applies the palette for the current debugging state. Unlike SetMode it
        /// neither assigns Mode nor raises ThemeChanged, so listeners are not told about this first
        /// load.
        /// </summary>
        public void Initialize()
        {
            InitializeDefaultColors();
            
            if (mAutomationDebuggerBridge.IsDebugging)
            {
                SetDebugMode();
            }
            else
            {
                SetDesignMode();
            }
        }
    }
}
