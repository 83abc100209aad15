/*
 * Wraps a header node and a namespace manager and exposes header values as read-only string
 * properties. Each property runs an XPath query on every read, and nothing is cached. Most
 * properties go through getInnerText, whose paths use the ssdh, uci, upi, ulc and udt prefixes, so
 * the manager must map those prefixes or every such property reads as empty. DocumentCreation,
 * DociumentIdentifier and the two partner identifier properties try the prefixed path first. They
 * then fall back to an unprefixed layout with thisDocument, fromRole and toRole elements.
 */
using System;
using System.Xml;

namespace SYRELIN.RosettaNet
{
    /// <summary>
    /// The constructor does no validation. A null node or manager only shows up as empty property
    /// values, because every getter catches its own exceptions.
    /// </summary>
    public class DocumentHeader
    {
        /// <summary>
        /// All XPath expressions below are relative to this node, so it must be the header element
        /// itself, not the document root.
        /// </summary>
        private XmlNode _node;
        /// <summary>
        /// Used only by the prefixed queries; the fallback queries run without it.
        /// </summary>
        private XmlNamespaceManager _ns;

        /// <summary>
        /// Recibe el nodo DocumentHeader del RosettaNet
        /// </summary>
        /// <param name="DocumentHeaderNode">Nodo DocumentHeader del RosettaNet</param>
        /// <param name="Namespace">XMLNameSpace del Docuemnto RosettaNet</param>
        public DocumentHeader(XmlNode DocumentHeaderNode, XmlNamespaceManager Namespace)
        {
            _node = DocumentHeaderNode; _ns = Namespace;
        }

        #region Propiedades

        /// <summary>
        /// Each correlation property reads one element below CorrelationInformation, and a missing
        /// element yields an empty string.
        /// </summary>
        public string ContractIdentifier { get { return getInnerText("ssdh:CorrelationInformation/ssdh:ContractInformation/ssdh:ContractIdentifier"); } }        
        public string ContractType { get { return getInnerText("ssdh:CorrelationInformation/ssdh:ContractInformation/ssdh:ContractType"); } }
        public string BusinessProcessInstanceIdentifier { get { return getInnerText("ssdh:CorrelationInformation/ssdh:RequestingDocumentInformation/ssdh:BusinessProcessInstanceIdentifier"); } }
        public string RequestingDocumentCreationDateTime { get { return getInnerText("ssdh:CorrelationInformation/ssdh:RequestingDocumentInformation/ssdh:RequestingDocumentCreationDateTime"); } }
        public string RequestingDocumentInstanceIdentifier { get { return getInnerText("ssdh:CorrelationInformation/ssdh:RequestingDocumentInformation/ssdh:RequestingDocumentInstanceIdentifier"); } }
        public string ResponseDateTime { get { return getInnerText("ssdh:CorrelationInformation/ssdh:RequestingDocumentInformation/ssdh:ResponseDateTime"); } }

