/*
 * Names one registry value for FindIcaClientUsingRegistry to probe: hive flag, subkey and value
 * name, with ToString giving e.g. HKCU\Software\Citrix\ICA Client\MsiInstallDir for trace and
 * error text.
 */
namespace RaltaRix.Connectors.Citrix.ICAClient
{
    internal class IcaRegistrySetting
    {
        public bool InHKLM { get; set; }

        public string SubKey { get; set; }

        public string Name { get; set; }

        public IcaRegistrySetting(bool inHKLM, string subKey, string name)
        {
            this.InHKLM = inHKLM;
            this.SubKey = subKey;
            this.Name = name;
        }

        public override string ToString()
        {
            string hive = this.InHKLM ? "HKLM" : "HKCU";
            return $"{hive}\\{this.SubKey}\\{this.Name}";
        }
    }
}
