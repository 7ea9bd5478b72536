/*
 * Base match rule that compares a Uri component by component against TextMatchData patterns for
 * fragment, host, path, query and scheme, plus a numeric port. A blank pattern or a port of 0
 * leaves that component unchecked. Checks run in a fixed order and stop at the first failure,
 * which is traced with the expected and actual values. Initialize fills every pattern from a
 * sample Uri.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Utils.Extensions;
using System.Diagnostics.CodeAnalysis;

namespace RaltaRix.Adapters.MatchRules
{
	/// <summary>
	/// Abstract class for URI's.
	/// </summary>
	[Description("Uri Rule")]
	public abstract class UriMatchRule : MatchRule
	{
		#region Private Data
		
		/// <summary>
		/// The pattern fields start as TextMatchData.Empty, and the setters map null back to it, so
		/// IsMatch can read .Text without null checks.
		/// </summary>
		private TextMatchData mFragment = TextMatchData.Empty;
		private TextMatchData mHost = TextMatchData.Empty;
		private TextMatchData mPath = TextMatchData.Empty;
		private TextMatchData mQuery = TextMatchData.Empty;
		private TextMatchData mScheme = TextMatchData.Empty;
		/// <summary>
		/// 0 disables the port check.
		/// </summary>
		private int mPort;
		#endregion
		#region Public Properties
		
		/// <summary>
		/// Match rule for the URI fragment.
		/// </summary>
		[Editor("RaltaRix.Adapters.Design.Editors.TextMatchDataEditor,RaltaRix.Adapters.Design", typeof(UITypeEditor))]
		public TextMatchData Fragment
		{
			get { return mFragment; }
			set
			{
				if ( value == null )
				{
					mFragment = TextMatchData.Empty;
				}
				else
				{
					mFragment = value;
				}
			}
		}

		/// <summary>
		/// Match rule for the URI host.
		/// </summary>
		[Editor("RaltaRix.Adapters.Design.Editors.TextMatchDataEditor,RaltaRix.Adapters.Design", typeof(UITypeEditor))]
		public TextMatchData Host
		{
			get { return mHost; }
			set
			{
				if ( value == null )
				{
					mHost = TextMatchData.Empty;
				}
				else
				{
					mHost = value;
				}
			}
		}

		/// <summary>
		/// Match rule for the URI path.
		/// </summary>
		[Editor("RaltaRix.Adapters.Design.Editors.TextMatchDataEditor,RaltaRix.Adapters.Design", typeof(UITypeEditor))]
		public TextMatchData Path
		{
			get { return mPath; }
			set
			{
				if ( value == null )
				{
					mPath = TextMatchData.Empty;
				}
				else
				{
					mPath = value;
				}
			}
		}

		/// <summary>
		/// Match rule for the URI port.
		/// </summary>
		public int Port
		{
			get { return mPort; }
			set {mPort = value;}
		}

		/// <summary>
		/// Match rule for the URI query.
		/// </summary>
		[Editor("RaltaRix.Adapters.Design.Editors.TextMatchDataEditor,RaltaRix.Adapters.Design", typeof(UITypeEditor))]
		public TextMatchData Query
		{
			get { return mQuery; }
			set
			{
				if ( value == null )
				{
					mQuery = TextMatchData.Empty;
				}
				else
				{
					mQuery = value;
				}
			}
		}

		/// <summary>
		/// Match rule for the URI scheme.
		/// </summary>
		[Editor("RaltaRix.Adapters.Design.Editors.TextMatchDataEditor,RaltaRix.Adapters.Design", typeof(UITypeEditor))]
		public TextMatchData Scheme
		{
			get { return mScheme; }
			set
			{
				if ( value == null )
				{
					mScheme = TextMatchData.Empty;
				}
				else
				{
					mScheme = value;
				}
			}
		}		
		#endregion
		#region Protected Methods

		/// <summary>
		/// Returns true if the URI matches match rule.
		/// </summary>
		/// <param name="target">The target being matched.</param>
		/// <param name="uri">URI to match against.</param>
		/// <returns>True if target matches the selector.</returns>
		protected virtual bool IsMatch(ITarget target, Uri? uri)
		{
			if (uri != null)
			{
				var matchResult = true;

				// Whitespace-only text counts as blank. Uri.Fragment includes the leading "#", so
				// a pattern compares against text like "#top".
				if (Fragment.Text != null && Fragment.Text.Trim() != string.Empty)
				{
					matchResult = Fragment.IsMatch(uri.Fragment);
					if (!matchResult)
					{
						Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter,
							Control,
							string.Format("{0} failed - Fragment: {1}, Target Fragment: {2}", GetType().Name, Fragment, uri.Fragment));
					}
				}

				// Each later check is guarded by matchResult, so after the first failure nothing
				// else runs and only that failure is traced.
				if (matchResult && Host.Text != null && Host.Text.Trim() != string.Empty)
				{
					matchResult = Host.IsMatch(uri.Host);
					if (!matchResult)
					{
						Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
							string.Format("{0} failed - Host: {1}, Target Host: {2}", GetType().Name, Host, uri.Host));
					}
				}

				if (matchResult && Path.Text != null && Path.Text.Trim() != string.Empty)
				{
					matchResult = Path.IsMatch(uri.AbsolutePath);
					if (!matchResult)
					{
						Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
							string.Format("{0} failed - Path: {1}, Target Path: {2}", GetType().Name, Path,
								uri.AbsolutePath));
					}
				}

				if (matchResult && Port != 0)
				{
					matchResult = mPort == uri.Port;
					if (!matchResult)
					{
						Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
							string.Format("{0} failed for target {1} - Port: {2}, Target Port: {3}", GetType().Name, target.ToString(),
								Port, uri.Port));
					}
				}

				if (matchResult && Query.Text != null && Query.Text.Trim() != string.Empty)
				{
					// Uri.Query keeps its leading "?", e.g. "?x=1".
					matchResult = Query.IsMatch(uri.Query);
					if (!matchResult)
					{
						Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
							string.Format("{0} failed - Query: {1}, Target Query: {2}", GetType().Name, Query, uri.Query));
					}
				}

				if (matchResult && Scheme.Text != null && Scheme.Text.Trim() != string.Empty)
				{
					// Uri.Scheme is reported in lower case, e.g. "https".
					matchResult = Scheme.IsMatch(uri.Scheme);
					if (!matchResult)
					{
						Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
							string.Format("{0} failed - Scheme: {1}, Target Scheme: {2}", GetType().Name, Scheme, uri.Scheme));
					}
				}

				return matchResult;
			}

			// A null Uri always fails the rule.
			Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
				string.Format("{0} failed: URI is null.", GetType().Name));
			return false;
		}

		/// <summary>
		/// Initializes the data member using the supplied URI.
		/// </summary>
		/// <param name="uri">URI used to initialize.</param>
		protected virtual void Initialize(Uri uri)
		{
			// Writes into the existing pattern objects rather than replacing them. The Uri must be
			// absolute, because these Uri properties throw for a relative one.
			Fragment.Text = uri.Fragment;
			Host.Text = uri.Host;
			Path.Text = uri.AbsolutePath;
			Query.Text = uri.Query;
			Port = uri.Port;
			Scheme.Text = uri.Scheme;
		}
		#endregion		
	}
}
