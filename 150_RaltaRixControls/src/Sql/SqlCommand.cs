/*
 * Runs one non-query SQL statement against a connection string, where the statement text may
 * contain placeholders written as <name>. Setting Command parses the text, records each distinct
 * placeholder name as a Token (a write-only PropertyInfo), and rebuilds the body fittings so that
 * each name becomes an input. At run time DoCustomWork rewrites every placeholder, including any
 * surrounding single quotes, into positional parameters @param0, @param1 and so on, binds the
 * input values in the same order and executes the command. GetDynamicProperty lets the host find a
 * Token by its name.
 */
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Collections;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

using RaltaRix;
using RaltaRix.Reflection;
using RaltaRix.Automation;
using RaltaRix.Automation.Security;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.Utils;
using RaltaRix.TypeManagement;
using RaltaRix.Design;

namespace RaltaRix.Controls.Sql
{
    /// <summary>
    /// Summary description for SqlCommand.
    /// </summary>
    [Serializable]
    [DesignTimeVisible(true)]
    [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
	[ToolboxItem(true)]
	[Scope(ConnectableScope.Local, true)]
    [ObjectExplorer(true)]
    public class SqlCommand : ConnectableWorker, IDynamicPropertyProvider
    {
        /// <summary>
        /// Matches a placeholder such as &lt;CustomerId&gt; and captures CustomerId in the name
        /// group; only word characters are allowed between the brackets.
        /// </summary>
        private const string TOKEN = @"<(?<name>(\w|\d)+)>";

        /// <summary>
        /// Maps each placeholder name to a value; Parse stores the name's Token there, and that
        /// Token reads and writes the same entry.
        /// </summary>
        private IDictionary mTokens;
        private string mCommand;
        private string mConnString;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SqlCommand()
        {
            mTokens = new Hashtable();
        }

        /// <summary>
        /// Command property.
        /// </summary>
        [Editor("RaltaRix.Controls.Design.Data.CommandTextEditor, RaltaRix.Controls.Design", typeof(UITypeEditor))]
        public string Command
        {
            get { return mCommand; }
            // Assigning the text re-parses it and replaces the whole token set.
            set { Parse(value); }
        }

        /// <summary>
        /// ConnectionString property.
        /// </summary>
        [Editor("RaltaRix.Controls.Design.SqlConnectionStringEditor, RaltaRix.Controls.Design", typeof(UITypeEditor))]
        public string ConnectionString
        {
            get { return mConnString; }
            set { mConnString = value; }
        }

        /// <summary>
        /// Static Display Name.
        /// </summary>
        public override string DisplayName
        {
            // The same name is shown whatever the command text is.
            get { return "Execute"; }
        }

        /// <summary>
        /// Parse.
        /// </summary>
        private void Parse(string sql)
        {
            // Tokens are rebuilt from scratch on every assignment, so names that leave the text
            // also leave the dictionary.
            this.mTokens.Clear();

            // Null, empty or whitespace-only text is stored as an empty string, which yields no
            // tokens.
            if (string.IsNullOrWhiteSpace(sql))
                sql = string.Empty;

            this.mCommand = sql;
            Regex regex = new Regex(TOKEN, RegexOptions.IgnoreCase);
            MatchCollection matches = regex.Matches(sql);
            Group group;

            foreach (Match match in matches)
            {
                group = match.Groups["name"];
                // A name used several times yields one Token, so "<a> ... <a>" produces a single
                // input.
                if (!mTokens.Contains(group.Value))
                    mTokens.Add(group.Value, new Token(mTokens, group.Value));
            }

            // Fittings are rebuilt only when an execution fitting exists: the header gets that
            // fitting alone, CreateDataFittings adds one body fitting per token, and listeners are
            // then notified.
            if (mExecutionFitting != null)
            {
                this.HeaderFittings.Clear();
                this.BodyFittings.Clear();
                this.HeaderFittings.Add(mExecutionFitting);
                this.CreateDataFittings();
                FireFittingsChanged();
            }
        }

        /// <summary>
        /// When overridden, applies custom functionality.
        /// </summary>
        protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e)
        {
            // Store input values by token name
            Hashtable tokenValues = new Hashtable();
            // Copies the input values, keyed by token name, into a separate table.
            foreach (string inToken in inputValueHash.Keys)
            {
                tokenValues[inToken] = inputValueHash[inToken];
            }

            // Build list of token names in their order of appearance to form SQL parameter names
            // Use the same regex pattern as the MatchEvaluator (TOKEN) for consistent parsing
            Regex paramRegex = new Regex(@"'?<(?<name>(\w|\d)+)>'?", RegexOptions.IgnoreCase);
            // This pattern also consumes one optional single quote on each side, so '<name>'
            // becomes a bare parameter rather than a quoted literal containing the parameter name.
            MatchCollection tokenMatches = paramRegex.Matches(mCommand);
            List<string> orderedTokenNames = new List<string>();
            Regex tokenNameRegex = new Regex(TOKEN, RegexOptions.IgnoreCase);
            // Every occurrence is recorded, repeats included; e.g. "a=<x> OR b=<x>" gives [x, x],
            // bound as @param0 and @param1 with the same value.
            foreach (Match match in tokenMatches)
            {
                // The inner TOKEN match strips any quotes from the outer match to leave the bare
                // name.
                Match innerMatch = tokenNameRegex.Match(match.Value);
                if (innerMatch.Success)
                {
                    orderedTokenNames.Add(innerMatch.Groups["name"].Value);
                }
            }

            // Build parameterized SQL: replace <token> with @param0, @param1, etc.
            int paramIndex = 0;
            // Replace visits matches in the same left-to-right order as Matches, so the counter
            // lines up with the indexes in orderedTokenNames; e.g. "SET n='<name>' WHERE id=<id>"
            // becomes "SET n=@param0 WHERE id=@param1".
            string parameterizedSql = paramRegex.Replace(mCommand, match => $"@param{paramIndex++}");

            if (orderedTokenNames.Count > 0)
            {
                Diagnostic.TraceVerbose(TraceCategory.RUNTIME, 
                    $"SqlCommand: Converting {orderedTokenNames.Count} token(s) to SQL parameters for security");
            }

            using (SqlConnection conn = new SqlConnection(mConnString))
            {
                conn.Open();

                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(parameterizedSql, conn))
                {
                    // Add parameters in order of appearance in the SQL
                    for (int i = 0; i < orderedTokenNames.Count; i++)
                    {
                        string tokenName = orderedTokenNames[i];
                        // A token with no input value reads as null from the Hashtable.
                        object paramValue = tokenValues[tokenName];
                        
                        if (paramValue == null)
                        {
                            // AddWithValue needs DBNull.Value, not null, to send SQL NULL.
                            paramValue = DBNull.Value;
                        }
                        
                        string paramName = $"@param{i}";
                        cmd.Parameters.AddWithValue(paramName, paramValue);
                        
                        Diagnostic.TraceVerbose(TraceCategory.RUNTIME, 
                            $"SqlCommand: Bound parameter {paramName} (from token <{tokenName}>)");
                    }

                    // The row count is discarded; the using blocks dispose the command and the
                    // connection even if execution throws.
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// CustomMatchEvaulator.
        /// </summary>
        protected string CustomMatchEvaulator(Match match)
        {
            // Returns the stored value for the matched name as a string, or null when it is
            // missing or not a string.
            Group group = match.Groups["name"];
            return mTokens[group.Value] as string;
        }

        /// <summary>
        /// CreateDataFittings.
        /// </summary>
        protected override void CreateDataFittings()
        {
            // Adds one body fitting per distinct token, in the dictionary's enumeration order.
            foreach (Token token in mTokens.Values)
                this.BodyFittings.Add(new DataFitting(this.InstanceUniqueId, token, token.Name, this.Site));
        }

        #region IDynamicPropertyProvider Implementation
        /// <summary>
        /// GetDynamicProperty.
        /// </summary>
        public PropertyInfo GetDynamicProperty(string name)
        {
            // Returns null for an unknown name.
            return mTokens[name] as PropertyInfo;
        }
        #endregion

        #region Token Class
        /// <summary>
        /// A property whose value lives in the shared token dictionary under its own name rather
        /// than on an object; the obj argument is ignored by both GetValue and SetValue.
        /// </summary>
        private class Token : PropertyInfo
        {
            private string mName;
            private IDictionary mDict;

            public Token(IDictionary dict, string name)
            {
                mDict = dict;
                mName = name;
            }

            public override string Name
            {
                get { return mName; }
            }

            public override bool CanRead
            {
                get { return false; }
            }

            public override bool CanWrite
            {
                get { return true; }
            }

            public override Type PropertyType
            {
                get { return typeof(string); }
            }

            public override object GetValue(object obj, System.Reflection.BindingFlags invokeAttr, System.Reflection.Binder binder, object[] index, System.Globalization.CultureInfo culture)
            {
                // Until SetValue runs, the entry holds this Token itself, so the as-cast yields
                // null.
                return mDict[this.mName] as string;
            }

            public override void SetValue(object obj, object value, System.Reflection.BindingFlags invokeAttr, System.Reflection.Binder binder, object[] index, System.Globalization.CultureInfo culture)
            {
                // Stores any object under this name; the value is not checked against
                // PropertyType.
                mDict[this.mName] = value;
            }

            public override object[] GetCustomAttributes(bool inherit)
            {
                return new Attribute[0];
            }

            public override object[] GetCustomAttributes(Type attributeType, bool inherit)
            {
                return new Attribute[0];
            }

            public override bool IsDefined(Type attributeType, bool inherit)
            {
                return false;
            }

            public override Type ReflectedType
            {
                // The property belongs to no real class, so there is no reflected or declaring
                // type, and no accessor methods.
                get { return null; }
            }

            public override PropertyAttributes Attributes
            {
                get { return PropertyAttributes.None; }
            }

            public override MethodInfo[] GetAccessors(bool nonPublic)
            {
                return new MethodInfo[] { };
            }

            public override MethodInfo GetGetMethod(bool nonPublic)
            {
                return null;
            }

            public override ParameterInfo[] GetIndexParameters()
            {
                return new ParameterInfo[] { };
            }

            public override MethodInfo GetSetMethod(bool nonPublic)
            {
                return null;
            }

            public override Type DeclaringType
            {
                get { return null; }
            }
        }
        #endregion
    }
}
