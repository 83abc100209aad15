using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace SYRELIN.RosettaNet.FromTxt
{
    /// <summary>
    /// ErrorDescripcion is only set on failure and is not cleared by a later successful call, so
    /// read it only after a false result.
    /// </summary>
    public class Transform
    {
        private string _errorDesc;

        /// <summary>
        /// Descripcion del error ocurrido asociado al resultado Falso, del metodo GenArchivo
        /// </summary>
        public string ErrorDescripcion
        {
            get { return _errorDesc; }
        }

        /// <summary>
        /// Convierte el Archivo Texto en su Equivalente XML a través del Import Layout 
        /// descrito en un archivo XMl
        /// </summary>
        /// <param name="TxtSourceFileName">Archivo Fuente de Datos</param>
        /// <param name="LayoutFileName">Archivo XML con el Import Layout</param>
        /// <param name="OutputFileName">Archivo XML resultante del proceso</param>
        /// <param name="XSLFile">(Opcional) Referencias al archivo de estilo XSL asociado, si no se asocia nada:""</param>
        /// <returns>
        /// Verdadero: El proceso terminó existosamente
        /// Falso: Se reportó un error durante el proceso y puede llamarse Propertyt ErrorDescripcion
        /// para más detalles
        /// </returns>
        public bool GenArchivo(string TxtSourceFileName, string LayoutFileName, string OutputFileName, string XSLFile)
        {
            bool blnTermino = false;
            System.Xml.XmlNode DefinitionNode;
            StreamReader Datos = null;

            try
            {
                if (File.Exists(TxtSourceFileName) && File.Exists(LayoutFileName))
                {
                    System.Xml.XmlDocument ImportLayout = new  XmlDocument();
                    System.Xml.XmlDocument XMLDoc = new XmlDocument();

                    ImportLayout.Load(LayoutFileName);

                    //Obtener la Definición del Layout de Import
                    DefinitionNode = ImportLayout.SelectSingleNode("Archivo");
                    if (DefinitionNode != null)
                    {
                        string ExternalDLL;
                        string TransaccionID;

                        ExternalDLL = GetTextNode(DefinitionNode, "Externo");
                        TransaccionID = GetTextNode(DefinitionNode, "Id");

                        if (ExternalDLL == "")
                        {
                            //Archivo Fuente de Datos en Formato Texto
                            Datos = new StreamReader(TxtSourceFileName);
                            XmlProcessingInstruction newPI;

                            newPI = XMLDoc.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8' standalone='yes'");
                            XMLDoc.AppendChild(newPI);
                            if (XSLFile != "")
                            {
                                // ".Xsl" is always appended, so XSLFile is given without
                                // extension.
                                newPI = XMLDoc.CreateProcessingInstruction("xml-stylesheet", "type='text/xsl' href='" + XSLFile + ".Xsl'");
                                XMLDoc.AppendChild(newPI);
                            }

                            //Crear la raiz del Archivo XML
                            XmlNode ImportRoot = XMLDoc.CreateNode(System.Xml.XmlNodeType.Element, "Archivo", "");
                            //Nota: La VAriable ActualLine debe almacenar el último registro leido en el loop
                            string ActualLine = "";
                            // With an empty LoopId, HazLoop builds the "Archivo" root itself and
                            // treats every top-level record as part of it.
                            XmlNode FileRoot = HazLoop("", DefinitionNode, ref Datos, XMLDoc, "", ref ActualLine);
                            XMLDoc.AppendChild(FileRoot);

                            //Guardar El Archivo XML Resultante
                            XMLDoc.Save(OutputFileName);

                            blnTermino = true;
                        }
                        else
                        {
                            // When the layout names an Externo, the text file is not parsed here;
                            // the result depends only on UserExitExport, whose answer is the error
                            // description, empty when nothing failed.
                            string ErrorDescription;

                            ErrorDescription = UserExitExport(TransaccionID, ExternalDLL, TxtSourceFileName);

                            blnTermino = (ErrorDescription == "");
                            if (!blnTermino) this._errorDesc = ErrorDescription;
                        }
                    }
                    else
                        this._errorDesc = "No es un Import Layout Válido";
                }
                else
                    this._errorDesc = "No existe el archivo de Layout";
            }
            catch (Exception ex)
            {
                // Any exception, including layout or data errors, ends with a false result and its
                // message.
                this._errorDesc = ex.Message;
            }
            finally
            {
                if (Datos != null) Datos.Close();
            }

            return blnTermino;
        }

        //Funcion para Extraer una Subcadena de Tamaño Fijo con un ajuste en la extracción
        //para que no protestara por valores inválidos
        private string ExtraeString(string Cadena, int Posicion, int Longitud)
        {
            try
            {
                string Resultado = "";

                // Posicion is 1-based. For "ABCDEFG", Posicion 3 and Longitud 4 give "CDEF". With
                // Longitud 10 the rest, "CDEFG", is returned. A start past the end gives "".
                if (Cadena.Length >= Posicion + Longitud - 1)
                    Resultado = Cadena.Substring(Posicion - 1, Longitud).Trim();
                else
                    if (Cadena.Length >= Posicion)
                        Resultado = Cadena.Substring(Posicion - 1).Trim();

                return Resultado;
            }
            catch
            {
                return "";
            }
        }

        private string ExtractData(XmlNode FieldDefinition, string ActualLine, ref int Position)
        {
            StringBuilder FieldData = new StringBuilder();
            int TipoFormato;
            int TipoDato;
            int PosIni;
            int Longitud;
            string Delimitador;


            try
            {
                TipoFormato = Convert.ToInt32(FieldDefinition.SelectSingleNode("Formato").InnerText);
                TipoDato = Convert.ToInt32(FieldDefinition.SelectSingleNode("Tipo").InnerText);
                PosIni = Convert.ToInt32(FieldDefinition.SelectSingleNode("Inicio").InnerText);
                Longitud = Convert.ToInt32(FieldDefinition.SelectSingleNode("Longitud").InnerText);
                Delimitador = GetTextNode(FieldDefinition, "Delimitador");

                if (TipoFormato == 2)
                {
                    // Formato 2 is delimited. Position is a 0-based cursor shared by all fields of
                    // the line, and it ends one past the delimiter.
                    while (Position < ActualLine.Length && ActualLine.Substring(Position, 1) != Delimitador)
                    {
                        FieldData.Append(Convert.ToChar(ActualLine.Substring(Position, 1)));
                        Position++;
                    }
                    //Saltar el Delimitador
                    Position++;
                }
                else
                {
                    FieldData.Append(ExtraeString(ActualLine, PosIni, Longitud));

                    // Fixed-width fields use a 1-based Inicio. For Inicio 5 and Longitud 3,
                    // indexes 4 to 6 are read and Position becomes 8.
                    Position = PosIni + Longitud;
                }
            }
            catch
            {
                // Any failure, including a missing Formato, Tipo, Inicio or Longitud node, yields
                // an empty field rather than stopping the file.
                FieldData = new StringBuilder();
            }

            return FieldData.ToString().Trim();
        }

        /// <summary>
        /// Reads records recursively into one element per loop. ActualLine is a one-line push-back
        /// buffer: a line that ends this loop is left in it so the caller handles it next, without
        /// reading the file again.
        /// </summary>
        internal XmlNode HazLoop(string LoopId, XmlNode ImportLayout, ref StreamReader DataFile, XmlDocument XMLDoc, string RecordId, ref string ActualLine)
        {
            XmlNode LoopData = null;
            int LoopCount = 0;         //Indica el nesimo Ciclo de la Información
            XmlNode Item;

            if (LoopId != "")
            {
                LoopData = XMLDoc.CreateNode(System.Xml.XmlNodeType.Element, LoopId, "");
            }
            else
            {
                LoopData = XMLDoc.CreateNode(System.Xml.XmlNodeType.Element, "Archivo", "");
            }

            do
            {
                string CurrLine;
                //Suponemos que cuando el registro se procesa es porque pertenece al loop que lo invoca
                //No importa si tiene otros loops hijos asociados

                if (ActualLine.Trim().Length > 0)
                {
                    CurrLine = ActualLine;
                }
                else
                {
                    CurrLine = DataFile.ReadLine();
                }
                ActualLine = "";    //Limpia el Buffer de Linea Pendiente
                int Position = 0;

                foreach (XmlNode RegisterNode in ImportLayout.SelectNodes("Registro"))
                {
                    // IdPosIni is 1-based and the header is as long as RegId. For IdPosIni 1 and
                    // RegId "H01", the header is the first three characters. A blank or shorter
                    // line matches no record and is skipped.
                    string LineHeader = ExtraeString(CurrLine, Convert.ToInt32(RegisterNode.SelectSingleNode("IdPosIni").InnerText), RegisterNode.SelectSingleNode("RegId").InnerText.Length);

                    if (RegisterNode.SelectSingleNode("RegId").InnerText == LineHeader)
                    {
                        string RegLoop = RegisterNode.SelectSingleNode("LoopID").InnerText;
                        string RegParent = RegisterNode.SelectSingleNode("LoopPadre").InnerText;

                        //Registro Corriente
                        if (RegLoop == LoopId)
                        {
                            // At the root, the header of the first record read becomes the marker
                            // that separates occurrences.
                            if (LoopId.Trim().Length == 0 & LoopCount == 0)
                                RecordId = LineHeader;

                            // After the first pass, a line whose header equals RecordId starts a
                            // new occurrence of this loop, so it is pushed back and the loop
                            // closes. Other records of the same loop are appended to the current
                            // occurrence.
                            if (LineHeader != RecordId | LoopCount == 0)
                            {
                                foreach (XmlNode FieldDefinition in RegisterNode.SelectNodes("Campo"))
                                {
                                    string FieldName;
                                    string FieldData;

                                    FieldName = FieldDefinition.SelectSingleNode("Nombre").InnerText;
                                    FieldData = ExtractData(FieldDefinition, CurrLine, ref Position);
                                    Item = XMLDoc.CreateNode(System.Xml.XmlNodeType.Element, FieldName, "");
                                    Item.InnerText = FieldData;
                                    LoopData.AppendChild(Item);
                                }
                                LoopCount++;
                            }
                            else
                            {
                                ActualLine = CurrLine;
                                return LoopData;
                            }
                        }
                        else
                        {
                            //Registro Hijo
                            if (RegParent == LoopId)
                            {
                                // The child gets LineHeader as its marker and CurrLine as its
                                // buffer, so it processes this same line first. When it returns,
                                // CurrLine holds the line it could not place, or "".
                                XmlNode ChildLoop = HazLoop(RegLoop, ImportLayout, ref DataFile, XMLDoc, LineHeader, ref CurrLine);

                                if (CurrLine != "")
                                    ActualLine = CurrLine;

                                LoopData.AppendChild(ChildLoop);
                            }
                            else
                            {//Nodo Actual No pertenece a este loop, ni es hijo
                                //Guardar Registro Para Iniciar un Loop Nuevo
                                ActualLine = CurrLine;
                                return LoopData;
                            }
                        }

                        // Only the first Registro whose RegId matches handles the line, so the
                        // order of Registro entries in the layout matters.
                        break;
                    }
                }

            } while (DataFile.Peek() >= 0 | ActualLine != "");
            return LoopData;

        }

        internal string UserExitExport(string TransaccionId, string DllExterna, string DataSourceFileName)
        {
            try
            {
                string strErrorDesc = "";


                if (TransaccionId != "")
                {
                    Type tipo = Array.Find(Assembly.LoadFrom(DllExterna).GetExportedTypes(), t => t.GetMethod("UserExitExport") != null);
                    strErrorDesc = (string)tipo.GetMethod("UserExitExport").Invoke(Activator.CreateInstance(tipo), new object[] { TransaccionId, DataSourceFileName });
                }
                else
                {
                    _errorDesc = "No se puede encontrar el ID del Mapa en el Export Layout";
                    strErrorDesc = _errorDesc;
                }

                return strErrorDesc;
            }
            catch (Exception ex)
            {
                _errorDesc = ex.Message;
                return _errorDesc;
            }
        }

        /// <summary>
        /// Returns the trimmed text, or "" when the node is missing or on error, so callers test
        /// against "" and never null.
        /// </summary>
        private string GetTextNode(XmlNode XMLNode, string NodeName)
        {
            try
            {
                string TextNode = "";
                XmlNode Node = XMLNode.SelectSingleNode(NodeName.Trim());

                if (Node != null)
                {
                    TextNode = Node.InnerText.Trim();
                }

                return TextNode;
            }
            catch
            {
                return "";
            }
        }

    }
}
