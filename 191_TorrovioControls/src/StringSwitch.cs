/*
 * Implements a switch block that routes a string value to the first case whose value matches it,
 * under a chosen match mode and case rule. Initialize gives a new block its defaults, and
 * ParseInput restores CaseSensitive and MatchMode from a stored hashtable. CreateDataFittings
 * exposes the input and both settings as body fittings. TryGetEventHelper reads those two settings
 * at match time to find a case and its event helper.
 */
using RaltaRix.Automation;
using RaltaRix.Controls;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace Torrovio.Controls
{
    [ToolboxItem(true)]
	[ConnectionBlockColor(ConnectionBlockColor.BubbleGumPink)]
	[ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
	[ConnectionBlock("RaltaRix.Controls.Design.ConnectionBlocks.SwitchBlock", "RaltaRix.Controls.Design")]
	[Scope(ConnectableScope.Local, true, false)]
	[ExcludeFromCodeCoverage]
	[MemberRemovedBehavior(false)]
	public class StringSwitch : BaseSwitch
	{
		private string mInput;

		public string Input
		{
			set
			{
				this.mInput = value;
			}
		}

		[Browsable(false)]
		public bool? CaseSensitive { get; set; }

		[Browsable(false)]
		public StringSwitchMatchMode? MatchMode { get; set; }

		/// <summary>
		/// Defaults are applied only on first creation, so values already restored by ParseInput
		/// are not overwritten on a later load.
		/// </summary>
		protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
		{
			if (initialCreate)
			{
				this.CaseSensitive = false;
				this.MatchMode = StringSwitchMatchMode.Contains;
			}
			base.Initialize(serviceProvider, initialCreate);
		}

		protected override object ParseInput(Hashtable inputHashTable)
		{
			// A setting may arrive typed or as text, for example "True"; text that fails to parse
			// leaves the current value unchanged.
			object inputValue = inputHashTable["CaseSensitive"];
			bool caseSensitive;
			if (!(inputValue is bool))
			{
				if (bool.TryParse(inputHashTable["CaseSensitive"] as string, out caseSensitive))
				{
					this.CaseSensitive = caseSensitive;
				}
			}
			else
			{
				this.CaseSensitive = (bool)inputValue;
			}
			inputValue = inputHashTable["MatchMode"];
			StringSwitchMatchMode matchMode;
			// MatchMode follows the same rule: an enum value is taken as is, and a string such as
			// "StartsWith" is parsed by name.
			if (!(inputValue is StringSwitchMatchMode))
			{
				if (Enum.TryParse<StringSwitchMatchMode>(inputHashTable["MatchMode"] as string, out matchMode))
				{
					this.MatchMode = matchMode;
				}
			}
			else
			{
				this.MatchMode = (StringSwitchMatchMode)inputValue;
			}
			return base.ParseInput(inputHashTable);
		}

		protected override void CreateDataFittings()
		{
			PropertyInfo dataInfo = typeof(StringSwitch).GetProperty("Input");
			// Fittings are added in order Input, CaseSensitive, MatchMode, before the base class
			// adds its own; both settings hide their out ports.
			this.BodyFittings.Add(new DataFitting(this.InstanceUniqueId, dataInfo, base.Site));
			dataInfo = typeof(StringSwitch).GetProperty("CaseSensitive");
			EditableFitting fitting = new EditableFitting(this.InstanceUniqueId, dataInfo, FittingEditStyle.Boolean, "CaseSensitive", "CaseSensitive", this.CaseSensitive != null, base.Site)
			{
				ShowEditedPrefix = true
			};
			fitting.HideOutPort = true;
			this.BodyFittings.Add(fitting);
			dataInfo = typeof(StringSwitch).GetProperty("MatchMode");
			EditableFitting editableFitting = new EditableFitting(this.InstanceUniqueId, dataInfo, FittingEditStyle.EditableDropDown, "MatchMode", "MatchMode", this.MatchMode != null, base.Site);
			editableFitting.ShowEditedPrefix = true;
			editableFitting.HideOutPort = true;
			this.BodyFittings.Add(editableFitting);
			base.CreateDataFittings();
		}

		protected override Type EnforceInputTypeRestriction(Type newType)
		{
			// Whatever type is requested, the input is held to string.
			return typeof(string);
		}

		protected override bool TryGetEventHelper(object value, out BaseSwitch.EventHelper eventHelper)
		{
            string valueString = value as string;
            if (valueString == null)
            {
                eventHelper = null;
                return false;
            }
            // A null CaseSensitive counts as false and so compares ignoring case.
            var comparisonType = (this.CaseSensitive == true) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            // FirstOrDefault returns the first matching case in enumeration order, so with value
            // "order-42" in Contains mode, cases "order" and "42" both match and the earlier one
            // wins.
            var caseValuePair = this.mCaseValueFromName.FirstOrDefault(pair =>
            {
                var pairString = pair.Value?.ToString();
                if (pairString == null)
                {
                    return false;
                }

                // An empty case string matches every input under Contains, StartsWith and
                // EndsWith. A null MatchMode matches no case.
                switch (this.MatchMode)
                {
                    case StringSwitchMatchMode.Simple:
                        return valueString.Equals(pairString, comparisonType);

                    case StringSwitchMatchMode.Contains:
                        return valueString.Contains(pairString, comparisonType);

                    case StringSwitchMatchMode.StartsWith:
                        return valueString.StartsWith(pairString, comparisonType);

                    case StringSwitchMatchMode.EndsWith:
                        return valueString.EndsWith(pairString, comparisonType);
                }

                return false;
            });

            // With no match, FirstOrDefault returns a default pair whose Key is null.
            if (caseValuePair.Key == null)
            {
                eventHelper = null;
                return false;
            }

            eventHelper = this.mEventHelperFromCaseValue[caseValuePair.Value] as BaseSwitch.EventHelper;
            return true;
		}
	}

}
