/*
 * Defines the contract for a theme service that supplies the colors, fonts, sizes and dash styles
 * a block-based automation designer uses when painting. Callers read most values through read-only
 * properties. Per-host lookup methods give colors for a host, and a ThemeMode switch selects
 * between a design state and a debugging state. ThemeChanged lets consumers know they should
 * re-read values. Initialize and SetMode are the only void operations; every other member returns
 * a value.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace RaltaRix.Automation.Design.Services
{
	/// <summary>
	/// The two states a theme can be in, read through Mode and chosen through SetMode.
	/// </summary>
	public enum ThemeMode
	{
		Design,
		Debugging
	}
	/// <summary>
	/// Read-only source of drawing settings: no member accepts a color or size, so every value
	/// comes from the implementation.
	/// </summary>
	public interface IAutomationThemeService
	{
		/// <summary>
		/// A plain EventHandler carries no detail about what changed, so subscribers must re-read
		/// the properties they depend on.
		/// </summary>
		event EventHandler ThemeChanged;

		/// <summary>
		/// These first four properties carry no Category, so a property grid lists them under its
		/// default group.
		/// </summary>
		Color AutomationSelectionOutlineColor { get; }
		Color AutomationBackgroundColor { get; }
		Color AutomationReadOnlyBackgroundColor { get; }
		Color AutopilotSelectionOverlayColor { get; }
		/// <summary>
		/// Category from System.ComponentModel only groups properties when they are shown in a
		/// property grid; it has no effect on the values returned.
		/// </summary>
		[Category("Main Colors")]
		Color GeneralBorderColor { get; }
		[Category("Main Colors")]
		Color GeneralBackgroundColor { get; }
		[Category("Main Colors")]
		Color GeneralTextColor { get; }
		[Category("Main Colors")]
		Color CollapseHandleColor { get; }
		/// <summary>
		/// Each block kind has a header fill and a title text color. Every kind except entry and
		/// exit points and design components also has a sub-text color.
		/// </summary>
		[Category("Header Colors")]
		Color DesignComponentTextColor { get; }
		[Category("Header Colors")]
		Color PropertyHeaderColor { get; }
		[Category("Header Colors")]
		Color MethodHeaderColor { get; }
		[Category("Header Colors")]
		Color EntryPointHeaderColor { get; }
		[Category("Header Colors")]
		Color ExitPointHeaderColor { get; }
		[Category("Header Colors")]
		Color EventHeaderColor { get; }
		[Category("Header Colors")]
		Color PlaceholderHeaderColor { get; }
		[Category("Header Colors")]
		Color InvalidHeaderColor { get; }
		[Category("Header Colors")]
		Color DeprecatedHeaderColor { get; }
		[Category("Header Colors")]
		Color EntryPointTitleTextColor { get; }
		[Category("Header Colors")]
		Color ExitPointTitleTextColor { get; }
		[Category("Header Colors")]
		Color PropertyHeaderTitleTextColor { get; }
		[Category("Header Colors")]
		Color MethodHeaderTitleTextColor { get; }
		[Category("Header Colors")]
		Color EventHeaderTitleTextColor { get; }
		[Category("Header Colors")]
		Color PlaceholderHeaderTitleTextColor { get; }
		[Category("Header Colors")]
		Color InvalidHeaderTitleTextColor { get; }
		[Category("Header Colors")]
		Color DeprecatedHeaderTitleTextColor { get; }
		[Category("Header Colors")]
		Color PropertyHeaderSubTextColor { get; }
		[Category("Header Colors")]
		Color MethodHeaderSubTextColor { get; }
		[Category("Header Colors")]
		Color EventHeaderSubTextColor { get; }
		[Category("Header Colors")]
		Color PlaceholderHeaderSubTextColor { get; }
		[Category("Header Colors")]
		Color InvalidHeaderSubTextColor { get; }
		[Category("Header Colors")]
		Color DeprecatedHeaderSubTextColor { get; }
		/// <summary>
		/// Body colors cover parameter blocks, properties, methods and events, with a separate
		/// color for sensitive data bodies.
		/// </summary>
		[Category("Body Colors")]
		Color ParamBlockBodyColor { get; }
		[Category("Body Colors")]
		Color PropertyBodyColor { get; }
		[Category("Body Colors")]
		Color MethodBodyColor { get; }
		[Category("Body Colors")]
		Color EventBodyColor { get; }
		[Category("Body Colors")]
		Color ParamBlockBodyTextColor { get; }
		[Category("Body Colors")]
		Color PropertyBodyTextColor { get; }
		[Category("Body Colors")]
		Color SensitiveDataBodyColor { get; }
		[Category("Body Colors")]
		Color MethodBodyTextColor { get; }
		[Category("Body Colors")]
		Color EventBodyTextColor { get; }
		/// <summary>
		/// This group gathers fittings, ports, links, error and out-of-scope shading in one place.
		/// </summary>
		[Category("Secondary Colors")]
		Color EditedFittingTextColor { get; }
		[Category("Secondary Colors")]
		Color KeyFittingBackgroundColor { get; }
		[Category("Secondary Colors")]
		Color KeyFittingTextColor { get; }
		[Category("Secondary Colors")]
		Color TryCatchColor { get; }
		[Category("Secondary Colors")]
		Color ExecutionPortColor { get; }
		[Category("Secondary Colors")]
		Color DataPortColor { get; }
		[Category("Secondary Colors")]
		Color DisconnectedDataPortColor { get; }
		[Category("Secondary Colors")]
		Color DisabledPortColor { get; }
		[Category("Secondary Colors")]
		Color DisabledPortOutlineColor { get; }
		[Category("Secondary Colors")]
		Color GeneralPortOutlineColor { get; }
		[Category("Secondary Colors")]
		Color ErrorBackgroundColor { get; }
		[Category("Secondary Colors")]
		Color ErrorTextColor { get; }
		[Category("Secondary Colors")]
		Color OutofScopeBackgroundColor { get; }
		[Category("Secondary Colors")]
		Color OutOfScopeGradientColor { get; }
		[Category("Secondary Colors")]
		Color LinkDataColor { get; }
		[Category("Secondary Colors")]
		Color LinkExecutionColor { get; }
		/// <summary>
		/// Colors for marking execution state: the current and next block, active links, and the
		/// evaluation state of fittings.
		/// </summary>
		[Category("Debugging Colors")]
		Color DebugCurrentBlockOutlineColor { get; }
		[Category("Debugging Colors")]
		Color DebugActiveLinkColor { get; }
		[Category("Debugging Colors")]
		Color DebugActiveLinkOutlineColor { get; }
		[Category("Debugging Colors")]
		Color DebugNextBlockOutlineColor { get; }
		[Category("Debugging Colors")]
		Color DebugEvaluatingTextColor { get; }
		[Category("Debugging Colors")]
		Color DebugEvaluatedTextColor { get; }
		[Category("Debugging Colors")]
		Color DebugEvaluationErrorTextColor { get; }
		[Category("Debugging Colors")]
		Color DebugFittingStaticTextColor { get; }
		[Category("Debugging Colors")]
		Color DebugNotEvaluatedTextColor { get; }
		/// <summary>
		/// Context menu colors reuse the Secondary Colors group, so a property grid shows them
		/// beside the port and error colors rather than in a group of their own.
		/// </summary>
		[Category("Secondary Colors")]
		Color ContextMenuItemHoverColor { get; }
		[Category("Secondary Colors")]
		Color ContextMenuItemColor { get; }
		[Category("Secondary Colors")]
		Color ContextMenuColor { get; }
		[Category("Secondary Colors")]
		Color ContextMenuSeparatorColor { get; }

		/// <summary>
		/// Border and top colors for shadow, error, deprecated and placeholder blocks; shadow
		/// blocks have only a border color here.
		/// </summary>
		[Category("Secondary Colors")]
		Color ShadowBlockBorderColor { get; }
		[Category("Secondary Colors")]
		Color ErrorBlockBorderColor { get; }
		[Category("Secondary Colors")]
		Color ErrorBlockTopColor { get; }
		[Category("Secondary Colors")]
		Color DeprecatedBlockBorderColor { get; }
		[Category("Secondary Colors")]
		Color DeprecatedBlockTopColor { get; }
		[Category("Secondary Colors")]
		Color PlaceholderBlockBorderColor { get; }
		[Category("Secondary Colors")]
		Color PlaceholderBlockTopColor { get; }
		/// <summary>
		/// Mode exposes the current ThemeMode; SetMode is the only member that accepts one.
		/// </summary>
		ThemeMode Mode { get; }
		void SetMode(ThemeMode mode);
		/// <summary>
		/// Each lookup takes a ConnectableHost rather than a kind value, so the service itself
		/// decides which header or body color a host gets.
		/// </summary>
		Color GetMemberTypeHeaderColor(ConnectableHost host);
		Color GetMemberTypeHeaderTitleTextColor(ConnectableHost host);
		Color GetMemberTypeHeaderSubTextColor(ConnectableHost host);
		Color GetMemberTypeBodyColor(ConnectableHost host);
		Color GetMemberTypeBodyTextColor(ConnectableHost host);
		/// <summary>
		/// Both colors come back through out parameters, so callers must declare two variables and
		/// always receive the inner and outer colors together.
		/// </summary>
		void GetHighlightColors(HighlightType highlightType, out Color innerHighlightColor, out Color outerHighlightColor);
		/// <summary>
		/// There are three font factories: one without a style, one with a FontStyle, and a
		/// separate one for design components that also takes a style.
		/// </summary>
		Font GetFont(float fontSize);
		Font GetFont(float fontSize, FontStyle fontStyle);
		Font GetDesignComponentFont(float fontSize, FontStyle fontStyle);
		/// <summary>
		/// Initialize takes no arguments. The interface itself does not state whether other members
		/// may be used before it is called.
		/// </summary>
		void Initialize();
		Font ContextMenuItemFont { get; }
		/// <summary>
		/// Font is a string, unlike ContextMenuItemFont and the GetFont results, which are Font
		/// objects.
		/// </summary>
		string Font { get; }
		/// <summary>
		/// Sizes, paddings, widths and offsets are whole numbers, except CollapseHandleLineWidth,
		/// which is a float.
		/// </summary>
		int TitleFontSize { get; }
		int DesignComponentTitleFontSize { get; }
		int FittingFontSize { get; }
		bool RoundCorners { get; }
		bool UseGradients { get; }
		float CollapseHandleLineWidth { get; }
		int ColumnWidth { get; }
		int GeneralBorderWidth { get; }
		int HighlightWidth { get; }
		int ShadowBlockBorderWidth { get; }
		int AlternativeBlockBorderWidth { get; }
		int GeneralPadding { get; }
		int TopperBottomPadding { get; }
		int ParameterSpacing { get; }
		int PortSpacing { get; }
		int TitleFontVerticalOffset { get; }
		int FittingFontVerticalOffset { get; }
		int FittingVerticalPadding { get; }
		int GeneralHeaderVerticalPadding { get; }
		int ParamBlockHeaderVerticalPadding { get; }
		int ParamBlockWidthPadding { get; }
		int ParamAddButtonVerticalPadding { get; }
		int AutomationSelectionWidth { get; }
		int LeftPortMargin { get; }
		int RightPortMargin { get; }
		int FittingIndentation { get; }
		int Corner { get; }
		int FittingCorner { get; }
		/// <summary>
		/// Dash styles are System.Drawing.Drawing2D values, one each for general, shadow block and
		/// alternative block borders.
		/// </summary>
		DashStyle GeneralBorderDashStyle { get; }
		DashStyle ShadowBlockBorderDashStyle { get; }
		DashStyle AlternativeBlockBorderDashStyle { get; }

		int HeaderDividerHeight { get; }
	}
}
