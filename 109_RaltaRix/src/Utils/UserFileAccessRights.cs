/*
 * Works out which file system rights a Windows identity effectively holds on a file or directory,
 * reading the path's access control list once in the constructor. Every explicit or inherited rule
 * whose SID matches the identity's user SID or one of its group SIDs sets per-right deny or allow
 * flags. Flags are only ever set to true, so the order of rules and groups does not change the
 * outcome. Each Can* query reports a right as held only when some matching rule allows it and none
 * denies it; ToString lists the held rights, and IsDirectoryWritable wraps the check for the
 * current user.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace RaltaRix.Utils
{
	/// <summary>
	/// An instance is a snapshot, because the access rules are read only in the constructor;
	/// permission changes made later to the path are not reflected.
	/// </summary>
	public class UserFileAccessRights
	{
		/// <summary>
		/// Stored as given and not normalized; returned by the Path property.
		/// </summary>
		string mPath;
		/// <summary>
		/// The identity whose user SID and group SIDs are matched against the rules; returned by
		/// the WindowsIdentity property.
		/// </summary>
		WindowsIdentity mPrinciple;

		#region Member Declarations
		// deny rights members
		bool mDenyAppendData;
		bool mDenyChangePermissions;
		bool mDenyCreateDirectories;
		bool mDenyCreateFiles;
		bool mDenyDelete;
		bool mDenyDeleteSubdirectoriesAndFiles;
		bool mDenyExecuteFile;
		bool mDenyFullControl;
		bool mDenyListDirectory;
		bool mDenyModify;
		bool mDenyRead;
		bool mDenyReadAndExecute;
		bool mDenyReadAttributes;
		bool mDenyReadData;
		bool mDenyReadExtendedAttributes;
		bool mDenyReadPermissions;
		bool mDenySynchronize;
		bool mDenyTakeOwnership;
		bool mDenyTraverse;
		bool mDenyWrite;
		bool mDenyWriteAttributes;
		bool mDenyWriteData;
		bool mDenyWriteExtendedAttributes;
		// allow rights members
		bool mAllowAppendData;
		bool mAllowChangePermissions;
		bool mAllowCreateDirectories;
		bool mAllowCreateFiles;
		bool mAllowDelete;
		bool mAllowDeleteSubdirectoriesAndFiles;
		bool mAllowExecuteFile;
		bool mAllowFullControl;
		bool mAllowListDirectory;
		bool mAllowModify;
		bool mAllowRead;
		bool mAllowReadAndExecute;
		bool mAllowReadAttributes;
		bool mAllowReadData;
		bool mAllowReadExtendedAttributes;
		bool mAllowReadPermissions;
		bool mAllowSynchronize;
		bool mAllowTakeOwnership;
		bool mAllowTraverse;
		bool mAllowWrite;
		bool mAllowWriteAttributes;
		bool mAllowWriteData;
		bool mAllowWriteExtendedAttributes;
		#endregion
		/// <summary>
		/// Checks rights for the identity returned by WindowsIdentity.GetCurrent for the running
		/// thread or process.
		/// </summary>
		public UserFileAccessRights(string path)
			: this(path, WindowsIdentity.GetCurrent())
		{
		}

		/// <summary>
		/// All flag computation happens here, so every query method afterwards only reads fields.
		/// </summary>
		public UserFileAccessRights(string path, WindowsIdentity principal)
		{
			// check if a valid path is passed in
			if (String.IsNullOrEmpty(path))
			{
				// An empty path is rejected with the same ArgumentNullException as a null path.
				throw new ArgumentNullException("path");
			}
			if (principal == null)
			{
				throw new ArgumentNullException("principal");
			}

			mPath = path;
			mPrinciple = principal;
			// if the path is a file or a directory
			if (File.Exists(path) || Directory.Exists(path))
			{
				// A path that is neither an existing file nor a directory skips the ACL read
				// entirely. Every flag then stays false, so all Can* queries return false and
				// ToString gives "None". The same FileInfo-based ACL read serves both files and
				// directories.
				FileInfo fileInfo = new FileInfo(mPath);

				// The two true arguments include explicit and inherited rules. Passing
				// typeof(SecurityIdentifier) returns each rule's identity as a SID, which allows
				// direct comparison with the identity's User and Groups SIDs below.
				AuthorizationRuleCollection rules = (AuthorizationRuleCollection)fileInfo.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
				// This pass considers only rules that name the user SID; group rules are handled
				// by the separate loop after it.
				for (int i = 0; i < rules.Count; ++i)
				{
					// Rules from a file system ACL are FileSystemAccessRule objects, which expose
					// the FileSystemRights mask tested below.
					FileSystemAccessRule rule = (FileSystemAccessRule)rules[i];

					// check if the user has the queried rights through the user sid
					if (mPrinciple.User.Equals(rule.IdentityReference))
					{
						// check if the rule is deny or allow
						if (AccessControlType.Deny.Equals(rule.AccessControlType))
						{
							// get the rights
							if (RuleContainsRight(rule, FileSystemRights.AppendData))
							{
								mDenyAppendData = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.ChangePermissions))
							{
								mDenyChangePermissions = true;
							}
							// AppendData and CreateDirectories share one value in
							// FileSystemRights, so testing AppendData sets the CreateDirectories
							// flag in exactly the cases where it applies. The same aliasing holds
							// for ListDirectory/ReadData, ExecuteFile/Traverse and
							// CreateFiles/WriteData further down.
							if (RuleContainsRight(rule, FileSystemRights.AppendData))
							{
								mDenyCreateDirectories = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.CreateFiles))
							{
								mDenyCreateFiles = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.Delete))
							{
								mDenyDelete = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.DeleteSubdirectoriesAndFiles))
							{
								mDenyDeleteSubdirectoriesAndFiles = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.ExecuteFile))
							{
								mDenyExecuteFile = true;
							}
							// FullControl is the mask of every right, so only a deny rule covering
							// all rights sets this flag. A deny rule for Delete alone leaves it
							// false.
							if (RuleContainsRight(rule, FileSystemRights.FullControl))
							{
								mDenyFullControl = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.ListDirectory))
							{
								mDenyListDirectory = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.Modify))
							{
								mDenyModify = true;
							}
							// Read is a composite of ReadData, ReadAttributes,
							// ReadExtendedAttributes and ReadPermissions, and it matches only when
							// the rule carries all four.
							if (RuleContainsRight(rule, FileSystemRights.Read))
							{
								mDenyRead = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.ReadAndExecute))
							{
								mDenyReadAndExecute = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.ReadAttributes))
							{
								mDenyReadAttributes = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.ListDirectory))
							{
								mDenyReadData = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.ReadExtendedAttributes))
							{
								mDenyReadExtendedAttributes = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.ReadPermissions))
							{
								mDenyReadPermissions = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.Synchronize))
							{
								mDenySynchronize = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.TakeOwnership))
							{
								mDenyTakeOwnership = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.ExecuteFile))
							{
								mDenyTraverse = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.Write))
							{
								mDenyWrite = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.WriteAttributes))
							{
								mDenyWriteAttributes = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.CreateFiles))
							{
								mDenyWriteData = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.WriteExtendedAttributes))
							{
								mDenyWriteExtendedAttributes = true;
							}
						}
						else if (AccessControlType.Allow.Equals(rule.AccessControlType))
						{
							// get the rights
							if (RuleContainsRight(rule, FileSystemRights.AppendData))
							{
								// The allow branch mirrors the deny branch flag for flag, so each
								// right has one allow flag and one deny flag fed by the same
								// tests.
								mAllowAppendData = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.ChangePermissions))
							{
								mAllowChangePermissions = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.AppendData))
							{
								mAllowCreateDirectories = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.CreateFiles))
							{
								mAllowCreateFiles = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.Delete))
							{
								mAllowDelete = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.DeleteSubdirectoriesAndFiles))
							{
								mAllowDeleteSubdirectoriesAndFiles = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.ExecuteFile))
							{
								mAllowExecuteFile = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.FullControl))
							{
								mAllowFullControl = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.ListDirectory))
							{
								mAllowListDirectory = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.Modify))
							{
								mAllowModify = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.Read))
							{
								mAllowRead = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.ReadAndExecute))
							{
								mAllowReadAndExecute = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.ReadAttributes))
							{
								mAllowReadAttributes = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.ListDirectory))
							{
								mAllowReadData = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.ReadExtendedAttributes))
							{
								mAllowReadExtendedAttributes = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.ReadPermissions))
							{
								mAllowReadPermissions = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.Synchronize))
							{
								mAllowSynchronize = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.TakeOwnership))
							{
								mAllowTakeOwnership = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.ExecuteFile))
							{
								mAllowTraverse = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.Write))
							{
								mAllowWrite = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.WriteAttributes))
							{
								mAllowWriteAttributes = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.CreateFiles))
							{
								mAllowWriteData = true;
							}
							if (RuleContainsRight(rule, FileSystemRights.WriteExtendedAttributes))
							{
								mAllowWriteExtendedAttributes = true;
							}
						}
					}
				}

				// go through the group SIDs
				IdentityReferenceCollection groups = mPrinciple.Groups;
				// Group SIDs get the same treatment as the user SID. A right denied to any group
				// the identity belongs to therefore blocks that right even when the user SID
				// itself is allowed it. Each rule is re-examined once per group, which changes
				// nothing because flags are only ever set, never cleared.
				for (int i = 0; i < groups.Count; ++i)
				{
					for (int j = 0; j < rules.Count; j++)
					{
						FileSystemAccessRule rule = (FileSystemAccessRule)rules[j];

						// A match requires exact SID equality, so rules for groups the identity's
						// Groups collection does not list are ignored.
						if (groups[i].Equals(rule.IdentityReference))
						{
							// check if the rule is deny or allow
							if (AccessControlType.Deny.Equals(rule.AccessControlType))
							{
								// get the rights
								if (RuleContainsRight(rule, FileSystemRights.AppendData))
								{
									mDenyAppendData = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.ChangePermissions))
								{
									mDenyChangePermissions = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.AppendData))
								{
									mDenyCreateDirectories = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.CreateFiles))
								{
									mDenyCreateFiles = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.Delete))
								{
									mDenyDelete = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.DeleteSubdirectoriesAndFiles))
								{
									mDenyDeleteSubdirectoriesAndFiles = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.ExecuteFile))
								{
									mDenyExecuteFile = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.FullControl))
								{
									mDenyFullControl = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.ListDirectory))
								{
									mDenyListDirectory = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.Modify))
								{
									mDenyModify = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.Read))
								{
									mDenyRead = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.ReadAndExecute))
								{
									mDenyReadAndExecute = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.ReadAttributes))
								{
									mDenyReadAttributes = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.ListDirectory))
								{
									mDenyReadData = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.ReadExtendedAttributes))
								{
									mDenyReadExtendedAttributes = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.ReadPermissions))
								{
									mDenyReadPermissions = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.Synchronize))
								{
									mDenySynchronize = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.TakeOwnership))
								{
									mDenyTakeOwnership = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.ExecuteFile))
								{
									mDenyTraverse = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.Write))
								{
									mDenyWrite = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.WriteAttributes))
								{
									mDenyWriteAttributes = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.CreateFiles))
								{
									mDenyWriteData = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.WriteExtendedAttributes))
								{
									mDenyWriteExtendedAttributes = true;
								}
							}
							else if (AccessControlType.Allow.Equals(rule.AccessControlType))
							{
								// get the rights
								if (RuleContainsRight(rule, FileSystemRights.AppendData))
								{
									mAllowAppendData = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.ChangePermissions))
								{
									mAllowChangePermissions = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.AppendData))
								{
									mAllowCreateDirectories = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.CreateFiles))
								{
									mAllowCreateFiles = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.Delete))
								{
									mAllowDelete = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.DeleteSubdirectoriesAndFiles))
								{
									mAllowDeleteSubdirectoriesAndFiles = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.ExecuteFile))
								{
									mAllowExecuteFile = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.FullControl))
								{
									mAllowFullControl = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.ListDirectory))
								{
									mAllowListDirectory = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.Modify))
								{
									mAllowModify = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.Read))
								{
									mAllowRead = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.ReadAndExecute))
								{
									mAllowReadAndExecute = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.ReadAttributes))
								{
									mAllowReadAttributes = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.ListDirectory))
								{
									mAllowReadData = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.ReadExtendedAttributes))
								{
									mAllowReadExtendedAttributes = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.ReadPermissions))
								{
									mAllowReadPermissions = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.Synchronize))
								{
									mAllowSynchronize = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.TakeOwnership))
								{
									mAllowTakeOwnership = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.ExecuteFile))
								{
									mAllowTraverse = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.Write))
								{
									mAllowWrite = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.WriteAttributes))
								{
									mAllowWriteAttributes = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.CreateFiles))
								{
									mAllowWriteData = true;
								}
								if (RuleContainsRight(rule, FileSystemRights.WriteExtendedAttributes))
								{
									mAllowWriteExtendedAttributes = true;
								}
							}
						}
					}// foreach rule
				}
			}
		}

		public WindowsIdentity WindowsIdentity
		{
			get
			{
				return mPrinciple;
			}
		}

		public string Path
		{
			get
			{
				return mPath;
			}
		}

		/// <summary>
		/// True only when the current identity can Modify, Write and CreateFiles on the directory.
		/// A directory that does not exist gives false because no flags are set, while a null or
		/// empty name throws.
		/// </summary>
		public static bool IsDirectoryWritable(string directory)
		{
			if (String.IsNullOrEmpty(directory))
			{
				throw new ArgumentNullException("directory");
			}

			UserFileAccessRights fileAccessRights = new UserFileAccessRights(directory);

			if (fileAccessRights.CanModify() &&
				fileAccessRights.CanWrite() &&
				fileAccessRights.CanCreateFiles())
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Requires every bit of right to be present in the rule's mask, not just some of them. For
		/// a rule granting ReadAndExecute, testing Read gives true because Read's bits are a
		/// subset, but testing Write gives false.
		/// </summary>
		public static bool RuleContainsRight(FileSystemAccessRule rule, FileSystemRights right)
		{
			if (rule == null)
			{
				throw new ArgumentNullException("rule");
			}

			return (right & rule.FileSystemRights) == right;
		}

		/// <summary>
		/// Every Can* query follows this pattern: a deny beats an allow, and a right that no
		/// matching rule mentions is not held. With a user rule allowing AppendData and a group
		/// rule denying it, this returns false.
		/// </summary>
		public bool CanAppendData()
		{
			return !mDenyAppendData && mAllowAppendData;
		}

		public bool CanChangePermissions()
		{
			return !mDenyChangePermissions && mAllowChangePermissions;
		}

		public bool CanCreateDirectories()
		{
			// Always agrees with CanAppendData, because both pairs of flags are set by the same
			// enum value.
			return !mDenyCreateDirectories && mAllowCreateDirectories;
		}

		public bool CanCreateFiles()
		{
			return !mDenyCreateFiles && mAllowCreateFiles;
		}

		public bool CanDelete()
		{
			return !mDenyDelete && mAllowDelete;
		}

		public bool CanDeleteSubdirectoriesAndFiles()
		{
			return !mDenyDeleteSubdirectoriesAndFiles && mAllowDeleteSubdirectoriesAndFiles;
		}

		public bool CanExecuteFile()
		{
			return !mDenyExecuteFile && mAllowExecuteFile;
		}

		public bool CanFullControl()
		{
			// The deny flag needs a deny rule covering every right. So when some rule allows full
			// control, a deny rule for only part of the rights leaves this true.
			return !mDenyFullControl && mAllowFullControl;
		}

		public bool CanListDirectory()
		{
			return !mDenyListDirectory && mAllowListDirectory;
		}

		public bool CanModify()
		{
			return !mDenyModify && mAllowModify;
		}

		public bool CanRead()
		{
			return !mDenyRead && mAllowRead;
		}

		public bool CanReadAndExecute()
		{
			return !mDenyReadAndExecute && mAllowReadAndExecute;
		}

		public bool CanReadAttributes()
		{
			return !mDenyReadAttributes && mAllowReadAttributes;
		}

		public bool CanReadData()
		{
			// Always agrees with CanListDirectory, because ReadData and ListDirectory are the same
			// enum value.
			return !mDenyReadData && mAllowReadData;
		}

		public bool CanReadExtendedAttributes()
		{
			return !mDenyReadExtendedAttributes && mAllowReadExtendedAttributes;
		}

		public bool CanReadPermissions()
		{
			return !mDenyReadPermissions && mAllowReadPermissions;
		}

		public bool CanSynchronize()
		{
			return !mDenySynchronize && mAllowSynchronize;
		}

		public bool CanTakeOwnership()
		{
			return !mDenyTakeOwnership && mAllowTakeOwnership;
		}

		public bool CanTraverse()
		{
			// Always agrees with CanExecuteFile, because Traverse and ExecuteFile are the same
			// enum value.
			return !mDenyTraverse && mAllowTraverse;
		}

		public bool CanWrite()
		{
			// Write is a composite mask, so this needs an allow rule carrying all of its bits and
			// no deny rule carrying all of them.
			return !mDenyWrite && mAllowWrite;
		}

		public bool CanWriteAttributes()
		{
			return !mDenyWriteAttributes && mAllowWriteAttributes;
		}

		public bool CanWriteData()
		{
			// Always agrees with CanCreateFiles, because WriteData and CreateFiles are the same
			// enum value.
			return !mDenyWriteData && mAllowWriteData;
		}

		public bool CanWriteExtendedAttributes()
		{
			return !mDenyWriteExtendedAttributes && mAllowWriteExtendedAttributes;
		}

		/// <summary>
		/// Builds a comma-separated list of held rights in a fixed order, adding a comma only once
		/// something is already present. Because of the enum aliases, one allow rule for AppendData
		/// alone yields "AppendData,CreateDirectories".
		/// </summary>
		public override string ToString()
		{
			string sux = String.Empty;
			if (CanAppendData())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "AppendData";
			}
			if (CanChangePermissions())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "ChangePermissions";
			}
			if (CanCreateDirectories())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "CreateDirectories";
			}
			if (CanCreateFiles())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "CreateFiles";
			}
			if (CanDelete())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "Delete";
			}
			if (CanDeleteSubdirectoriesAndFiles())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "DeleteSubdirectoriesAndFiles";
			}
			if (CanExecuteFile())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "ExecuteFile";
			}
			if (CanFullControl())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "FullControl";
			}
			if (CanListDirectory())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "ListDirectory";
			}
			if (CanModify())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "Modify";
			}
			if (CanRead())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "Read";
			}
			if (CanReadAndExecute())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "ReadAndExecute";
			}
			if (CanReadAttributes())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "ReadAttributes";
			}
			if (CanReadData())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "ReadData";
			}
			if (CanReadExtendedAttributes())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "ReadExtendedAttributes";
			}
			if (CanReadPermissions())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "ReadPermissions";
			}
			if (CanSynchronize())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "Synchronize";
			}
			if (CanTakeOwnership())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "TakeOwnership";
			}
			if (CanTraverse())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "Traverse";
			}
			if (CanWrite())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "Write";
			}
			if (CanWriteAttributes())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "WriteAttributes";
			}
			if (CanWriteData())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "WriteData";
			}
			if (CanWriteExtendedAttributes())
			{
				if (!String.IsNullOrEmpty(sux))
				{
					sux += ",";
				}
				sux += "WriteExtendedAttributes";
			}
			// When no right is held, including when the path did not exist, the result is "None"
			// rather than an empty string.
			if (String.IsNullOrEmpty(sux))
			{
				sux = "None";
			}

			return sux;
		}
	}
}
