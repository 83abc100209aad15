/*
 * Tests two text-to-XML converters, FromTxt.Transform.GenArchivo and Txt_to_XML.GenArchivo,
 * against a layout built in code. The layout has a header record H01 with fixed-position fields
 * and a looping record D01 with '|'-delimited fields. FromTxt.Transform reports failure by
 * returning false and setting ErrorDescripcion, while Txt_to_XML throws. When the layout's Externo
 * names an assembly, that assembly's UserExitExport receives the layout Id and the text path, and
 * any non-empty answer makes the conversion fail.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Xunit;

namespace SYRELIN.RosettaNet.Tests
{
    /// <summary>
    /// Plays the caller's assembly named by Externo: records what it received and answers with no
    /// error for FAC, an error text for any other transaction.
    /// </summary>
    public class RecordingExit
    {
        /// <summary>
        /// Static because the test never holds the instance whose method is called. Each call
        /// overwrites it.
        /// </summary>
        public static string Received;

        /// <summary>
        /// Returning an empty string counts as success. Any other text becomes ErrorDescripcion and
        /// makes GenArchivo return false.
        /// </summary>
        public string UserExitExport(string TransaccionId, string DataSourceFileName)
        {
            Received = TransaccionId + "|" + DataSourceFileName;
            return TransaccionId == "FAC" ? "" : "Transaccion " + TransaccionId + " desconocida";
        }
    }

    public class FromTxtTests
    {
        /// <summary>
        /// The placeholders are {0} Nombre, {1} Formato (1 for a fixed slice, 2 for a delimited
        /// piece), {2} Inicio and {3} Longitud. Delimited fields pass 0 for the last two.
        /// </summary>
        const string Campo = "<Campo><Nombre>{0}</Nombre><Formato>{1}</Formato><Tipo>0</Tipo><Inicio>{2}</Inicio><Longitud>{3}</Longitud><Delimitador>|</Delimitador></Campo>";

        /// <summary>
        /// Folio has Inicio 4 and Longitud 5, which takes "F0001" from "H01F0001…". Cliente starts
        /// at 9 with length 20, although the line holds only 15 characters from there; the test
        /// expects just those 15. The LoopID Detalle puts each D01 line under its own Detalle
        /// element.
        /// </summary>
        static string Layout(string externo)
        {
            return "<Archivo><Id>FAC</Id><Externo>" + externo + "</Externo>"
                + "<Registro><RegId>H01</RegId><IdPosIni>1</IdPosIni><LoopID></LoopID><LoopPadre></LoopPadre>"
                + string.Format(Campo, "Folio", 1, 4, 5) + string.Format(Campo, "Cliente", 1, 9, 20) + "</Registro>"
                + "<Registro><RegId>D01</RegId><IdPosIni>1</IdPosIni><LoopID>Detalle</LoopID><LoopPadre></LoopPadre>"
                + string.Format(Campo, "Registro", 1, 1, 3) + string.Format(Campo, "Codigo", 2, 0, 0) + string.Format(Campo, "Cantidad", 2, 0, 0) + "</Registro></Archivo>";
        }

        /// <summary>
        /// The blank line between the two D01 lines must not produce a third Detalle element. Ñ and
        /// ú are there to test how non-ASCII text is read and written.
        /// </summary>
        const string Text = "H01F0001Ñandú Comercial\nD01|A100|10\n\nD01|B200|4\n";

        static void AssertFactura(XmlDocument xml)
        {
            Assert.Equal("F0001", xml.SelectSingleNode("/Archivo/Folio").InnerText);
            Assert.Equal("Ñandú Comercial", xml.SelectSingleNode("/Archivo/Cliente").InnerText);
            XmlNodeList detalle = xml.SelectNodes("/Archivo/Detalle");
            Assert.Equal(2, detalle.Count);
            // The first delimited piece of a D01 line is the record id itself, so the Registro
            // field holds "D01".
            Assert.Equal("D01 A100 10", detalle[0]["Registro"].InnerText + " " + detalle[0]["Codigo"].InnerText + " " + detalle[0]["Cantidad"].InnerText);
            Assert.Equal("B200 4", detalle[1]["Codigo"].InnerText + " " + detalle[1]["Cantidad"].InnerText);
        }

        [Fact]
        public void GenArchivo_WritesFieldsLoopsAndStylesheet()
        {
            string dir = Files.NewDir();
            string output = Path.Combine(dir, "fac.xml");
            var transform = new FromTxt.Transform();

            // The last argument "factura" turns into the stylesheet href "factura.Xsl", which the
            // assertion below checks.
            Assert.True(transform.GenArchivo(Files.Write(dir, "fac.txt", Text), Files.Write(dir, "ly.xml", Layout("")), output, "factura"));

            var xml = new XmlDocument();
            xml.Load(output);
            AssertFactura(xml);
            Assert.Equal("type='text/xsl' href='factura.Xsl'", ((XmlProcessingInstruction)xml.SelectSingleNode("processing-instruction('xml-stylesheet')")).Data);
        }

        [Fact]
        public void GenArchivo_MissingLayout_ReturnsFalse()
        {
            string dir = Files.NewDir();
            var transform = new FromTxt.Transform();

            Assert.False(transform.GenArchivo(Files.Write(dir, "fac.txt", Text), Path.Combine(dir, "none.xml"), Path.Combine(dir, "fac.xml"), ""));
            Assert.Equal("No existe el archivo de Layout", transform.ErrorDescripcion);
        }

        [Fact]
        public void GenArchivo_Externo_CallsTheUserExit()
        {
            string dir = Files.NewDir();
            string txt = Files.Write(dir, "fac.txt", Text);
            // The test assembly's own path is given as Externo so that RecordingExit is the user
            // exit that gets called.
            string dll = typeof(RecordingExit).Assembly.Location;
            var transform = new FromTxt.Transform();

            Assert.True(transform.GenArchivo(txt, Files.Write(dir, "ly.xml", Layout(dll)), Path.Combine(dir, "fac.xml"), ""));
            Assert.Equal("FAC|" + txt, RecordingExit.Received);

            Assert.False(transform.GenArchivo(txt, Files.Write(dir, "otra.xml", Layout(dll).Replace("<Id>FAC</Id>", "<Id>OTRA</Id>")), Path.Combine(dir, "fac.xml"), ""));
            Assert.Equal("Transaccion OTRA desconocida", transform.ErrorDescripcion);

            // An empty Id makes GenArchivo fail with this message.
            string noId = Files.Write(dir, "noid.xml", Layout(dll).Replace("<Id>FAC</Id>", "<Id></Id>"));
            Assert.False(transform.GenArchivo(txt, noId, Path.Combine(dir, "fac.xml"), ""));
            Assert.Equal("No se puede encontrar el ID del Mapa en el Export Layout", transform.ErrorDescripcion);
        }

        [Fact]
        public void TxtToXml_WritesWindows1252()
        {
            string dir = Files.NewDir();
            string output = Path.Combine(dir, "fac.xml");

            new Txt_to_XML().GenArchivo(Files.Write(dir, "fac.txt", Text), Files.Write(dir, "ly.xml", Layout("")), output, "");

            // 0xD1 is Ñ in Windows-1252. UTF-8 would write that letter as two other bytes, so
            // finding this byte shows a single-byte encoding.
            Assert.Contains((byte)0xD1, File.ReadAllBytes(output));
            var xml = new XmlDocument();
            xml.Load(output);
            AssertFactura(xml);
        }

        [Fact]
        public void TxtToXml_BadInput_ThrowsAndReleasesTheText()
        {
            string dir = Files.NewDir();
            string layout = Files.Write(dir, "ly.xml", Layout(""));
            string output = Path.Combine(dir, "fac.xml");
            string txt = Files.Write(dir, "fac.txt", Text);

            // A missing text file, a layout whose root is not Archivo, and a missing output folder
            // each throw a different exception.
            Assert.Throws<FileNotFoundException>(() => new Txt_to_XML().GenArchivo(Path.Combine(dir, "none.txt"), layout, output, ""));
            Assert.Throws<ApplicationException>(() => new Txt_to_XML().GenArchivo(txt, Files.Write(dir, "bad.xml", "<Layout/>"), output, ""));
            Assert.Throws<DirectoryNotFoundException>(() => new Txt_to_XML().GenArchivo(txt, layout, Path.Combine(dir, "none", "fac.xml"), ""));
            // Opening with FileShare.None succeeds only if no handle to the text file is still
            // open, so this proves the failed runs released it.
            new FileStream(txt, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }
    }
}
