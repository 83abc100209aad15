/*
 * Checks that Document.CheckDocument and Transaction read the same header fields from two XML
 * shapes: a DocumentHeader whose elements carry namespace prefixes, and a fromRole/toRole layout
 * with no prefixes. Each test writes its XML into a fresh temporary folder through Files and loads
 * it from there. The assertions join several properties with '|' so that one comparison covers a
 * whole group and an empty property shows as nothing between two bars. Further cases cover a
 * missing file, a foreign root element, and indexed lookups into the document body.
 */
using System.IO;
using Xunit;

namespace SYRELIN.RosettaNet.Tests
{
    public class DocumentTests
    {
        /// <summary>
        /// Each prefix here is bound to the same urn that Namespaces maps it to. The Sender has an
        /// AlternativeIdentifier but no uci:Identifier, and the Receiver has the reverse, so the
        /// tests can tell which source feeds which property. The two Line elements give 3 and 5 for
        /// the indexed lookups.
        /// </summary>
        const string Namespaced = "<Pip3A4PurchaseOrderRequest xmlns:ssdh='urn:ssdh' xmlns:uci='urn:uci' xmlns:upi='urn:upi' xmlns:ulc='urn:ulc' xmlns:udt='urn:udt'>"
            + "<ssdh:DocumentHeader><ssdh:HeaderVersion>1.0</ssdh:HeaderVersion><ssdh:DocumentInformation><ssdh:Creation>2026-12-14T10:00:00</ssdh:Creation>"
            + "<ssdh:DocumentIdentification><ssdh:Identifier>PO-77</ssdh:Identifier><ssdh:StandardDocumentIdentification><ssdh:Version>V02.00</ssdh:Version>"
            + "</ssdh:StandardDocumentIdentification></ssdh:DocumentIdentification></ssdh:DocumentInformation>"
            + "<ssdh:Sender><uci:ContactInformation><uci:Contact>Ana</uci:Contact><uci:Phone>555-1</uci:Phone></uci:ContactInformation>"
            + "<upi:PartnerIdentification><upi:PartnerName>Compras SA</upi:PartnerName><udt:DUNS>111</udt:DUNS>"
            + "<ulc:AlternativeIdentifier><ulc:Identifier>S-1</ulc:Identifier></ulc:AlternativeIdentifier></upi:PartnerIdentification></ssdh:Sender>"
            + "<ssdh:Receiver><uci:ContactInformation><uci:Contact>Luis</uci:Contact><uci:Phone>555-2</uci:Phone><uci:Identifier>R-C</uci:Identifier></uci:ContactInformation>"
            + "<upi:PartnerIdentification><upi:PartnerName>Ventas SA</upi:PartnerName><udt:DUNS>222</udt:DUNS></upi:PartnerIdentification></ssdh:Receiver>"
            + "</ssdh:DocumentHeader><PurchaseOrder><Line><Qty>3</Qty></Line><Line><Qty>5</Qty></Line></PurchaseOrder></Pip3A4PurchaseOrderRequest>";

        /// <summary>
        /// Passed to Transaction as its second argument; every id and url pair matches a prefix
        /// declared in Namespaced.
        /// </summary>
        const string Namespaces = "<Namespaces><ns id='ssdh' url='urn:ssdh'/><ns id='uci' url='urn:uci'/><ns id='upi' url='urn:upi'/>"
            + "<ns id='ulc' url='urn:ulc'/><ns id='udt' url='urn:udt'/></Namespaces>";

        /// <summary>
        /// The contact text, phone and GlobalBusinessIdentifier placed here come back as
        /// SenderContact, SenderContactPhone and Sender for fromRole, and as the Receiver
        /// properties for toRole.
        /// </summary>
        static string Role(string name, string contact, string phone, string id)
        {
            return "<" + name + "><PartnerRoleDescription><ContactInformation><contactName><FreeFormText>" + contact + "</FreeFormText></contactName>"
                + "<telephoneNumber><CommunicationsNumber>" + phone + "</CommunicationsNumber></telephoneNumber></ContactInformation>"
                + "<PartnerDescription><BusinessDescription><GlobalBusinessIdentifier>" + id + "</GlobalBusinessIdentifier></BusinessDescription></PartnerDescription>"
                + "</PartnerRoleDescription></" + name + ">";
        }

        /// <summary>
        /// This layout has no version element, so the tests expect Version to be empty. The
        /// DateTimeStamp gives Creation and the ProprietaryDocumentIdentifier gives Id.
        /// </summary>
        static readonly string Roles = "<Pip3A4PurchaseOrderConfirmation>" + Role("fromRole", "Ana", "555-1", "111")
            + "<thisDocumentGenerationDateTime><DateTimeStamp>20261214T100000</DateTimeStamp></thisDocumentGenerationDateTime>"
            + "<thisDocumentIdentifier><ProprietaryDocumentIdentifier>PO-78</ProprietaryDocumentIdentifier></thisDocumentIdentifier>"
            + Role("toRole", "Luis", "555-2", "222") + "</Pip3A4PurchaseOrderConfirmation>";

