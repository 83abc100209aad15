/*
 * Reads an XML file and copies document identity, version, creation time and the sender and
 * receiver contact and partner values into string fields that the read-only properties expose.
 * CheckDocument accepts two layouts. The first is a root with exactly two children, the first
 * ending in DocumentHeader, which is walked by element-name suffix. The second is a root with
 * fromRole, toRole, thisDocumentIdentifier and thisDocumentGenerationDateTime children, read by
 * fixed child paths. No exception leaves CheckDocument; failures are written to Message, so
 * callers should check Message after each call.
 */
using System;
using System.IO;
using System.Xml;

namespace SYRELIN.RosettaNet
{
    /// <summary>
    /// One instance can be reused, but a later CheckDocument only overwrites the fields whose nodes
    /// it finds, so values and Message from an earlier file can remain.
    /// </summary>
    public class Document
    {
        private string _sndcontact;
        private string _sndphone;
        private string _sender;
        private string _sendername;
        private string _rcvcontact;
        private string _rcvphone;
        private string _receiver;
        private string _receivername;
        private string _doucmentId;
        private string _version;
        private string _message;
        private string _id;
        /// <summary>
        /// The constructor leaves only _creation unset, so Creation returns null until a creation
        /// element has been read.
        /// </summary>
        private string _creation;

