// Stands in for System.ServiceModel.Federation.dll: a WCF channel that sends a WS-Trust RequestSecurityToken to a
// security token service and returns the issued token, built on the .NET Framework's WCF.
using System;
using System.IdentityModel.Tokens;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.IdentityModel.Protocols.WsTrust;

namespace System.ServiceModel.Federation
{
    /// <summary>The raw message contract the channel uses.</summary>
    [ServiceContract]
    public interface IWSTrustMessageChannel
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message Process(Message request);
    }

    public interface IWSTrustChannelContract
    {
        Task<SecurityToken> IssueAsync(WsTrustRequest request);
    }

    public class WSTrustChannelFactory : ChannelFactory<IWSTrustMessageChannel>
    {
        public WSTrustChannelFactory(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public IWSTrustChannelContract CreateTrustChannel() => new WSTrustChannel(CreateChannel(), Endpoint.Binding.MessageVersion);
    }

    public class WSTrustChannel : IWSTrustChannelContract
    {
        private const string PolicyNamespace = "http://schemas.xmlsoap.org/ws/2004/09/policy";
        private const string AddressingNamespace = "http://www.w3.org/2005/08/addressing";
        private const string UtilityNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private readonly IWSTrustMessageChannel mChannel;
        private readonly MessageVersion mVersion;

        public WSTrustChannel(IWSTrustMessageChannel channel, MessageVersion version)
        {
            mChannel = channel;
            mVersion = version;
        }

        /// <summary>Sends the request and returns the token of the RequestedSecurityToken of the answer.</summary>
        public Task<SecurityToken> IssueAsync(WsTrustRequest request)
        {
            return Task.Run(() =>
            {
                var body = BuildRequest(request);
                var message = Message.CreateMessage(mVersion, request.WsTrustVersion.IssueAction, new XmlNodeReader(body));
                var reply = mChannel.Process(message);
                if (reply.IsFault)
                {
                    throw new FaultException(MessageFault.CreateFault(reply, int.MaxValue), reply.Headers.Action);
                }
                var document = new XmlDocument();
                using (var reader = reply.GetReaderAtBodyContents())
                {
                    document.Load(reader);
                }
                return ReadToken(document);
            });
        }

        private static XmlElement BuildRequest(WsTrustRequest request)
        {
            var ns = request.WsTrustVersion.Namespace;
            var doc = new XmlDocument();
            var rst = doc.CreateElement("trust", "RequestSecurityToken", ns);
            doc.AppendChild(rst);
            if (request.AppliesTo?.EndpointReference != null)
            {
                var appliesTo = doc.CreateElement("wsp", "AppliesTo", PolicyNamespace);
                var epr = doc.CreateElement("wsa", "EndpointReference", AddressingNamespace);
                var address = doc.CreateElement("wsa", "Address", AddressingNamespace);
                address.InnerText = request.AppliesTo.EndpointReference.Uri;
                epr.AppendChild(address);
                appliesTo.AppendChild(epr);
                rst.AppendChild(appliesTo);
            }
            void Add(string name, string value)
            {
                if (string.IsNullOrEmpty(value)) return;
                var element = doc.CreateElement("trust", name, ns);
                element.InnerText = value;
                rst.AppendChild(element);
            }
            Add("KeyType", request.KeyType);
            Add("RequestType", request.RequestType);
            Add("TokenType", request.TokenType);
            return rst;
        }

        private static SecurityToken ReadToken(XmlDocument answer)
        {
            var requested = answer.GetElementsByTagName("RequestedSecurityToken", "*");
            if (requested.Count == 0)
            {
                throw new InvalidOperationException("The answer of the security token service holds no RequestedSecurityToken.");
            }
            XmlElement tokenXml = null;
            foreach (XmlNode child in requested[0].ChildNodes)
            {
                if (child is XmlElement element)
                {
                    tokenXml = element;
                    break;
                }
            }
            if (tokenXml == null)
            {
                throw new InvalidOperationException("The RequestedSecurityToken of the answer is empty.");
            }
            var created = DateTime.MinValue;
            var expires = DateTime.MaxValue;
            var createdNodes = answer.GetElementsByTagName("Created", UtilityNamespace);
            var expiresNodes = answer.GetElementsByTagName("Expires", UtilityNamespace);
            if (createdNodes.Count > 0) created = XmlConvert.ToDateTime(createdNodes[0].InnerText, XmlDateTimeSerializationMode.Utc);
            if (expiresNodes.Count > 0) expires = XmlConvert.ToDateTime(expiresNodes[0].InnerText, XmlDateTimeSerializationMode.Utc);
            return new GenericXmlSecurityToken(tokenXml, null, created, expires, null, null, null);
        }
    }
}
