/*
 * Tests Transform.ToTxt, which writes a text file from XML. Its inputs are a map folder holding
 * Namespace.xml, the ExpLy.xml layout and a lookup table. Layouts are built from Registro and
 * Campo elements, and each expected string is the exact output, covering fixed-width, delimited,
 * conditional and constant fields, variables, loops and expressions. Further cases cover loops
 * that produce nothing, an ExpLy folder with several layouts, and a layout whose root is not
 * Archivo, which sets Result to 2.
 */
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace SYRELIN.RosettaNet.Tests
{
    public class ToTxtTests
    {
        /// <summary>
        /// Every element uses the f prefix that Namespace.xml declares. Total is negative with one
        /// decimal, Nota is empty, and there are two Detalle entries.
        /// </summary>
        const string Source = "<f:Factura xmlns:f='urn:fac'><f:Folio>F-9</f:Folio><f:Cliente>ACME</f:Cliente><f:Total>-12.5</f:Total><f:Nota></f:Nota>"
            + "<f:Detalle><f:Codigo>A1</f:Codigo><f:Cant>3</f:Cant></f:Detalle><f:Detalle><f:Codigo>B2</f:Codigo><f:Cant>4</f:Cant></f:Detalle></f:Factura>";
        const string Namespaces = "<Namespaces><Namespace id='f' url='urn:fac'/></Namespaces>";

        /// <summary>
        /// Formato 2 writes the value followed by its delimiter; for example, f:Codigo gives "A1|".
        /// </summary>
        static string Delimitado(string mapa)
        {
            return "<Campo><Formato>2</Formato><Tipo>0</Tipo><MapaNodo>" + mapa + "</MapaNodo><Delimitador>|</Delimitador></Campo>";
        }

        /// <summary>
        /// An empty LoopID and MapaNodo produce a single record. Otherwise one record is written
        /// for each node that MapaNodo matches.
        /// </summary>
        static string Registro(string loop, string mapa, string campos)
        {
            return "<Registro><LoopID>" + loop + "</LoopID><LoopPadre></LoopPadre><MapaNodo>" + mapa + "</MapaNodo><UsoMinimo>1</UsoMinimo>" + campos + "</Registro>";
        }

        /// <summary>
        /// Builds the map folder with the file names ToTxt looks for, including tabla.xml for
        /// EXTERNALTABLE, and returns the text it wrote.
        /// </summary>
        static string Run(string layout, string name = "out.txt")
        {
            string dir = Files.NewDir();
            string map = Path.Combine(dir, "map");
            Files.Write(map, "Namespace.xml", Namespaces);
            Files.Write(map, "ExpLy.xml", layout);
            Files.Write(map, "tabla.xml", "<TablaExterna><Conversion><Codigo>A1</Codigo><Nombre>Tornillo</Nombre></Conversion></TablaExterna>");
            var transform = new Transform();
            transform.ToTxt(Files.Write(dir, "fac.xml", Source), map, Path.Combine(dir, name));
            return File.ReadAllText(Path.Combine(dir, name));
        }

        [Fact]
        public void ToTxt_WritesRecordsLoopsAndFormats()
        {
            string layout = "<Archivo><Id>FAC</Id>"
                + Registro("", "", "<Variable><Indice>1</Indice><MapaNodo>f:Folio</MapaNodo></Variable>"
                    + "<Campo><Formato>0</Formato><Dato>ENC</Dato></Campo>"
                    + "<Campo><Formato>1</Formato><Tipo>0</Tipo><Longitud>6</Longitud><MapaNodo>f:Cliente</MapaNodo></Campo>"
                    + "<Campo><Formato>3</Formato><Tipo>0</Tipo><Longitud>2</Longitud><Dato>NO</Dato><NodoCalifica>f:Nota</NodoCalifica></Campo>"
                    + "<Campo><Formato>1</Formato><Tipo>2</Tipo><Longitud>8</Longitud><PosDecimal>2</PosDecimal><PuntoImplicito>1</PuntoImplicito>"
                    + "<Complementa>1</Complementa><SignoExplicito>1</SignoExplicito><SignoPost>1</SignoPost><MapaNodo>f:Total</MapaNodo></Campo>"
                    + "<Campo><Formato>1</Formato><Tipo>2</Tipo><Longitud>8</Longitud><PosDecimal>2</PosDecimal><MapaNodo>f:Total</MapaNodo></Campo>"
                    + Delimitado("CONCAT(\"#\",f:Cliente)"))
                + Registro("D", "f:Detalle", "<Campo><Formato>0</Formato><Dato>DET</Dato></Campo>" + Delimitado("f:Codigo") + Delimitado("f:Cant")
                    + "<Campo><Formato>3</Formato><Tipo>0</Tipo><Longitud>3</Longitud><Dato>{Variable1}</Dato></Campo>")
                + "</Archivo>";

            // Tracing the header line: "ENC" is the constant, and "ACME  " is Cliente padded to 6.
            // Two blanks follow because Nota is empty, so the Formato 3 field skips "NO" but keeps
            // its width. Next comes "0001250-", which is -12.5 with an implied point, zero fill
            // and a trailing sign in 8 places. After that "  -12.50" keeps the point and pads on
            // the left, and CONCAT adds "#ACME|". Each Detalle line ends with {Variable1}, the
            // Folio stored by the header record.
            Assert.Equal("ENCACME    0001250-  -12.50#ACME|\nDETA1|3|F-9\nDETB2|4|F-9\n", Run(layout));
        }

        [Fact]
        public void ToTxt_Expressions()
        {
            string layout = "<Archivo><Id>FAC</Id>" + Registro("", "", Delimitado("IF(f:Cliente,=,\"ACME\",\"A\",\"B\")") + Delimitado("IF(f:Total,>,\"0\",\"+\",\"-\")")
                + Delimitado("SUBSTRING(f:Cliente,2,2)") + Delimitado("GETLAST(f:Folio,2)") + Delimitado("STRING(x)")
                + Delimitado("SUM(f:Detalle[1]/f:Cant,f:Detalle[2]/f:Cant)") + Delimitado("RES(f:Detalle[2]/f:Cant,f:Detalle[1]/f:Cant)")
                + Delimitado("MUL(f:Detalle[1]/f:Cant,f:Detalle[2]/f:Cant)") + Delimitado("DIV(f:Detalle[2]/f:Cant,0)") + Delimitado("SUM(f:Total,f:Detalle[1]/f:Cant)")
                + Delimitado("EXTERNALTABLE(\"tabla.xml\",\"Codigo\",\"Nombre\",f:Detalle[1]/f:Codigo)")
                + Delimitado("EXTERNALTABLE(\"tabla.xml\",\"Codigo\",\"Nombre\",f:Detalle[2]/f:Codigo)")) + "</Archivo>";

            // Traced values: IF picks "A" and then "-" because the Total is negative. SUBSTRING is
            // 1-based, giving "CM", and GETLAST gives "-9". Then 3+4=7, 4−3=1, 3×4=12, division by
            // 0 gives 0, and −12.5+3=−9.5. B2 has no row in the table, so its own code is written.
            Assert.Equal("A|-|CM|-9|x|7|1|12|0|-9.5|Tornillo|B2|\n", Run(layout));
        }

        [Fact]
        public void ToTxt_LoopRecordsThatGiveNothing_MoveToTheNextRecord()
        {
            string fin = Registro("", "", "<Campo><Formato>0</Formato><Dato>FIN</Dato></Campo>");
            // The g prefix is not declared in Namespace.xml, so the loop matches nothing and only
            // FIN is written.
            string undeclaredPrefix = "<Archivo><Id>FAC</Id>" + Registro("D", "g:Detalle", Delimitado("f:Codigo")) + fin + "</Archivo>";
            // With UsoMinimo set to 0, a loop record that has only a constant field writes no
            // lines.
            string emptyLines = "<Archivo><Id>FAC</Id>" + Registro("D", "f:Detalle", "<Campo><Formato>0</Formato><Dato>DET</Dato></Campo>").Replace("<UsoMinimo>1", "<UsoMinimo>0") + fin + "</Archivo>";

            // The run gets 10 seconds on a worker task so that an endless loop fails the test
            // instead of hanging it.
            Task<string> run = Task.Run(() => Run(undeclaredPrefix));
            Assert.True(run.Wait(10000));
            Assert.Equal("FIN\n", run.Result);
            Assert.Equal("FIN\n", Run(emptyLines));
        }

        [Fact]
        public void ToTxt_ExpLyFolder_WritesEachLayoutToItsFile()
        {
            // When ExpLy is a folder, each layout in it writes to its own DirExp and ArcExp, and
            // the path passed to ToTxt is not created. Folio needs no prefix here because the
            // source has no namespace.
            string dir = Files.NewDir();
            string map = Path.Combine(dir, "map");
            foreach (string name in new[] { "a", "b" })
                Files.Write(Path.Combine(map, "ExpLy"), name + ".xml", "<Archivo><Id>" + name + "</Id><DirExp>" + dir + "</DirExp><ArcExp>" + name + ".txt</ArcExp>"
                    + Registro("", "", "<Campo><Formato>0</Formato><Dato>" + name.ToUpper() + "</Dato></Campo>" + Delimitado("Folio")) + "</Archivo>");
            var transform = new Transform();

            transform.ToTxt(Files.Write(dir, "fac.xml", "<Factura><Folio>F-9</Folio></Factura>"), map, Path.Combine(dir, "ignored.txt"));

            Assert.Equal("AF-9|\n", File.ReadAllText(Path.Combine(dir, "a.txt")));
            Assert.Equal("BF-9|\n", File.ReadAllText(Path.Combine(dir, "b.txt")));
            Assert.False(File.Exists(Path.Combine(dir, "ignored.txt")));
        }

        [Fact]
        public void ToTxt_LayoutWithoutArchivo_GivesResult2()
        {
            string dir = Files.NewDir();
            // A root other than Archivo gives Result 2 and this Error text.
            Files.Write(dir, "map/ExpLy.xml", "<Layout/>");
            var transform = new Transform();

            transform.ToTxt(Files.Write(dir, "fac.xml", Source), Path.Combine(dir, "map"), Path.Combine(dir, "out.txt"));

            Assert.Equal(2, transform.Result);
            Assert.Equal("No Es un Export Layout Válido", transform.Error);
        }
    }
}
