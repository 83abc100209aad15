/*
 * Tests ToXml.Transform.GeneraArchivo, which builds a new XML document from a flat source by
 * following a template of Elemento entries. Each entry is a node or an attribute filled from the
 * source field named in Campo.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace SYRELIN.RosettaNet.Tests
{
    public class ToXmlTests
    {
        [Fact]
        public void GeneraArchivo_FollowsTheTemplate()
        {
            string dir = Files.NewDir();
            string source = Files.Write(dir, "fac.xml", "<Archivo><Folio>F1</Folio><Cliente>ACME</Cliente><Nota></Nota>"
                + "<Detalle><Codigo>A</Codigo></Detalle><Detalle><Codigo>B</Codigo></Detalle></Archivo>");
            string template = Files.Write(dir, "plantilla.xml", "<Transform><Namespaces><Namespace id='po' uri='urn:po'/></Namespaces>"
                + "<Elemento type='node' name='Orden' prefix='po' addns='1'>"
                + "<Elemento type='attribute' name='folio'><Campo>Folio</Campo></Elemento>"
                + "<Elemento type='attribute' name='nota'><Campo>Nota</Campo></Elemento>"
                + "<Elemento type='node' name='Cliente' prefix='po'><Campo>Cliente</Campo></Elemento>"
                + "<Elemento type='node' name='Moneda'><Campo>Moneda</Campo><Texto>MXN</Texto></Elemento>"
                + "<Elemento type='node' name='Nota'><Campo>Nota</Campo></Elemento>"
                + "<Elemento type='node' name='Firma'><AlwaysPresent>1</AlwaysPresent></Elemento>"
                + "<Elemento type='node' name='Ref'><Elemento type='attribute' name='folio'><Campo>Folio</Campo></Elemento></Elemento>"
                + "<Elemento type='node' name='Linea'><LoopCampo>Detalle</LoopCampo><Elemento type='node' name='Codigo'><Campo>Codigo</Campo></Elemento></Elemento>"
                + "</Elemento></Transform>");
            string target = Path.Combine(dir, "orden.xml");

            new ToXml.Transform().GeneraArchivo(source, template, target);

            var xml = new XmlDocument();
            xml.Load(target);

            // Per the template: addns declares the po namespace on Orden, and the empty Nota drops
            // both the nota attribute and the Nota node. The missing Moneda falls back to its
            // Texto, and AlwaysPresent writes Firma even though it has no value. Ref is kept for
            // its attribute alone, and LoopCampo writes one Linea for each Detalle.
            Assert.Equal("<po:Orden xmlns:po=\"urn:po\" folio=\"F1\"><po:Cliente>ACME</po:Cliente><Moneda>MXN</Moneda><Firma></Firma><Ref folio=\"F1\"></Ref>"
                + "<Linea><Codigo>A</Codigo></Linea><Linea><Codigo>B</Codigo></Linea></po:Orden>", xml.DocumentElement.OuterXml);
        }
    }
}
