using System;
using Microsoft.Win32;
using RaltaRix.Adapters.Web.Universal.Chrome;
using RaltaRix.Adapters.Web.Universal.Service;

namespace Torrovio.Web.ExtensionInstaller
{
    public class ChromeExtensionInstaller : BaseChromiumExtensionInstaller
    {
        private const string CHROME_FLASH_ENABLED_VALUE = ("ChromeFlashEnabled");

        public ChromeExtensionInstaller(CommandLineHelper commandLineHelper) : base(commandLineHelper)
        {
        }

        protected override string CLASS_NAME => nameof(ChromeExtensionInstaller);

        protected override string BASE_KEY => "Google\\" + BROWSER_NAME;

        protected override string BROWSER_NAME => "Chrome";

        protected override BrowserType BrowserType => BrowserType.Chrome;

        protected override string BrowserProcessName => "chrome";

        protected override bool IsBrowserInstalled()
        {
            return ChromeHelper.IsChromeInstalled();
        }

        protected override void ShowExtendedValues()
        {
            ValidateFlash();
        }

        protected override bool IsBrowserRunning => ChromeHelper.IsChromeRunning;

        protected override void PerformPostMessagingHostInstall()
        {
            EnableFlash();
        }

        protected override void PerformPostMessagingHostUninstall()
        {
            RemoveFlash();
        }

        private void ValidateFlash()
        {
            string thisMethod = CLASS_NAME + ".ValidateFlash";

            RegistryKey flashRegKey = null;

            mTestResults.UpdateResult(TestResult.ChromeFlashOptionEnabled, false);

            try
            {
                System.Console.WriteLine();
                System.Console.WriteLine("Flash:");
                System.Console.WriteLine($"Flash Key:\t{Registry.LocalMachine}\\{COMMON_REGKEY_LOCATION}");

                flashRegKey = Registry.LocalMachine.OpenSubKey(COMMON_REGKEY_LOCATION);

                if (flashRegKey != null)
                {
                    object value = flashRegKey.GetValue(CHROME_FLASH_ENABLED_VALUE);

                    System.Console.WriteLine($"{CHROME_FLASH_ENABLED_VALUE}: {value}");

                    int intValue;

                    if (value != null && int.TryParse(value.ToString(), out intValue))
                    {
                        mTestResults.UpdateResult(TestResult.ChromeFlashOptionEnabled, intValue != 0);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(
                    $"{thisMethod}: {ex.GetType()} Validating flash registry key. {ex.Message}");
                throw;
            }
            finally
            {
                flashRegKey?.Close();
            }
        }

        private void EnableFlash()
        {
            string thisMethod = CLASS_NAME + ".EnableFlash";

            RegistryKey flashRegKey = null;

            try
            {
                flashRegKey = Registry.LocalMachine.CreateSubKey(COMMON_REGKEY_LOCATION);

                if (flashRegKey != null)
                {
                    int flashEnabledVal = 1;

                    flashRegKey.SetValue(CHROME_FLASH_ENABLED_VALUE, flashEnabledVal, RegistryValueKind.DWord);
                    System.Console.WriteLine(
                        $"Created Registry key {flashRegKey} with value {CHROME_FLASH_ENABLED_VALUE} set to {flashEnabledVal}");
                    
                }
                else
                {
                    System.Console.WriteLine(thisMethod + ": Unable to open or create Software\\Torrovio\\Extension subkey. Enabling Flash will fail.");
                }
            }
            catch (UnauthorizedAccessException)
            {
                System.Console.WriteLine(thisMethod +
                                         ": user not authorized to update Registry.LocalMachine. Run with admin privileges.");
            }
            catch(Exception ex)
            {
                System.Console.WriteLine(
                    $"{thisMethod}: {ex.GetType()} creating registry key. {ex.Message}");
                throw;
            }
            finally
            {
                flashRegKey?.Close();
            }
        }

        private void RemoveFlash()
        {
            string thisMethod = CLASS_NAME + ".RemoveFlash";
            RegistryKey flashRegKey = null;

            try 
            {
                flashRegKey = Registry.LocalMachine.OpenSubKey(COMMON_REGKEY_LOCATION, true);

                if (flashRegKey != null)
                {
                    flashRegKey.DeleteValue(CHROME_FLASH_ENABLED_VALUE, false);
                    System.Console.WriteLine("Deleted Registry key value ChromeFlashEnabled");
                }
                else
                {
                    System.Console.WriteLine(thisMethod +
                                             ": Unable to open Software\\Torrovio\\Extension subkey. Removing Flash will fail.");
                }
            }
            catch (UnauthorizedAccessException)
            {
                System.Console.WriteLine(thisMethod +
                                         ": user not authorized to update Registry.LocalMachine. Run with admin privileges.");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(
                    $"{thisMethod}: {ex.GetType()} opening registry key. {ex.Message}");
                throw;
            }
            finally
            {
                flashRegKey?.Close();
            }
        }
    }
}
