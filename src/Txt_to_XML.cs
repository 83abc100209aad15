/*
 * Converts a fixed-position text file into an XML file, driven by a layout definition whose root
 * element is Archivo. GenArchivo checks both input files, loads the layout and reads its Externo
 * element. When Externo is empty, the record loop is handed to FromTxt.Transform.HazLoop, which
 * shares one StreamReader and a current-line buffer, and the result is written indented in
 * Windows-1252. Otherwise the work goes to FromTxt.Transform.UserExitExport, with the Externo
 * value resolved against the layout's folder. The private helpers cut substrings, pad text, format
 * numbers and split parameter lists.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Generic;

namespace SYRELIN.RosettaNet
{
    /// <summary>
    /// _transDir is set by each GenArchivo call before UserExitExport reads it. GetParam reports
    /// failures through ErrorNumber and ErrorDescripcion instead of throwing.
    /// </summary>
    public class Txt_to_XML
    {
        private int _errorNum;
        private string _errorDesc;
        private string _user1;
        private string _user2;
        private string _id;
        private XmlNode nnode;
        private int _cntReg;
        private string _transDir;
        private List<string> _variables;
        private string _fieldUsu1;
        private string _fieldUsu2;

        public string ErrorDescripcion { get { return _errorDesc; } }

        public int ErrorNumber { get { return _errorNum; } }

        public string User1 { get { return _user1; } }
        
        public string User2 { get { return _user2; } }
        
        /// <summary>
        /// Throws FileNotFoundException for a missing source or layout, and ApplicationException
        /// when the layout has no top-level Archivo element. XSLFile is given without its
        /// extension.
        /// </summary>
        public void GenArchivo(string TxtSourceFileName, string LayoutFileName, string OutputFileName, string XSLFile)
        {
            if (!File.Exists(TxtSourceFileName))
                throw new FileNotFoundException("The TXT Source File not Exist", TxtSourceFileName);
            if (!File.Exists(LayoutFileName))
                throw new FileNotFoundException("The Layout File Definition not Exist", LayoutFileName);

            // Must be set before UserExitExport, which combines it with the Externo name.
            _transDir = new FileInfo(LayoutFileName).DirectoryName.Trim();
            XmlDocument myXMLDefinition = new XmlDocument();
            XmlDocument myXmlOutput = new XmlDocument();
            myXMLDefinition.Load(LayoutFileName);

            XmlNode importLy = myXMLDefinition.SelectSingleNode("Archivo");
            if (importLy == null)
                throw new ApplicationException("The Layout File Definition is not valid");

            // GetTextNode throws if Externo is absent, so every layout needs the element even when
            // it is empty.
            string archExterno = GetTextNode(importLy, "Externo");
            _user1 = ""; _user2 = "";
            if (archExterno == "")
            {
                // The declaration names Windows-1252 to match the encoding the writer below uses.
                myXmlOutput.AppendChild(myXmlOutput.CreateProcessingInstruction("xml", "version='1.0' encoding='Windows-1252' standalone='yes'"));
                if (XSLFile != "")
                {
                    // For example, XSLFile "Report" produces href='Report.Xsl'; an empty string
                    // adds no stylesheet instruction.
                    myXmlOutput.AppendChild(myXmlOutput.CreateProcessingInstruction("xml-stylesheet", "type='text/xsl' href='" + XSLFile + ".Xsl'"));
                }
                string actualLine = "";
                // The reader and the current line are passed by reference to the transform, and
                // the finally block closes the reader even when the transform throws.
                System.IO.StreamReader dataFile = new StreamReader(TxtSourceFileName);
                try
                {
                    myXmlOutput.AppendChild(HazLoop("", importLy, ref dataFile, myXmlOutput, "", ref actualLine));
                }
                finally
                {
                    dataFile.Close();
                }
                // Code page 1252 is only available to Encoding.GetEncoding on .NET Core and later
                // after this provider is registered.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                XmlTextWriter writer = new XmlTextWriter(OutputFileName, Encoding.GetEncoding(1252));
                writer.Formatting = Formatting.Indented;
                myXmlOutput.WriteTo(writer);
                writer.Close();
            }
            else
            {
                UserExitExport(GetTextNode(importLy, "Id"), archExterno, TxtSourceFileName);
            }
        }
        /// <summary>
        /// Posicion is 1-based. For "ABCDEFG", position 3 and length 4 give "CDEF". A shorter
        /// string returns the rest from the position, a start past the end gives "", and a null
        /// string or position 0 also gives "" through the catch.
        /// </summary>
        private string ExtraeString(string Cadena, int Posicion, int Longitud)
        {
            try
            {
                string result = "";
                if (Cadena.Length >= (Posicion + Longitud - 1)) result = Cadena.Substring(Posicion - 1, Longitud).Trim();
                else if (Cadena.Length >= Posicion) result = Cadena.Substring(Posicion - 1).Trim();
                return result;

            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Creates a fresh FromTxt.Transform on each call and returns its node unchanged.
        /// </summary>
        private XmlNode HazLoop(string LoopId, XmlNode ImportLy, ref StreamReader DataFile, XmlDocument XMLDoc, string RecordId, ref string ActualLine)
        {
            return new FromTxt.Transform().HazLoop(LoopId, ImportLy, ref DataFile, XMLDoc, RecordId, ref ActualLine);
        }
        /// <summary>
        /// The external name is combined with the layout's directory, so a relative Externo value
        /// is resolved next to the layout file.
        /// </summary>
        private string UserExitExport(string TransaccionId, string DllExterna, string DataSourceFileName)
        {
            return new FromTxt.Transform().UserExitExport(TransaccionId, Path.Combine(_transDir, DllExterna), DataSourceFileName);
        }
        /// <summary>
        /// Formato and Tipo must parse as integers. Formats 1 and 3 use FixNum when Tipo is 2 and
        /// FixLen otherwise; every other format returns an empty string.
        /// </summary>
        private string FormatoDato(XmlNode FieldDefinition, string Value)
        {
            string result = "";
            int Format = System.Convert.ToInt32(FieldDefinition.SelectSingleNode("Formato").InnerText);
            int Tipo = System.Convert.ToInt32(FieldDefinition.SelectSingleNode("Tipo").InnerText);

            if ((Format == 1 | Format == 3))
            {
                if ((Tipo == 2))
                {
                    // Complementa supplies the fill character from its first character. The three
                    // flags are true only when their text is exactly "1", and right justification
                    // is always off here.
                    result = this.FixNum(System.Convert.ToDouble(Value), System.Convert.ToInt32(FieldDefinition.SelectSingleNode("Longitud").InnerText), System.Convert.ToInt32(FieldDefinition.SelectSingleNode("PosDecimal").InnerText), FieldDefinition.SelectSingleNode("PuntoImplicito").InnerText == "1", System.Convert.ToChar(FieldDefinition.SelectSingleNode("Complementa").InnerText.Substring(0, 1)), FieldDefinition.SelectSingleNode("SignoExplicito").InnerText == "1", FieldDefinition.SelectSingleNode("SignoPost").InnerText == "1", false);
                }
                else
                {
                    result = this.FixLen(Value, System.Convert.ToInt32(FieldDefinition.SelectSingleNode("Longitud").InnerText));
                }
            }
            else if ((Format == 2))
            {
            }
            return result;
        }
        /// <summary>
        /// Truncates, or pads with spaces on the right, to exactly Longitud: "ABC" at 5 gives "ABC
        /// ", and "ABCDEF" at 5 gives "ABCDE".
        /// </summary>
        private string FixLen(string Cadena, int Longitud)
        {
            string aux = "";
            if (Cadena.Length >= Longitud)
            {
                aux = Cadena.Substring(0, Longitud);
            }
            else
            {
                aux = Cadena.PadRight(Longitud);
            }
            return aux;
        }
        /// <summary>
        /// Example: -12.5 with Lenght 8, 2 decimals, implicit point, fill '0', explicit trailing
        /// sign. Formatting gives "-12.50", stripping the sign gives "12.50", removing the point
        /// gives "1250", and the length becomes 7. Left-justified, the result is "1250-";
        /// right-justified, it is "0001250-".
        /// </summary>
        private string FixNum(double Value, int Lenght, int Decimals, bool ImplisitPoint, char FillChar, bool ExplisitSign, bool TrailSign, bool RightJustification)
        {
            string aux = "";
            bool aIsNegativo = Value < 0;
            if (Decimals > 0)
            {
                aux = Value.ToString("0." + new string('0', Decimals));
            }
            else
            {
                aux = Value.ToString();
            }
            if (aIsNegativo)
            {
                // The sign is removed so padding goes before the digits, and it is added back in
                // the chosen position afterwards.
                aux = aux.Substring(1);
            }
            if (ImplisitPoint)
            {
                aux = aux.Replace(".", "");
            }
            // One position is reserved for the sign when the sign is explicit or the value is
            // negative.
            if (ExplisitSign | aIsNegativo)
            {
                Lenght = Lenght - 1;
            }
            if (RightJustification)
            {
                aux = aux.PadLeft(Lenght, FillChar);
                if (ExplisitSign)
                {
                    if (TrailSign)
                    {
                        if (aIsNegativo) aux += '-'; else aux += '+';
                    }
                    else
                    {
                        if (aIsNegativo) aux = '-' + aux; else aux = '+' + aux;
                    }
                }
                else
                {
                    if (aIsNegativo) aux = '-' + aux;
                }
            }
            else
            {
                if (ExplisitSign)
                {
                    if (TrailSign)
                    {
                        if (aIsNegativo) aux += '-'; else aux += '+';
                    }
                    else
                    {
                        if (aIsNegativo) aux = '-' + aux; else aux = '+' + aux;
                    }
                }
                else
                {
                    if (aIsNegativo) aux = '-' + aux;
                }
            }
            return aux;
        }
        /// <summary>
        /// Throws NullReferenceException when the named child is missing. The name is trimmed
        /// before it is used as an XPath.
        /// </summary>
        private string GetTextNode(XmlNode XMLNode, string NodeName)
        {
            return XMLNode.SelectSingleNode(NodeName.Trim()).InnerText;
        }
        /// <summary>
        /// Splits on commas at parenthesis depth zero, so nested calls stay whole: "A, F(B,C), D"
        /// gives "A", "F(B,C)" and "D". The inner comma sets toAdd to false and is kept in Cadena.
        /// A null input lands in the catch, which sets error 9999 and returns an empty list.
        /// </summary>
        private List<string> GetParam(string Parametros)
        {
            List<string> aux = new List<string>();
            try
            {
                string Cadena = "";
                int Parent = 0;
                bool toAdd = false;
                foreach (char c in Parametros)
                {
                    if (c == ',') toAdd = Parent == 0;
                    else if (c == '(') Parent++;
                    else if (c == ')') Parent--;

                    if (toAdd)
                    {
                        aux.Add(Cadena.Trim());
                        toAdd = false;
                        Cadena = "";
                    }
                    else Cadena += c;
                }
                // The text after the last top-level comma is added here, so n top-level commas
                // give n+1 entries and an empty input gives one empty entry.
                aux.Add(Cadena.Trim());

                return aux;
            }
            catch (Exception ex)
            {
                _errorNum = 9999;
                _errorDesc = ex.Message;
                return new List<string>();
            }

        }
    }
}