        /// <summary>
        /// The fallback query passes no namespace manager, so its unprefixed names only match
        /// elements that are in no namespace.
        /// </summary>
        public string DocumentCreation
        {
            get
            {
                try
                {
                    // SelectSingleNode returns null when nothing matches, and InnerText on null
                    // throws; that exception is what moves control to the fallback path.
                    return _node.SelectSingleNode("ssdh:DocumentInformation/ssdh:Creation", _ns).InnerText;
                }
                catch
                {
                    try
                    {
                        return _node.SelectSingleNode("thisDocumentGenerationDateTime/DateTimeStamp").InnerText;
                    }
                    catch
                    {
                        return "";
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same two-step lookup as DocumentCreation, with
        /// thisDocumentIdentifier/ProprietaryDocumentIdentifier as the unprefixed alternative.
        /// </summary>
        public string DociumentIdentifier
        {
            get
            {
                try
                {
                    return _node.SelectSingleNode("ssdh:DocumentInformation/ssdh:DocumentIdentification/ssdh:Identifier", _ns).InnerText;
                }
                catch
                {
                    try
                    {
                        return _node.SelectSingleNode("thisDocumentIdentifier/ProprietaryDocumentIdentifier").InnerText;
                    }
                    catch
                    {
                        return "";
                    }
                }
            }
        }


        /// <summary>
        /// Type, standard and version have no fallback path, so they read as empty for headers in
        /// the unprefixed layout.
        /// </summary>
        public string DociumentType { get { return getInnerText("ssdh:DocumentInformation/ssdh:DocumentIdentification/ssdh:Type"); } }
        public string DociumentStandard { get { return getInnerText("ssdh:DocumentInformation/ssdh:DocumentIdentification/ssdh:StandardDocumentIdentification/ssdh:Standard"); } }
        public string DociumentVersion { get { return getInnerText("ssdh:DocumentInformation/ssdh:DocumentIdentification/ssdh:StandardDocumentIdentification/ssdh:Version"); } }
        /// <summary>
        /// If the manifest holds several ManifestItem elements, only the first in document order is
        /// read by these properties.
        /// </summary>
        public string DocumentManifestDescription { get { return getInnerText("ssdh:DocumentInformation/ssdh:DocumentManifest/ssdh:ManifestItem/ssdh:Description"); } }
        public string DocumentManifestLanguage { get { return getInnerText("ssdh:DocumentInformation/ssdh:DocumentManifest/ssdh:ManifestItem/ssdh:Language"); } }
        public string DocumentManifestLength { get { return getInnerText("ssdh:DocumentInformation/ssdh:DocumentManifest/ssdh:ManifestItem/ssdh:Length"); } }
        public string DocumentManifestMimeTypeQualifier { get { return getInnerText("ssdh:DocumentInformation/ssdh:DocumentManifest/ssdh:ManifestItem/ssdh:MimeTypeQualifier"); } }
        public string DocumentManifestUniversalResourceIdentifier { get { return getInnerText("ssdh:DocumentInformation/ssdh:DocumentManifest/ssdh:ManifestItem/ssdh:UniversalResourceIdentifier"); } }
        public string DocumentManifestMultipleType { get { return getInnerText("ssdh:DocumentInformation/ssdh:DocumentManifest/ssdh:MultipleType"); } }
        public string DocumentManifestNumberOfItems { get { return getInnerText("ssdh:DocumentInformation/ssdh:DocumentManifest/ssdh:NumberOfItems"); } }
        /// <summary>
        /// Security values are returned as raw element text; no boolean parsing takes place.
        /// </summary>
        public string NonRepudiableReceipt { get { return getInnerText("ssdh:DocumentInformation/ssdh:DocumentSecurity/ssdh:NonRepudiableReceipt"); } }
        public string PersistentEncryption { get { return getInnerText("ssdh:DocumentInformation/ssdh:DocumentSecurity/ssdh:PersistentEncryption"); } }
        public string PersistentSignature { get { return getInnerText("ssdh:DocumentInformation/ssdh:DocumentSecurity/ssdh:PersistentSignature"); } }
        /// <summary>
        /// HeaderVersion is a direct child of the header node, unlike the nested paths around it.
        /// </summary>
        public string HeaderVersion { get { return getInnerText("ssdh:HeaderVersion"); } }
        public string ReceiverActionName { get { return getInnerText("ssdh:Receiver/ssdh:BusinessServiceInformation/ssdh:ActionName"); } }
        public string ReceiverProcessIdentifier { get { return getInnerText("ssdh:Receiver/ssdh:BusinessServiceInformation/ssdh:ProcessIdentifier"); } }
        public string ReceiverProcessReference { get { return getInnerText("ssdh:Receiver/ssdh:BusinessServiceInformation/ssdh:ProcessReference"); } }
        public string ReceiverProcessState { get { return getInnerText("ssdh:Receiver/ssdh:BusinessServiceInformation/ssdh:ProcessState"); } }
        public string ReceiverServiceName { get { return getInnerText("ssdh:Receiver/ssdh:BusinessServiceInformation/ssdh:ServiceName"); } }
        /// <summary>
        /// Contact paths switch to the uci prefix and partner paths to upi, ulc and udt, so each
        /// prefix must be registered in the manager.
        /// </summary>
        public string ReceiverContactName { get { return getInnerText("ssdh:Receiver/uci:ContactInformation/uci:Contact"); } }
        public string ReceiverContactEmail { get { return getInnerText("ssdh:Receiver/uci:ContactInformation/uci:Email"); } }
        public string ReceiverContactFax { get { return getInnerText("ssdh:Receiver/uci:ContactInformation/uci:Fax"); } }
        public string ReceiverContactIdentifier { get { return getInnerText("ssdh:Receiver/uci:ContactInformation/uci:Identifier"); } }
        public string ReceiverContactPhone { get { return getInnerText("ssdh:Receiver/uci:ContactInformation/uci:Phone"); } }
        public string ReceiverPartnerName { get { return getInnerText("ssdh:Receiver/upi:PartnerIdentification/upi:PartnerName"); } }
        public string ReceiverPartnerAuthority { get { return getInnerText("ssdh:Receiver/upi:PartnerIdentification/ulc:AlternativeIdentifier/ulc:Authority"); } }

        /// <summary>
        /// Falls back to toRole/.../GlobalBusinessIdentifier when the prefixed
        /// AlternativeIdentifier is absent or its query fails.
        /// </summary>
        public string ReceiverPartnerIdentifier
        {
            get
            {
                try
                {
                    return _node.SelectSingleNode("ssdh:Receiver/upi:PartnerIdentification/ulc:AlternativeIdentifier/ulc:Identifier", _ns).InnerText;
                }
                catch
                {
                    try
                    {
                        return _node.SelectSingleNode("toRole/PartnerRoleDescription/PartnerDescription/BusinessDescription/GlobalBusinessIdentifier").InnerText;
                    }
                    catch
                    {
                        return "";
                    }
                }
            }
        }
        /// <summary>
        /// DUNS is read from the udt namespace, so it can be empty even when the partner name is
        /// present.
        /// </summary>
        public string ReceiverPartnerDUNS { get { return getInnerText("ssdh:Receiver/upi:PartnerIdentification/udt:DUNS"); } }
        public string SenderActionName { get { return getInnerText("ssdh:Sender/ssdh:BusinessServiceInformation/ssdh:ActionName"); } }
        public string SenderProcessIdentifier { get { return getInnerText("ssdh:Sender/ssdh:BusinessServiceInformation/ssdh:ProcessIdentifier"); } }
        public string SenderProcessReference { get { return getInnerText("ssdh:Sender/ssdh:BusinessServiceInformation/ssdh:ProcessReference"); } }
        public string SenderProcessState { get { return getInnerText("ssdh:Sender/ssdh:BusinessServiceInformation/ssdh:ProcessState"); } }
        public string SenderServiceName { get { return getInnerText("ssdh:Sender/ssdh:BusinessServiceInformation/ssdh:ServiceName"); } }
        public string SenderContactName { get { return getInnerText("ssdh:Sender/uci:ContactInformation/uci:Contact"); } }
        public string SenderContactEmail { get { return getInnerText("ssdh:Sender/uci:ContactInformation/uci:Email"); } }
        public string SenderContactFax { get { return getInnerText("ssdh:Sender/uci:ContactInformation/uci:Fax"); } }
        public string SenderContactIdentifier { get { return getInnerText("ssdh:Sender/uci:ContactInformation/uci:Identifier"); } }
        public string SenderContactPhone { get { return getInnerText("ssdh:Sender/uci:ContactInformation/uci:Phone"); } }
        public string SenderPartnerName { get { return getInnerText("ssdh:Sender/upi:PartnerIdentification/upi:PartnerName"); } }
        public string SenderPartnerAuthority { get { return getInnerText("ssdh:Sender/upi:PartnerIdentification/ulc:AlternativeIdentifier/ulc:Authority"); } }

        /// <summary>
        /// Mirrors ReceiverPartnerIdentifier, using fromRole as the fallback root.
        /// </summary>
        public string SenderPartnerIdentifier
        {
            get
            {
                try
                {
                    return _node.SelectSingleNode("ssdh:Sender/upi:PartnerIdentification/ulc:AlternativeIdentifier/ulc:Identifier", _ns).InnerText;
                }
                catch
                {
                    try
                    {
                        return _node.SelectSingleNode("fromRole/PartnerRoleDescription/PartnerDescription/BusinessDescription/GlobalBusinessIdentifier").InnerText;
                    }
                    catch
                    {
                        return "";
                    }

                }

            }

        }
        public string SenderPartnerDUNS { get { return getInnerText("ssdh:Sender/upi:PartnerIdentification/udt:DUNS"); } }
        /// <summary>
        /// Any failure becomes an empty string, whether a null node, an unmapped prefix or bad
        /// XPath, so callers cannot tell a missing element from an empty one.
        /// </summary>
        private string getInnerText(string XPath)
        {
            try
            {
                return _node.SelectSingleNode(XPath, _ns).InnerText;
            }
            catch
            {
                return "";
            }
        }
        #endregion
    }
}