        /// <summary>
        /// CheckDocument reports its outcome through Message rather than a return value, so the
        /// helper returns the whole object; the tests treat an empty Message as success.
        /// </summary>
        static Document Check(string fileName)
        {
            var document = new Document();
            document.CheckDocument(fileName);
            return document;
        }

        [Fact]
        public void CheckDocument_NamespacedHeader()
        {
            Document d = Check(Files.Write(Files.NewDir(), "po.xml", Namespaced));

            Assert.Equal("", d.Message);
            // Name is expected to be the root element's local name.
            Assert.Equal("Pip3A4PurchaseOrderRequest|PO-77|V02.00|2026-12-14T10:00:00", d.Name + "|" + d.Id + "|" + d.Version + "|" + d.Creation);
            Assert.Equal("Ana|555-1|Compras SA|111", d.SenderContact + "|" + d.SenderContactPhone + "|" + d.SenderName + "|" + d.Sender);
            Assert.Equal("Luis|555-2|Ventas SA|222", d.ReceiverContact + "|" + d.ReceiverContactPhone + "|" + d.ReceiverName + "|" + d.Receiver);
        }

        [Fact]
        public void CheckDocument_RolesLayout()
        {
            Document d = Check(Files.Write(Files.NewDir(), "po.xml", Roles));

            Assert.Equal("", d.Message);
            Assert.Equal("Pip3A4PurchaseOrderConfirmation|PO-78||20261214T100000", d.Name + "|" + d.Id + "|" + d.Version + "|" + d.Creation);
            Assert.Equal("Ana|555-1|111", d.SenderContact + "|" + d.SenderContactPhone + "|" + d.Sender);
            Assert.Equal("Luis|555-2|222", d.ReceiverContact + "|" + d.ReceiverContactPhone + "|" + d.Receiver);
        }

        [Fact]
        public void CheckDocument_MissingOrForeignFile_SetsMessage()
        {
            string dir = Files.NewDir();
            string missing = Path.Combine(dir, "none.xml");

            // A missing file yields a message that ends with the full path. An existing XML file
            // whose root is not a RosettaNet document yields this fixed text instead.
            Assert.Equal("No existe el archivo " + missing, Check(missing).Message);
            Assert.Equal("No es un Documento de RosettaNet", Check(Files.Write(dir, "otro.xml", "<Factura><Folio>1</Folio></Factura>")).Message);
        }

        [Fact]
        public void Transaction_WithNamespaceFile()
        {
            string dir = Files.NewDir();
            var transaction = new Transaction(Files.Write(dir, "po.xml", Namespaced), Files.Write(dir, "ns.xml", Namespaces));
            DocumentHeader h = transaction.DocumentHeader;

            Assert.Equal("Pip3A4PurchaseOrderRequest", transaction.DocumentId);
            // The Dociument spelling is the spelling the DocumentHeader members use.
            Assert.Equal("1.0|2026-12-14T10:00:00|PO-77|V02.00", h.HeaderVersion + "|" + h.DocumentCreation + "|" + h.DociumentIdentifier + "|" + h.DociumentVersion);
            // SenderPartnerIdentifier comes from ulc:AlternativeIdentifier and SenderPartnerDUNS
            // from udt:DUNS. Because the Sender has no uci:Identifier, the trailing field is
            // empty.
            Assert.Equal("Ana|Compras SA|S-1|111|", h.SenderContactName + "|" + h.SenderPartnerName + "|" + h.SenderPartnerIdentifier + "|" + h.SenderPartnerDUNS + "|" + h.SenderContactIdentifier);
            // Here the receiver's uci:Identifier supplies ReceiverContactIdentifier, while
            // ReceiverPartnerIdentifier stays empty because the Receiver has no
            // AlternativeIdentifier.
            Assert.Equal("Luis|R-C|222|", h.ReceiverContactName + "|" + h.ReceiverContactIdentifier + "|" + h.ReceiverPartnerDUNS + "|" + h.ReceiverPartnerIdentifier);
            // Indexes are 1-based, so Line[2] is the second line, whose Qty is 5. A path that
            // matches nothing yields an empty string, not null or an exception.
            Assert.Equal("5", transaction.GetDocumentData("Line[2]/Qty"));
            Assert.Equal("", transaction.GetDocumentData("Line[3]/Qty"));
            // When "Line" matches two nodes, the first one is returned.
            Assert.Equal("<Qty>3</Qty>", transaction.GetDocumentNode("Line").InnerXml);
        }

        [Fact]
        public void Transaction_RolesLayoutWithoutNamespaceFile()
        {
            // An empty namespace-file path is accepted when the document has no prefixes.
            var transaction = new Transaction(Files.Write(Files.NewDir(), "po.xml", Roles), "");
            DocumentHeader h = transaction.DocumentHeader;

            Assert.Equal("20261214T100000|PO-78", h.DocumentCreation + "|" + h.DociumentIdentifier);
            Assert.Equal("111|222", h.SenderPartnerIdentifier + "|" + h.ReceiverPartnerIdentifier);
            // The roles layout has nothing for the contact identifier or the header version, so
            // both come back empty.
            Assert.Equal("|", h.SenderContactIdentifier + "|" + h.HeaderVersion);
        }
    }
}
