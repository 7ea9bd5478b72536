/*
 * Holds the RobotManager server settings parsed by CredentialManagerConfigHelper and supplies
 * static helpers for RPA robot accounts. The constructor clamps MaxRobots and runs both the robot
 * name and the service operator through FormatRobotName. It then suffixes the operator if the two
 * collide. GenerateRobotPassword asks GeneratePassword for 20-character candidates until one has a
 * lower-case letter, an upper-case letter and a digit, and returns it as a SecureString.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;
using System.Text.Unicode;
using RaltaRix.Utils.Extensions;


namespace RaltaRix.Security.Configuration
{
	/// <summary>
	/// Used to show the data found in the Robot Manager entry in the CommonConfig.xml file.
	/// </summary>
	public class RobotManagerConfig
	{
		public RobotManagerConfig(bool enabled, string baseUrl, string proxyAddress, string robotName, string serviceOperator, string authType, bool rpaEnabled, bool rpaSuppressNotifications, int maxRobots, string configXml)
		{
			Enabled = enabled;
			BaseUrl = baseUrl;
			ProxyAddress = proxyAddress;
			AuthenticationType = authType;
			RPAIsEnabled = rpaEnabled;
			SuppressNotificationsForRPA = rpaSuppressNotifications;
			// MaxRobots is at least 1; for example, 0 or -3 become 1.
			MaxRobots = maxRobots < 1 ? 1 : maxRobots;
			ConfigXml = configXml;

			// raw
			RPARobotNameRaw = robotName;
			RPAServiceOperatorRaw = serviceOperator;

			// formatted
			RPARobotName = FormatRobotName(RPARobotNameRaw);
			RPAServiceOperator = FormatRobotName(RPAServiceOperatorRaw);

			// Check if RPA service operator is the same as robot name
			if (RPAServiceOperator.Equals(RPARobotName, StringComparison.OrdinalIgnoreCase))
			{
				RPAServiceOperator += ROBOT_MANAGER_RPA_SERVICE_POSTFIX;
			}
		}

		public bool Enabled { get; }
		public string RPARobotName { get; set; }
		public string AuthenticationType { get; }
		public string BaseUrl { get; }
		public string ProxyAddress { get; }
		public string RPAServiceOperator { get; }
		public string RPARobotNameRaw { get; }
		public string RPAServiceOperatorRaw { get; }
		public bool RPAIsEnabled { get; }
		public bool SuppressNotificationsForRPA { get; }
		public int MaxRobots { get; }
		public string ConfigXml { get; }

		#region RPA Robot/Service Account Naming

		public static readonly string ROBOT_MANAGER_RPA_MACHINE_NAME_VAR = "{MachineName}";
		public static readonly string ROBOT_MANAGER_RPA_DOMAIN_VAR = "{Domain}";
		public static readonly string ROBOT_MANAGER_RPA_WINDOWS_IDENTITY_VAR = "{WindowsIdentity}";
		public static readonly string ROBOT_MANAGER_RPA_SERVICE_POSTFIX = "_RPAServiceOperator";
		/// <summary>
		/// Symbols kept by FormatRobotName. Everything outside ASCII letters, digits and this list
		/// becomes '_'.
		/// </summary>
		private static readonly char[] ROBOT_MANAGER_RPA_ROBOT_NAME_ALLOWED_CHARS = new char[] { '\\', '\'', '.', '~', '_', '!', '&', '#', '@' };

		private const int ASCII_CODE_a = 97;
		private const int ASCII_CODE_z = 122;
		private const int ASCII_CODE_A = 65;
		private const int ASCII_CODE_Z = 90;
		private const int ASCII_CODE_0 = 48;
		private const int ASCII_CODE_9 = 57;

		/// <summary>
		/// Replaces invalid values with variable values, otherwise removes unsupported characters.
		/// </summary>
		/// <param name="robotName">Value that represents the robot name.</param>
		/// <returns>Formatted robot name.</returns>
		public static string FormatRobotName(string robotName)
		{
			// Assign default values
			if (string.IsNullOrWhiteSpace(robotName))
			{
				robotName = ROBOT_MANAGER_RPA_MACHINE_NAME_VAR;
			}
			else if (robotName.IndexOf(ROBOT_MANAGER_RPA_MACHINE_NAME_VAR, StringComparison.OrdinalIgnoreCase) == -1)
			{
				// A name without {MachineName} (in any case) gets it appended, so every formatted
				// name contains the machine name.
				robotName = robotName + ROBOT_MANAGER_RPA_MACHINE_NAME_VAR;
			}

			// Replace variables
			robotName = Regex.Replace(robotName, ROBOT_MANAGER_RPA_MACHINE_NAME_VAR, Environment.MachineName, RegexOptions.IgnoreCase);
			// Placeholders match ignoring case, and {Domain} and {WindowsIdentity} are replaced
			// only where written. For example, '{domain}-bot' becomes the user domain, then
			// '-bot', then the machine name.
			robotName = Regex.Replace(robotName, ROBOT_MANAGER_RPA_DOMAIN_VAR, Environment.UserDomainName, RegexOptions.IgnoreCase);
			robotName = Regex.Replace(robotName, ROBOT_MANAGER_RPA_WINDOWS_IDENTITY_VAR, Environment.UserName, RegexOptions.IgnoreCase);

			// Replace unsupported characters
			char[] robotNameChars = robotName.ToCharArray();
			// Only the first '@' survives and later ones become '_'. Example with machine name
			// PC01: 'a b@c@d' becomes 'a b@c@dPC01', then 'a_b@c_dPC01'.
			var indexAT = robotName.IndexOf('@');

			for (var index = 0; index < robotNameChars.Length; index++)
			{
				var c = robotNameChars[index];
				// Only ASCII letters and digits pass unchanged, so accented and other non-ASCII
				// letters are replaced.
				if ((c >= ASCII_CODE_A && c <= ASCII_CODE_Z) || (c >= ASCII_CODE_a && c <= ASCII_CODE_z) || (c >= ASCII_CODE_0 && c <= ASCII_CODE_9))
				{
					continue;
				}

				// an '@' located after the first '@'
				if (robotNameChars[index] == '@' && index > indexAT)
				{
					robotNameChars[index] = '_';
				}
				else if (Array.IndexOf(ROBOT_MANAGER_RPA_ROBOT_NAME_ALLOWED_CHARS, robotNameChars[index]) == -1)
				{
					robotNameChars[index] = '_';
				}
			}

			robotName = new string(robotNameChars);

			return robotName;
		}

		/// <summary>
		/// 25 symbols, exactly filling values 62 to 86 of the byte-mod-87 mapping in
		/// GeneratePassword.
		/// </summary>
		private static char[] mPunctuations = "!@#$%^&*()_-+=[{]};:>|./?".ToCharArray();

		/// <summary>
		/// Gets an automatically generated password used for the robot's local account.
		/// </summary>
		/// <returns>A generated password.</returns>
		/// <exception cref="Exception">Thrown if a password cannot be generated.</exception>
		public static SecureString GenerateRobotPassword()
		{
			// At most 101 candidates are tried. The check runs before attempts is incremented, and
			// after the 101st failure null is returned.
			const int maxAttempts = 100;
			int attempts = 0;
			string passwordStr;

			while (true)
			{
				// Generate a 20-character password with at least 6 non-alphanumeric
				// characters (symbols) which meets the requirements for a Windows
				// Server password that can be used to run a scheduled task.
				passwordStr = GeneratePassword(20, 6);

				// Replace the colon character (an invalid password character) with a
				// random number to avoid issues when storing the password in CML.
				passwordStr = passwordStr.Replace(":", RandomNumberGenerator.GetInt32(0, 10).ToString());

				// Quick check for a password containing at least one lower case, 
				// one upper case and one numeric character.
				if (Regex.IsMatch(passwordStr, @".*?[a-z]") &&
					Regex.IsMatch(passwordStr, @".*?[A-Z]") &&
					Regex.IsMatch(passwordStr, @".*?\d"))
				{
					break;
				}

				if (attempts >= maxAttempts)
				{
					return null;
				}

				++attempts;
			}

			// Create a SecureString value.
			return passwordStr.ToSecureString();
		}

		/// <summary>
		/// Creates a random password.
		/// </summary>
		/// <param name="length">Length of the password.</param>
		/// <param name="numberOfNonAlphanumericCharacters">Number of 
		/// non/alphanumeric characters to include.</param>
		/// <returns>Generated password as a string.</returns>
		private static string GeneratePassword(int length, int numberOfNonAlphanumericCharacters)
		{
			// Length must be 1 to 128 and the symbol count 0 to length; otherwise
			// ArgumentException is thrown.
			if (length < 1 || length > 128) throw new ArgumentException("Incorrect length");
			if (numberOfNonAlphanumericCharacters > length || numberOfNonAlphanumericCharacters < 0)
			{
				throw new ArgumentException($"{numberOfNonAlphanumericCharacters} is not a valid number of characters");
			}

			byte[] data;
			char[] chars;
			int nonAlphaNumericAdded;

			// We keep looping until we get back a string that doesn't require encoding
			HtmlEncoder encoder = HtmlEncoder.Create(UnicodeRanges.BasicLatin);
			string passwordStr;
			// Each pass draws fresh random bytes. A candidate containing any character the
			// BasicLatin HTML encoder escapes, such as '&' or '>', fails the loop condition and is
			// discarded whole.
			do
			{
				data = new byte[length];
				chars = new char[length];
				nonAlphaNumericAdded = 0;

				using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				{
					rng.GetBytes(data);

					for (int i = 0; i < length; i++)
					{
						// Maps each byte to one of 87 characters: 0 to 9 give digits, 10 to 35 'A'
						// to 'Z', 36 to 61 'a' to 'z', and 62 to 86 mPunctuations. Example: byte
						// 200 gives 26, so 'A' + 16 = 'Q'.
						int rv = data[i] % 87;
						if (rv < 10)
						{
							chars[i] = (char)(ASCII_CODE_0 + rv);
						}
						else if (rv < 36)
						{
							chars[i] = (char)(ASCII_CODE_A + rv - 10);
						}
						else if (rv < 62)
						{
							chars[i] = (char)(ASCII_CODE_a + rv - 36);
						}
						else
						{
							chars[i] = mPunctuations[rv - 62];
							nonAlphaNumericAdded++;
						}
					}
				}

				// If fewer symbols than requested appeared, random letter or digit positions are
				// overwritten with random symbols. Enough such positions always exist because the
				// requested count never exceeds length.
				if (nonAlphaNumericAdded < numberOfNonAlphanumericCharacters)
				{
					for (int i = 0; i < numberOfNonAlphanumericCharacters - nonAlphaNumericAdded; i++)
					{
						int rind;
						do
						{
							rind = RandomNumberGenerator.GetInt32(0, length);
						} while (!char.IsLetterOrDigit(chars[rind]));
						chars[rind] = mPunctuations[RandomNumberGenerator.GetInt32(0, mPunctuations.Length)];
					}
				}

				passwordStr = new string(chars);
			} while (encoder.Encode(passwordStr) != passwordStr);

			return passwordStr;
		}

		#endregion
	}
}
