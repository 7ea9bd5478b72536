/*
 * Holds a server user name and password as SecureString values and converts them to and from an
 * XML Server element with userName and password attributes. Serialize writes both values as
 * readable attribute text, and Deserialize reads them back only when the navigator is positioned
 * on a Server element.
 */
using System;
using System.Security;
using System.Xml;
using System.Xml.XPath;
using RaltaRix.Utils.Extensions;
using RaltaRix.Serialization;

namespace RaltaRix.Server.Configuration
{
public class ServerCredentialsConfigurationItem : ICustomSerialization
{
    private const string SERVER_NODE = "Server";

    private const string SERVER_USER_NAME_ATTR = "userName";

    private const string SERVER_PASSWORD_ATTR = "password";

    private SecureString mUserName;

    private SecureString mPassword;

    public ServerCredentialsConfigurationItem()
    {

    }

    public SecureString UserName
    {
        get
        {
            return mUserName;
        }
        set
        {
            mUserName = value;
        }
    }

    public SecureString Password
    {
        get
        {
            return mPassword;
        }
        set
        {
            mPassword = value;
        }
    }

    public XmlElement Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
    {
        var element = document.CreateElement(SERVER_NODE);

        var attr = document.CreateAttribute(SERVER_USER_NAME_ATTR);
        // A null conversion result is written as an empty attribute, so both attributes are always
        // present.
        attr.Value = UserName.FromSecureString() ?? string.Empty;
        element.Attributes.Append(attr);

        attr = document.CreateAttribute(SERVER_PASSWORD_ATTR);
        attr.Value = Password.FromSecureString() ?? string.Empty;
        element.Attributes.Append(attr);

        return element;
    }

    public void Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
    {
        // The name check is an ordinal, case-sensitive comparison; on any other node the current
        // values are kept.
        if (navigator.Name.Equals(SERVER_NODE))
        {
            // Missing attributes are requested with a null default before conversion to
            // SecureString.
            UserName = SerializationHelper.GetAttributeValue(navigator, SERVER_USER_NAME_ATTR, null).ToSecureString();
            Password = SerializationHelper.GetAttributeValue(navigator, SERVER_PASSWORD_ATTR, null).ToSecureString();
        }
    }
}
}
