/*
 * Holds the user-facing description texts for violation codes as string constants, grouped into
 * regions by analyzer topic. Analyzers pass these constants to ViolationAttribute. An attribute
 * argument must be a compile-time constant, so these are const fields rather than static readonly
 * ones. const values are copied into the compiled callers, so a changed text only reaches another
 * assembly after that assembly is rebuilt. The class holds no logic and is excluded from code
 * coverage.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    [ExcludeFromCodeCoverage]
    public class ViolationDescriptions
    {
        #region Exceeds Block Limit

        public const string INVALID_MEMBER = "Invalid use of property or method in an application method.";

        public const string EXCEEDS_BLOCK_LIMIT = "Automation exceeds user configured maximum number of blocks.";
        
        #endregion

        #region Comments

        public const string COMMENTS_ADDED = "Automation has comments defined.";
        
        public const string COMMENTS_NOT_ADDED = "Automation has no comments defined.";

        #endregion

        #region Context Keys

        public const string MISSING_KEY = "Automation block is missing context key(s).";

        public const string INVALID_UPSTREAM_KEY_NONE = "Automation block has an invalid upstream key - KeyName: None.";
        
        public const string INVALID_UPSTREAM_KEY_SMART = "Automation block has an invalid upstream key - Missing SmartKey.";

        public const string MISSING_SMART_KEY_LINK = "Automation block missing input for Key parameter.";

        public const string INVALID_EXIT_POINTS = "Application methods can not have multiple exit points.";
        
        public const string NO_EXIT_POINT = "Automation has an entry point but does not have an exit point.";

        #endregion
        
        #region Loop without end link

        public const string YIELDED = "No link connected to Yielded port.";
        
        public const string ITEM_YIELDED = "No link connected to ItemYielded port.";
        
        public const string WHILE = "No link connected to While port.";

        public const string DO = "No link connected to Do port.";

        #endregion

        #region Block With Inputs/Outputs

        public const string INVALID_BREAK = "Break method has downstream execution blocks.";

        #endregion

        #region Block With No Component

        public const string NO_INSTANCE = "No component is associated with the connection block.";

        #endregion

        #region Block With No Matching Member

        public const string NO_MATCHING_MEMBER = "Invalid member from connection block.";

        #endregion

        #region Unconnected Block

        /// <summary>
        /// Used for code 041, which UnconnectedBlockAnalyzer raises only when a block has no links
        /// of any kind.
        /// </summary>
        public const string UNCONNECTED_BLOCK = "Automation block has no inputs or outputs.";

        /// <summary>
        /// Used for code 042: a block with an outgoing execution or decision link but no incoming
        /// one.
        /// </summary>
        public const string NO_EXECUTION_BLOCK = "A block with outbound execution is missing an inbound execution link.";

        /// <summary>
        /// This text and the four below go with codes 043 to 047 in UnconnectedBlockAnalyzer: entry
        /// point 043, exit point 044, event 045, jump 046 and label 047.
        /// </summary>
        public const string NO_EXECUTION_ENTRY_POINT = "A Entry Point has no outbound execution link.";

        public const string NO_EXECUTION_EXIT_POINT = "A Exit Point has no inbound execution link.";

        public const string NO_EXECUTION_EVENT = "A Event has no outbound execution link.";

        public const string NO_EXECUTION_JUMP = "A Jump has no inbound execution link.";

        public const string NO_EXECUTION_LABEL = "A Label has no outbound execution link.";

        #endregion Unconnected Block

        #region Unused Component

        /// <summary>
        /// Used for code 051, which is raised for both automation-level and project-level
        /// components that are not hosted.
        /// </summary>
        public const string UNUSED_COMPONENT = "Component is not used in any automations.";

        #endregion Unused Component

        #region Wait For Event

        public const string NO_WAIT_FOR_EVENT_SETUP = "Logic to fire event should be connected to setup port.";

        public const string NO_WAIT_TIMEOUT = "The Timeout port does not have an outbound execution link.";

        #endregion Wait For Event

        #region Suppress Errors

        /// <summary>
        /// Codes 071 and 072 are mutually exclusive for a given automation, and both default to
        /// Ignore in SuppressErrorsAnalyzer's attributes.
        /// </summary>
        public const string SUPPRESS_ERRORS_ENABLED = "Automation has SuppressErrors set to True.";

        public const string SUPPRESS_ERRORS_DISABLED = "Automation has SuppressErrors set to False.";

        #endregion Suppress Errors

        #region Message Map

        /// <summary>
        /// Ends with a colon and a space rather than a full stop, unlike the other texts here.
        /// </summary>
        public const string INVALID_MESSAGEMANIFEST_CODE = "A MessageManifest method is using an invalid message code: ";

        public const string MISSING_MESSAGEMANIFEST_CODE = "A MessageManifest method is missing a message code.";

        #endregion

        #region Catch Host

        /// <summary>
        /// Used for code 131, which is raised once per catch block when any of its exception ports
        /// lacks an outbound execution link.
        /// </summary>
        public const string MISSING_CATCH_EXCEPTION_EXECUTION = "The Catch exception port does not have an outbound execution link.";

        #endregion

        #region Deprecated Block

        public const string DEPRECATED_BLOCK = "Automation has deprecated block(s).";

        #endregion Deprecated Block

        #region Placeholder Block

        public const string PLACEHOLDER_BLOCK = "Automation contains a placeholder block and is not executable.";

        #endregion Placeholder Block

        #region Deprecated Dialog Control

        public const string DEPRECATED_DIALOG_CONTROL = "Application has deprecated control(s). Control needs to be re-interrogated if it is an Alert, Confirm, or Prompt dialog. Otherwise, this item can be ignored.";

        #endregion Deprecated Dialog Control

        #region Invalid Use of ASO in Application Method

        public const string INVALID_ASO_IN_APP = "ASO methods or properties invalid for use in an application method.";

        #endregion Invalid Use of ASO in Application Method
        #region Robot Runtime Helper
        /// <summary>
        /// Used for code 171, which is raised once per block, so several helper blocks produce
        /// several violations with this same text.
        /// </summary>
        public const string ROBOT_RUNTIME_HELPER = "Automation has Robot Runtime Helper Service block(s).";
        #endregion

        #region Duplicate Design Component ID

        public const string DUPLICATE_ID = "Design component has the same ID as another component";

        #endregion Duplicate Design Component ID

        #region ToDo Block

        public const string TODO = "Automation contains a To Do block and is not executable.";
        #endregion

    }
}