        public Document()
        {
            _id = ""; _doucmentId = "";  _version=""; _rcvcontact="";
            _rcvphone="";  _receiver=""; _receivername=""; _sndcontact="";
            _sndphone="";  _sender=""; _sendername = ""; _message="";
        }
        public void CheckDocument(string FileName)
        {
            // A missing file is reported through Message and leaves every field as it was.
            if (File.Exists(FileName))
            {
                try
                {
                    XmlDocument myXmlDoucment = new XmlDocument();
                    myXmlDoucment.Load(FileName);
                    // Header-form test. ChildNodes counts every node type, so a comment node
                    // directly under the root changes the count and sends the file to the fallback
                    // branch.
                    if (myXmlDoucment.DocumentElement.ChildNodes.Count == 2 && myXmlDoucment.DocumentElement.ChildNodes[0].Name.EndsWith("DocumentHeader"))
                    {
                        // Name receives the root's qualified name, prefix included.
                        _doucmentId = myXmlDoucment.DocumentElement.Name;
                        // Matching uses EndsWith on qualified names, so any namespace prefix is
                        // accepted. When several children match, the last one in document order
                        // wins.
                        foreach (XmlNode headerItem in myXmlDoucment.DocumentElement.ChildNodes[0])
                        {
                            if (headerItem.Name.EndsWith("DocumentInformation"))
                            {
                                foreach (XmlNode informationItem in headerItem.ChildNodes)
                                {
                                    // Creation is stored as raw text and is not parsed as a date.
                                    if (informationItem.Name.EndsWith("Creation"))
                                        _creation = informationItem.InnerText;

                                    if (informationItem.Name.EndsWith("DocumentIdentification"))
                                        foreach (XmlNode identificationItem in informationItem.ChildNodes)
                                        {
                                            if (identificationItem.Name.EndsWith("Identifier"))
                                                _id = identificationItem.InnerText;

                                            if (identificationItem.Name.EndsWith("StandardDocumentIdentification"))
                                                foreach (XmlNode standardItem in identificationItem.ChildNodes)
                                                {
                                                    if (standardItem.Name.EndsWith("Version"))
                                                        _version = standardItem.InnerText;
                                                }
                                        }
                                }
                            }
                            // The Receiver and Sender blocks are read the same way:
                            // ContactInformation gives contact and phone, and
                            // PartnerIdentification gives partner name and DUNS.
                            if (headerItem.Name.EndsWith("Receiver"))
                            {
                                foreach (XmlNode receiverItem in headerItem.ChildNodes)
                                {
                                    if (receiverItem.Name.EndsWith("ContactInformation"))
                                        foreach (XmlNode receiverContactItem in receiverItem.ChildNodes)
                                        {
                                            if (receiverContactItem.Name.EndsWith("Contact"))
                                                _rcvcontact = receiverContactItem.InnerText;

                                            if (receiverContactItem.Name.EndsWith("Phone"))
                                                _rcvphone = receiverContactItem.InnerText;
                                        }

                                    if (receiverItem.Name.EndsWith("PartnerIdentification"))
                                        foreach (XmlNode receiverPartnerItem in receiverItem.ChildNodes)
                                        {
                                            if (receiverPartnerItem.Name.EndsWith("PartnerName"))
                                                _receivername = receiverPartnerItem.InnerText;
                                            if (receiverPartnerItem.Name.EndsWith("DUNS"))
                                                _receiver = receiverPartnerItem.InnerText;
                                        }
                                }
                            }
                            if (headerItem.Name.EndsWith("Sender"))
                            {
                                foreach (XmlNode senderItem in headerItem.ChildNodes)
                                {
                                    if (senderItem.Name.EndsWith("PartnerIdentification"))
                                        foreach (XmlNode senderPartnerItem in senderItem.ChildNodes)
                                        {
                                            if (senderPartnerItem.Name.EndsWith("PartnerName"))
                                                _sendername = senderPartnerItem.InnerText;
                                            if (senderPartnerItem.Name.EndsWith("DUNS"))
                                                _sender = senderPartnerItem.InnerText;
                                        }
                                    if (senderItem.Name.EndsWith("ContactInformation"))
                                        foreach (XmlNode senderContactItem in senderItem.ChildNodes)
                                        {
                                            if (senderContactItem.Name.EndsWith("Contact"))
                                                _sndcontact = senderContactItem.InnerText;

                                            if (senderContactItem.Name.EndsWith("Phone"))
                                                _sndphone = senderContactItem.InnerText;
                                        }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Fallback form. All four elements must be direct, unprefixed children of
                        // the root; if any is null, only Message is set.
                        XmlNode from;
                        XmlNode to;
                        XmlNode thisId;
                        XmlNode thisDate;

                        from = myXmlDoucment.DocumentElement.SelectSingleNode("fromRole");
                        to = myXmlDoucment.DocumentElement.SelectSingleNode("toRole");
                        thisId = myXmlDoucment.DocumentElement.SelectSingleNode("thisDocumentIdentifier");
                        thisDate = myXmlDoucment.DocumentElement.SelectSingleNode("thisDocumentGenerationDateTime");

                        if (from != null && to != null && thisId != null && thisDate != null)
                        {
                            _doucmentId = myXmlDoucment.DocumentElement.Name;
                            // Only the text of the first child node is used. An element with no
                            // children makes ChildNodes[0] null, and the resulting exception ends
                            // in the catch below.
                            _creation = thisDate.ChildNodes[0].InnerText;
                            _id = thisId.ChildNodes[0].InnerText;
                            // This layout has no version element, so Version is cleared explicitly
                            // rather than kept from an earlier call.
                            _version = "";
                            // Each path must exist. A missing node makes InnerText throw, the
                            // catch stores the exception text, and fields assigned before the
                            // failing line keep their new values.
                            _rcvcontact = to.SelectSingleNode("PartnerRoleDescription/ContactInformation/contactName/FreeFormText").InnerText;
                            _rcvphone = to.SelectSingleNode("PartnerRoleDescription/ContactInformation/telephoneNumber/CommunicationsNumber").InnerText;
                            // ReceiverName and Receiver are both read from the same
                            // GlobalBusinessIdentifier node, and the sender lines below do the
                            // same for SenderName and Sender.
                            _receivername = to.SelectSingleNode("PartnerRoleDescription/PartnerDescription/BusinessDescription/GlobalBusinessIdentifier").InnerText;
                            _receiver = to.SelectSingleNode("PartnerRoleDescription/PartnerDescription/BusinessDescription/GlobalBusinessIdentifier").InnerText;
                            _sendername = from.SelectSingleNode("PartnerRoleDescription/PartnerDescription/BusinessDescription/GlobalBusinessIdentifier").InnerText;
                            _sender = from.SelectSingleNode("PartnerRoleDescription/PartnerDescription/BusinessDescription/GlobalBusinessIdentifier").InnerText;
                            _sndcontact = from.SelectSingleNode("PartnerRoleDescription/ContactInformation/contactName/FreeFormText").InnerText;
                            _sndphone = from.SelectSingleNode("PartnerRoleDescription/ContactInformation/telephoneNumber/CommunicationsNumber").InnerText;
                        }
                        else _message = "No es un Documento de RosettaNet";
                    }

                }
                catch (Exception ex)
                {
                    // Missing-file errors never reach here. Load failures, malformed XML and
                    // access to null nodes all do, and leave the framework's exception text in
                    // Message.
                    _message = ex.Message;
                }
            }
            else
            {
                _message = "No existe el archivo " + FileName;
            }
        }
        /// <summary>
        /// Empty strings mean no matching node was found. A successful call does not clear Message.
        /// </summary>
        public string SenderContact { get { return _sndcontact; } }
        public string SenderContactPhone { get { return _sndphone; } }
        public string SenderName { get { return _sendername; } }
        public string Sender { get { return _sender; } }
        public string ReceiverContact { get { return _rcvcontact; } }
        public string ReceiverContactPhone { get { return _rcvphone; } }
        public string ReceiverName { get { return _receivername; } }
        public string Receiver { get { return _receiver; } }
        public string Name { get { return _doucmentId; } }
        public string Id { get { return _id; } }
        public string Version { get { return _version; } }
        public string Message { get { return _message; } }
        public string Creation { get { return _creation; } }
    }
}
