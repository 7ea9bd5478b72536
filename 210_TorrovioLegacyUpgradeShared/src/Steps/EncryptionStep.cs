/*
 * Re-encrypts protected values in every design component XML file the project helper returns.
 * Elements whose Encryption attribute contains "1" have their Value attribute decrypted and then
 * encrypted again with DES, and the document is written back over the same file. Each file is
 * handled on its own. The per-file flags make the debug header and the completion message appear
 * only for files where a value was actually rewritten. A failure in one file is logged, and the
 * loop then moves on to the next file.
 */
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Tools.Services;
using RaltaRix;
using RaltaRix.Serialization;
using RaltaRix.Utils;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
  /// <summary>
  /// As a singleton the instance keeps its fields between runs, which is why EncodeDecodeData
  /// resets them for each file.
  /// </summary>
  [Service(typeof(IEncryptionStep), ServiceType.Singleton)]
  public class EncryptionStep : BaseStep, IEncryptionStep
  {
    private readonly IProjectHelper mProjectHelper;
    private string mProjectFile = string.Empty;
    private bool mIsDefaultMsg;
    private bool mIsMsgWritten;

    public EncryptionStep(IProjectHelper projectHelper, IConsoleLogger logger) : base(logger)
    {
      mProjectHelper = projectHelper;
    }

    public override string Name => "Decrypt/Encrypt xml nodes.";

    public override string RunDescription => "Decrypt/Encrypt xml nodes of design component file.";

    public override string OptionsFlag => "Encryption";

    public override StepResult Run()
    {
      if (!EncodeDecodeData())
      {
        return StepResult.Error;
      }

      return StepResult.Success;
    }

    /// <summary>
    /// Only the first call for each file writes the debug header that names the current file.
    /// </summary>
    public void LogMessage(string message)
    {
      mIsDefaultMsg = true;
      if (!mIsMsgWritten)
      {
        this.LogDebug($"Started decrypting/encrypting xml nodes of design comp file for '{mProjectFile}'");
        mIsMsgWritten = true;
      }

      this.LogInformation(message);
    }

    /// <summary>
    /// Logs only if LogMessage ran for the current file, so files where nothing was rewritten stay
    /// silent.
    /// </summary>
    public void UpgradeProcessCompleted(string message)
    {
      if (mIsDefaultMsg)
      {
        this.LogInformation(message);
      }
    }

    private bool EncodeDecodeData()
    {
      IEnumerable<string> allDesignXmls = mProjectHelper.GetDesignComponentProjectFiles();
      bool status = true;
      foreach (string xmlFile in allDesignXmls)
      {
        try
        {
          // The flags are reset here so that messages from one file never carry over to the next.
          mIsMsgWritten = false;
          mIsDefaultMsg = false;
          mProjectFile = xmlFile;
          var allLines = new XPathDocument(xmlFile);

          var navigator = allLines.CreateNavigator();
          var subTreeReader = navigator.ReadSubtree();

          var xmlDoc = new XmlDocument();
          xmlDoc.Load(subTreeReader);

          string xmlAttributeForEncryption = "Encryption";
          string xmlAttributeValueForEncryption = "1";
          // contains() does a substring match, so values such as "1" and "10" both select an
          // element.
          string xPath = $"//*[contains(@{xmlAttributeForEncryption}, '{xmlAttributeValueForEncryption}')]";
          XmlNodeList? targetNodes = xmlDoc.SelectNodes(xPath);

          // The continue skips both the save and the completion message at the end of the loop
          // body.
          if (targetNodes!.Count is 0)
          {
            continue;
          }

          foreach (XmlNode xmlNode in targetNodes)
          {
            //Decrypt or Encrypt specific attribute (here Value attribute)
            if (!ValidateXmlNode(xmlNode, out var parentId, out var encryptedValue))
            {
              string decodedValue = Encryptor.Decrypt(
                encryptedValue!,
                DesignCompXmlConsts.VALUE_ATTRIBUTE,
                EncryptionMethod.DES);

              string encodedValue = Encryptor.Encrypt(
                decodedValue,
                DesignCompXmlConsts.VALUE_ATTRIBUTE,
                EncryptionMethod.DES);

              XmlAttribute? valueAttribute = xmlNode.Attributes![DesignCompXmlConsts.VALUE_ATTRIBUTE];
              if (!string.IsNullOrWhiteSpace(encodedValue) && valueAttribute != null)
              {
                LogMessage($"Encrypting '{DesignCompXmlConsts.VALUE_ATTRIBUTE}' attribute of component node - '{parentId}'");
                valueAttribute.Value = encodedValue;
              }
            }
          }

          // The file is saved whenever at least one element matched, even if no attribute was
          // changed.
          xmlDoc.Save(xmlFile!);
        }
        catch (Exception ex)
        {
          // The remaining files are still processed, but Run reports an error.
          status = false;
          this.LogError(ex, $"Error while decrypting/encrypting xml nodes of design comp file for '{xmlFile}'.");
        }

        UpgradeProcessCompleted($"Completed decrypting/encrypting xml nodes of design comp file for '{xmlFile}'");
      }

      return status;
    }

    private bool ValidateXmlNode(XmlNode xmlNode, out string? parentId, out string? encryptedValue)
    {
      XmlNode? parentNode = xmlNode.ParentNode;
      parentId = parentNode?.Attributes?[DesignCompXmlConsts.ID_ATTRIBUTE]?.Value;

      encryptedValue = xmlNode.Attributes?[DesignCompXmlConsts.VALUE_ATTRIBUTE]?.Value;

      // The result is true if either the value or the parent's Id is blank or missing.
      return string.IsNullOrWhiteSpace(encryptedValue) || string.IsNullOrWhiteSpace(parentId);
    }
  }
}
