/*
 * Loads XML business documents for XPath lookups and converts source XML into flat text files
 * driven by XML layout definitions. Transaction loads one XML file and registers namespace
 * prefixes from a separate file. It wraps the header node in a DocumentHeader and exposes the
 * root's second child as the document body. Transform walks an "Archivo" layout of "Registro"
 * records with a shared cursor, recordcount. Each field value is resolved through the small
 * expression language in GetTextNode and formatted as fixed-width or delimited text before the
 * result is written. Variables captured by one record stay in variablelist for later records in
 * the same ToTxt call.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace SYRELIN.RosettaNet
{
    //---------------------
    // class Transaction
    //---------------------
    public class Transaction
    {
        //Objetos y variables
        private DocumentHeader _docheader;
        /// <summary>
        /// Loaded source document. Its NameTable backs the namespace manager built in addNS, so
        /// addNS can only run after Load.
        /// </summary>
        private XmlDocument _transaction;
        /// <summary>
        /// Body of the document, taken as the root's second child; it is null when loading failed.
        /// </summary>
        private XmlNode _documentinfo;
        /// <summary>
        /// Stays null when no namespace file is given or found, so XPath calls then run with no
        /// prefix mappings.
        /// </summary>
        private XmlNamespaceManager _namespace;
        private string _docid;
        private bool _valid;

        //Constructor
        public Transaction(string XMLFile, string NamespaceFile)
        {
            // A missing file throws nothing to the caller; the fields simply stay null.
            if (File.Exists(XMLFile)) {
                //El archivo existe, puede comenzar a trabajar...
                try {
                    //Carga el archivo XML del documento
                    _transaction = new XmlDocument();
                    // Malformed XML throws here and the catch below swallows it. Fields assigned
                    // before a failure keep their values and the rest stay null, so callers must
                    // check DocumentHeader or Document for null.
                    _transaction.Load(XMLFile);

                    //Carga el archivo con la configuración del Name Space
                    //para el manejo de Xpath
                    addNS(NamespaceFile);

                    //Obtener el nombre del document
                    _docid = _transaction.DocumentElement.Name;
                    //Revisa si el DocumentHeader esta en el nivel del xml o anidado
                    //en un DocumentElement (caso XPIP)
                    //Carga los nodos de la transacción
                    XmlNode _datanode = _transaction.DocumentElement.ChildNodes[0];
                    // The match is by suffix, so a prefixed "ns:DocumentHeader" first child also
                    // counts. Otherwise the root itself is passed to DocumentHeader.
                    if (!_datanode.Name.EndsWith("DocumentHeader")) {
                        _datanode = _transaction.DocumentElement;
                    }

                    _docheader = new DocumentHeader(_datanode, _namespace);
                    // The body is chosen by position in both layouts. With fewer than two children
                    // the XmlNodeList indexer yields null.
                    _documentinfo = _transaction.DocumentElement.ChildNodes[1];
                } catch {
                    //Si el archivo no existe o es inválido, marca que no
                    //tiene datos
                    _valid = false;
                }
            } else {
                //Si el archivo no existe o es inválido, marca que no
                //tiene datos
                _valid = false;
            }
        }

        // Propiedades
        public string DocumentId { get { return _docid; } }
        /// <summary>
        /// These return null for any part that was not loaded.
        /// </summary>
        public DocumentHeader DocumentHeader { get { return _docheader; } }
        public XmlNode Document { get { return _documentinfo; } }
        public XmlNamespaceManager NameSpace { get { return _namespace; } }

        // Métodos
        public string GetDocumentData(string XPath)
        {
            // Any failure gives an empty string: no match, a bad XPath, an undeclared prefix or an
            // unloaded body. An empty element and a missing one look the same to the caller.
            try {
                return _documentinfo.SelectSingleNode(XPath, _namespace).InnerText;
            } catch {
                return "";
            }
        }
        /// <summary>
        /// Returns null on no match or on failure, so callers can tell a missing node from an empty
        /// one.
        /// </summary>
        public XmlNode GetDocumentNode(string XPath)
        {
            try {
                return _documentinfo.SelectSingleNode(XPath, _namespace);
            } catch {
                return null;
            }
        }
        private void addNS(string NamespaceFile)
        {
            // An empty path or a missing file is skipped silently, leaving _namespace null.
            if (NamespaceFile != string.Empty  && File.Exists(NamespaceFile)) {
                _namespace = new XmlNamespaceManager(_transaction.NameTable);
                //Si existe el archivo con la configuración del
                //name space
                XmlDocument XMLNameSpace = new XmlDocument();
                XMLNameSpace.Load(NamespaceFile);
                // Each child of the root must carry "id" and "url" attributes. A missing one
                // throws, and the constructor's catch then abandons the rest of the load.
                foreach (XmlNode _node in XMLNameSpace.DocumentElement.ChildNodes) {
                    _namespace.AddNamespace(
                        _node.Attributes["id"].InnerText,
                        _node.Attributes["url"].InnerText
                        );
                }
            }
        }
    }

    //---------------------
    // class Transform
    //---------------------
    public class Transform
    {
        /// <summary>
        /// 0 before any call, 1 after a ToTxt run, and 2 after an exception or an invalid layout.
        /// </summary>
        private int _result;
        /// <summary>
        /// Set only for an invalid layout; exceptions leave it empty.
        /// </summary>
        private string _error;
        /// <summary>
        /// Rebuilt for each layout file in TransformToTxt and used by every XPath that runs against
        /// source data.
        /// </summary>
        private XmlNamespaceManager _namespace;
        /// <summary>
        /// Base folder for the layouts, Namespace.xml and the external tables used by
        /// EXTERNALTABLE.
        /// </summary>
        private string _mapfolder;
        /// <summary>
        /// Replacement for CRLF pairs inside values. A layout's ReplaceCrLf overrides it, and the
        /// override is never reset, so it carries into later layout files of this instance.
        /// </summary>
        private string remplace_crlf = "|@|";

        //Variables globales
        private List<string> variablelist;
        private XmlNode _nodedata;
        /// <summary>
        /// Cursor into the layout's Registro list, shared by TransformToTxt and ProcesaXML. Every
        /// ProcesaXML call must advance it or the outer while loop never ends.
        /// </summary>
        private int recordcount;


        //Métodos
        public void ToTxt(string XMLSource, string MapFolder, string TargetFileName)
        {
            try {
                _error = "";
                _result = 1;
                variablelist = new List<string>();

                _mapfolder = MapFolder;

                // When an ExpLy folder exists, every file in it is applied to the same source and
                // writes to its own DirExp/ArcExp, ignoring TargetFileName. Otherwise the single
                // ExpLy.xml is used. If neither exists nothing is written and _result stays 1.
                if (Directory.Exists(Path.Combine(_mapfolder, "ExpLy"))) {
                    //Vamos a procesar más de un archivo
                    string[] files = Directory.GetFiles(Path.Combine(_mapfolder, "ExpLy"));
                    foreach (string file in files) {
                        TransformToTxt(XMLSource, file, "");
                    }
                } else {
                    if (File.Exists(Path.Combine(_mapfolder, "ExpLy.xml"))) {
                        TransformToTxt(XMLSource, Path.Combine(_mapfolder, "ExpLy.xml"), TargetFileName);
                    }
                }
            } catch {
                // An exception in one layout stops the remaining layouts; files already written
                // stay on disk.
                _result = 2;
            }
        }

        // Propiedades
        public int Result
        {
            get { return _result; }
        }
        public string Error
        {
            get { return _error; }
        }

        //Métodos
        private void TransformToTxt(string XMLSource, string ExportLayoutFile, string TargetFileName)
        {
            XmlDocument XMLMap = new XmlDocument();
            StringBuilder stringbuffer = new StringBuilder();
            XmlDocument XMLOrigen = new XmlDocument();

            // Both the layout and the source are reloaded for each layout file.
            XMLMap.Load(ExportLayoutFile);
            XMLOrigen.Load(XMLSource);

            _namespace = new XmlNamespaceManager(XMLOrigen.NameTable);

            XmlDocument namespacedoc;
            if (File.Exists(Path.Combine(_mapfolder, "Namespace.xml"))) {
                namespacedoc = new XmlDocument();
                namespacedoc.Load(Path.Combine(_mapfolder, "Namespace.xml"));
                foreach (XmlNode _node in namespacedoc.DocumentElement.ChildNodes) {
                    _namespace.AddNamespace(_node.Attributes["id"].InnerText, _node.Attributes["url"].InnerText);
                }
            }

            // Selected from the document node, so "Archivo" must be the layout's root element.
            XmlNode XMLArchivo = XMLMap.SelectSingleNode("Archivo");

            if (XMLArchivo != null) {
                string s_preproceso = GetTextNode(XMLArchivo, "PreProceso");
                string s_postproceso = GetTextNode(XMLArchivo, "PostProceso");
                string ExportLayoutId = GetTextNode(XMLArchivo, "Id");
                string ExportDir = GetTextNode(XMLArchivo, "DirExp");
                string ExportFile = GetTextNode(XMLArchivo, "ArcExp");

                if (GetTextNode(XMLArchivo, "ReplaceCrLf") != "") remplace_crlf = GetTextNode(XMLArchivo, "ReplaceCrLf");

                // With no ArcExp, the name is a 14-digit local timestamp followed by ".txt".
                if (ExportFile == "") {
                    ExportFile = string.Format("{0}.txt", DateTime.Now.ToString("yyyyMMddHHmmss"));
                }

                XmlNodeList records = XMLArchivo.SelectNodes("Registro");

                _nodedata = XMLOrigen.DocumentElement;

                recordcount = 0;
                // Each ProcesaXML call consumes at least one record, so the loop ends once every
                // record has been used.
                while (recordcount < records.Count) {
                    stringbuffer.Append(ProcesaXML(records, _nodedata, ""));
                }

                // Empty output writes no file at all. An empty DirExp makes Path.Combine yield a
                // bare name relative to the working directory.
                if (stringbuffer.ToString() != "") {
                    //Si existe algún nombre de archivo destino externo
                    if (TargetFileName != "")
                        File.WriteAllText(TargetFileName, stringbuffer.ToString());
                    else
                        File.WriteAllText(Path.Combine(ExportDir, ExportFile), stringbuffer.ToString());
                }
            } else {
                _error = "No Es un Export Layout Válido";
                _result = 2;
            }
        }

        /// <summary>
        /// Resolves one layout expression against a node. Checks run in this order: a braced
        /// {VariableN}, then a function call, then a quoted literal, then an integer literal, and
        /// otherwise an XPath relative to XMLNode. Any exception yields "".
        /// </summary>
        private string GetTextNode(XmlNode XMLNode, string NodeName)
        {
            try {
                string retval = "";

                //Revisa si el valor es de variables
                if (NodeName.StartsWith("{") & NodeName.EndsWith("}")) {
                    string _name = NodeName.Substring(1, NodeName.Length - 2);
                    if (_name.ToUpper().StartsWith("VARIABLE")) {
                        // For "{Variable2}", _name is "Variable2", Substring(8) is "2" and slot
                        // variablelist[1] is read. An out-of-range index gives "" and a
                        // non-numeric suffix throws into the catch. Braced names not starting with
                        // VARIABLE fall through to the later checks.
                        int _index = Convert.ToInt32(_name.Substring(8));
                        if (_index > 0 && _index <= variablelist.Count) {
                            retval = variablelist[_index - 1];
                        }
                        return retval;
                    }
                }

                //Si el valor es de una función...
                if (NodeName.IndexOf("(") >= 0) {
                    // Function names are upper-cased, so they are case-insensitive.
                    string _function = NodeName.Substring(0, NodeName.IndexOf("(")).ToUpper();
                    int _init = NodeName.IndexOf("(") + 1;
                    int _end = NodeName.LastIndexOf(")");
                    // The text runs between the first "(" and the last ")". For example,
                    // "CONCAT(a, SUM(b,c))" gives "a, SUM(b,c)", which GetParam splits into "a"
                    // and "SUM(b,c)".
                    string _param = NodeName.Substring(_init, _end - _init);

                    List<string> _params = GetParam(_param);

                    double valor = 0;

                    if (_params.Count > 0) {
                        switch (_function) {
                            // IF(lhs, op, rhs, then, else): = and != compare text, and the other
                            // operators convert both sides to double. The operator itself is not
                            // resolved. For IF(Qty, >, 0, "Y", "N") with Qty 5, 5 > 0 gives result
                            // 1 and the quoted "Y" resolves to Y. An unknown operator gives "".
                            case "IF":
                                int result = 0;
                                if (_params[1] == "=") {
                                    result = (GetTextNode(XMLNode, _params[0]) == GetTextNode(XMLNode, _params[2]) ? 1 : 2);
                                } else if (_params[1] == "!=") {
                                    result = (GetTextNode(XMLNode, _params[0]) != GetTextNode(XMLNode, _params[2]) ? 1 : 2);
                                } else if (_params[1] == ">") {
                                    result = (Convert.ToDouble(GetTextNode(XMLNode, _params[0])) > Convert.ToDouble(GetTextNode(XMLNode, _params[2])) ? 1 : 2);
                                } else if (_params[1] == ">=") {
                                    result = (Convert.ToDouble(GetTextNode(XMLNode, _params[0])) >= Convert.ToDouble(GetTextNode(XMLNode, _params[2])) ? 1 : 2);
                                } else if (_params[1] == "<") {
                                    result = (Convert.ToDouble(GetTextNode(XMLNode, _params[0])) < Convert.ToDouble(GetTextNode(XMLNode, _params[2])) ? 1 : 2);
                                } else if (_params[1] == "<=") {
                                    result = (Convert.ToDouble(GetTextNode(XMLNode, _params[0])) <= Convert.ToDouble(GetTextNode(XMLNode, _params[2])) ? 1 : 2);
                                } else
                                    result = 0;
                                if (result == 0)
                                    retval = "";
                                else if (result == 1)
                                    retval = GetTextNode(XMLNode, _params[3]);
                                else if (result == 2)
                                    retval = GetTextNode(XMLNode, _params[4]);
                                break;
                            // Each parameter is resolved on its own, so literal text must be
                            // quoted.
                            case "CONCAT":
                                foreach (string _node in _params)
                                    retval += GetTextNode(XMLNode, _node);
                                break;
                            // SUBSTRING(text, start, len) uses a 1-based start; start and len are
                            // taken raw. "ABCDEF",2,3 gives "BCD". "ABCDEF",5,4 has 9 > 6 and
                            // gives Substring(4), "EF". A start past the end gives "", and a start
                            // of 0 throws into the outer catch.
                            case "SUBSTRING":
                                string _string1 = GetTextNode(XMLNode, _params[0]);
                                int _init1 = Convert.ToInt32(_params[1]);
                                int _len = Convert.ToInt32(_params[2]);

                                if (_init1 > _string1.Length)
                                    retval = "";
                                else if ((_init1 + _len) > _string1.Length)
                                    retval = _string1.Substring(_init1 - 1);
                                else
                                    retval = _string1.Substring(_init1 - 1, _len);
                                break;
                            // GETLAST(text, n): "12345",3 gives "345". Text no longer than n is
                            // returned whole but trimmed.
                            case "GETLAST":
                                try {
                                    string _string2 = GetTextNode(XMLNode, _params[0]);
                                    int _length = Convert.ToInt32(_params[1]);
                                    if (_string2.Length > _length)
                                        retval = _string2.Substring(_string2.Length - _length);
                                    else
                                        retval = _string2.Trim();
                                } catch {
                                    retval = "";
                                }
                                break;
                            // Returns the first parameter's raw text without resolving it; any
                            // further parameters are ignored.
                            case "STRING":
                                retval = _params[0];
                                break;
                            // EXTERNALTABLE(file, keyNode, valueNode, key) defaults to the
                            // resolved key itself. The first three arguments are also resolved, so
                            // they need quotes to act as plain text. A missing file, a missing
                            // match or any error leaves the default in place.
                            case "EXTERNALTABLE":
                                retval = GetTextNode(XMLNode, _params[3]);
                                try {
                                    if (File.Exists(Path.Combine(_mapfolder, GetTextNode(XMLNode, _params[0])))) {
                                        XmlDocument _doctemp = new XmlDocument();
                                        _doctemp.Load(Path.Combine(_mapfolder, GetTextNode(XMLNode, _params[0])));
                                        // The query reads
                                        // TablaExterna/Conversion[keyNode=key]/valueNode from a
                                        // file relative to _mapfolder. XPathLiteral quotes the key
                                        // so that apostrophes in it keep the expression valid.
                                        string _nodostring = "TablaExterna/Conversion[" + GetTextNode(XMLNode, _params[1]) + "="
                                            + XPathLiteral(GetTextNode(XMLNode, _params[3])) + "]/" + GetTextNode(XMLNode, _params[2]);

                                        XmlNode node = _doctemp.SelectSingleNode(_nodostring);
                                        if (node != null) retval = node.InnerText.Trim();
                                    }
                                } catch {
                                }

                                break;
                            // An empty or non-numeric operand throws and the whole call gives "".
                            // Parsing and ToString both follow the current culture, so the decimal
                            // separator in the output depends on it.
                            case "SUM":
                                valor = 0;
                                foreach (string _node in _params)
                                    valor += Convert.ToDouble(GetTextNode(XMLNode, _node));
                                retval = valor.ToString().Trim();
                                break;
                            // Subtracts every later operand from the first: RES(10,3,2) gives 5.
                            case "RES":
                                bool _first = true;
                                foreach (string _node in _params) {
                                    if (_first) {
                                        valor = Convert.ToDouble(GetTextNode(XMLNode, _node));
                                        _first = false;
                                    } else {
                                        valor -= Convert.ToDouble(GetTextNode(XMLNode, _node));
                                    }
                                }
                                retval = valor.ToString().Trim();
                                break;
                            // Multiplies all operands; a single operand is returned as its own
                            // value.
                            case "MUL":
                                _first = true;

                                foreach (string _node in _params) {
                                    if (_first) {
                                        valor = Convert.ToDouble(GetTextNode(XMLNode, _node));
                                        _first = false;
                                    } else {
                                        valor = valor * Convert.ToDouble(GetTextNode(XMLNode, _node));
                                    }
                                }
                                retval = valor.ToString().Trim();
                                break;
                            // Only the first two parameters are used; a zero divisor yields "0"
                            // instead of an error.
                            case "DIV":
                                double val1 = Convert.ToDouble(GetTextNode(XMLNode, _params[0]));
                                double val2 = Convert.ToDouble(GetTextNode(XMLNode, _params[1]));
                                if (val2 == 0) {
                                    valor = 0;
                                } else {
                                    valor = val1 / val2;
                                }
                                retval = valor.ToString().Trim();
                                break;
                            // An unrecognised function name gives an empty value.
                            default:
                                retval = "";
                                break;
                        }
                    }
                    return retval;
                } else if (NodeName.Trim().StartsWith("\"") && NodeName.Trim().EndsWith("\"")) {
                    // The text between the quotes is returned unresolved: "\"ABC\"" gives ABC.
                    return NodeName.Substring(1, NodeName.Length - 2);
                } else {
                    int _val;

                    // Plain integers are taken as literals rather than XPath, so numeric arguments
                    // such as IF's 0 work.
                    if (int.TryParse(NodeName, out _val)) {
                        return NodeName.Trim();
                    } else {
                        XmlNode node = XMLNode.SelectSingleNode(NodeName.Trim(), _namespace);
                        if (node != null) {
                            // Trimmed text with each CRLF pair replaced by remplace_crlf ("|@|" by
                            // default), so a multi-line value keeps its record on one line. Lone
                            // LF characters are left as they are.
                            return node.InnerText.Trim().Replace("\r\n", remplace_crlf);
                        } else {
                            return "";
                        }
                    }
                }
            } catch {
                // Layout mistakes therefore surface as blank fields, not exceptions.
                return "";
            }
        }

        /// <summary>
        /// XPath 1.0 string literals have no escapes. O'Neil goes into double quotes. A value with
        /// both quote kinds, a'b"c, becomes concat('a',"'",'b"c').
        /// </summary>
        private string XPathLiteral(string Value)
        {
            if (!Value.Contains("'")) return "'" + Value + "'";
            if (!Value.Contains("\"")) return "\"" + Value + "\"";
            return "concat('" + Value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Renders the block of layout records starting at recordcount against DataNode. A record
        /// with MapaNodo is a loop header. For each matching node, the cursor is reset to the
        /// header and the block is replayed: the header, then the following records with the same
        /// LoopID, then nested records whose LoopPadre names this loop, handled recursively.
        /// Afterwards the cursor sits past the block.
        /// </summary>
        private string ProcesaXML(XmlNodeList Registros, XmlNode DataNode, string LoopId)
        {
            // Start of this block; the loop below rewinds to it for every matched node.
            int _currecord = recordcount;
            try {
                StringBuilder stringbuffer = new StringBuilder();
                XmlNode _record = Registros[_currecord];

                string _loopid = GetTextNode(_record, "LoopID");

                bool nodeloop = false;

                if (GetTextNode(_record, "MapaNodo") != "") {
                    nodeloop = true;
                    // The MapaNodo XPath is relative to the current data node, so nested loops
                    // select within their parent's node.
                    XmlNodeList loopnodes = DataNode.SelectNodes(GetTextNode(_record, "MapaNodo"), _namespace);

                    // With no matches the cursor does not move; only the check below steps past
                    // the header.
                    foreach (XmlNode node in loopnodes) {
                        // Ciclo - procesamiento de los nodos Loop
                        recordcount = _currecord;
                        _record = Registros[recordcount];
                        stringbuffer.Append(ProcesaReg(node, _record));
                        recordcount++;
                        // At the last layout record this index is past the end and gives null;
                        // the whiles below test recordcount before they use it.
                        _record = Registros[recordcount];

                        // Ciclo que procesa los descendientes directos del loop
                        while (recordcount < Registros.Count && _record.SelectSingleNode("LoopID").InnerText == _loopid) {
                            stringbuffer.Append(ProcesaReg(node, _record));
                            recordcount++;
                            _record = Registros[recordcount];
                        }

                        // Ciclo que procesa los nodos descendientes del loop
                        while (recordcount < Registros.Count && _record.SelectSingleNode("LoopPadre").InnerText == _loopid) {
                            _record = Registros[recordcount];
                            stringbuffer.Append(ProcesaXML(Registros, node, ""));
                            // The recursion moved the cursor, so the record is reloaded before the
                            // next test.
                            _record = Registros[recordcount];
                        }
                    }
                } else {
                    // A plain record renders once against the current node and consumes exactly
                    // one layout record.
                    stringbuffer.Append(ProcesaReg(DataNode, _record));
                    recordcount++;
                }

                if (stringbuffer.ToString() == "") {
                    // Si no hay registros, y hay LoopMapNode, avanza un registro
                    if (nodeloop && recordcount == _currecord) recordcount++;
                }

                return stringbuffer.ToString();

            } catch {
                // A record that fails before the cursor moves, such as a MapaNodo with an
                // undeclared prefix, is consumed so that the callers' loops go on.
                if (recordcount == _currecord) recordcount++;
                return "";
            }
        }
        /// <summary>
        /// Renders one layout record against one data node: it stores variables, formats each
        /// Campo, then keeps the line or drops it.
        /// </summary>
        private string ProcesaReg(XmlNode ActualRecordData, XmlNode RecordDefinition)
        {
            try {
                StringBuilder stringbuffer = new StringBuilder();
                int minlongitud = 0;

                //Inicia asignación de variables a utilzar
                foreach (XmlNode _variable in RecordDefinition.SelectNodes("Variable")) {
                    int _indice;
                    if (int.TryParse(GetTextNode(_variable, "Indice"), out _indice))
                        AddVariable(_indice, GetTextNode(ActualRecordData, GetTextNode(_variable, "MapaNodo")));
                }

                foreach (XmlNode Field in RecordDefinition.SelectNodes("Campo")) {
                    string _dato = "";
                    int _formato;

                    // A missing or non-numeric Formato gives -1. No case then applies and
                    // FormatoDato also returns "".
                    if (!int.TryParse(GetTextNode(Field, "Formato"), out _formato))
                        _formato = -1;
                    string _defval = GetTextNode(Field, "Dato").Trim();
                    string _mapnode = GetTextNode(Field, "MapaNodo");

                    switch (_formato) {
                        case 0:// Fijo
                            _dato = _defval;
                            // Constant text counts toward minlongitud, so a line holding only
                            // constants counts as empty below.
                            minlongitud += _defval.Length;
                            break;

                        case 1://Variable largo fijo
                        case 2://variable separador
                            // MapaNodo goes through GetTextNode, so it may be any expression, not
                            // only an XPath. A failing NodoCalifica leaves the field blank but
                            // still formatted.
                            if (CalificaNodo(Field, ActualRecordData))
                                _dato = GetTextNode(ActualRecordData, _mapnode);
                            break;

                        case 3://Variable largo fijo Opcional
                            // Format 3 emits Dato, not source data: {CRLF}, {LF}, {TAB},
                            // {VariableN} or the literal itself. Any other braced keyword gives
                            // "".
                            if (CalificaNodo(Field, ActualRecordData)) {
                                if (_defval != "") {
                                    if (_defval.StartsWith("{") && _defval.EndsWith("}")) {
                                        string _keyword = _defval.Substring(1, _defval.Length - 2).ToUpper();
                                        switch (_keyword) {
                                            case "CRLF":
                                                _dato = "\r\n";
                                                break;
                                            case "LF":
                                                _dato = "\n";
                                                break;
                                            case "TAB":
                                                _dato = "\t";
                                                break;

                                            default:
                                                if (_keyword.StartsWith("VARIABLE")) {
                                                    int _indice;
                                                    if (int.TryParse(_keyword.Substring(8), out _indice)) {
                                                        if (_indice <= variablelist.Count & _indice > 0)
                                                            _dato = variablelist[_indice - 1];
                                                    }
                                                }
                                                break;
                                        }
                                    } else {
                                        _dato = _defval;
                                    }
                                } else {
                                    _dato = "";
                                }
                            }
                            break;
                    }

                    // Formateo del dato
                    stringbuffer.Append(FormatoDato(Field, _dato));
                }

                // Si el campo tiene un minimo de largo, lo pone.
                if (stringbuffer.ToString().Trim().Length > minlongitud)
                    stringbuffer.AppendLine();
                else {
                    // Revisar el UsoMinimo
                    int _longmin;
                    // UsoMinimo 0 drops the record and any other integer keeps it with a line
                    // break. Non-numeric text drops it, and a missing element throws into the
                    // catch, which also returns "".
                    if (int.TryParse(RecordDefinition.SelectSingleNode("UsoMinimo").InnerText, out _longmin)) {
                        if (_longmin == 0) // El registro tiene consideración 1.
                            stringbuffer = new StringBuilder();
                        else
                            stringbuffer.AppendLine(); // En otro caso, mantiene la info
                    } else {
                        stringbuffer = new StringBuilder();
                    }

                }

                return stringbuffer.ToString();

            } catch (Exception) {
                // Variables stored before a failure stay stored, although the record's text is
                // dropped.
                return "";
            }
        }
        /// <summary>
        /// A field qualifies unless a non-blank NodoCalifica resolves, after this field's own
        /// formatting, to whitespace only. For a fixed alphabetic field of length 5 with an empty
        /// qualifier value, FixLen gives five spaces, which trim to empty, so the field is left
        /// blank. Errors count as qualifying.
        /// </summary>
        private bool CalificaNodo(XmlNode Campo, XmlNode EDIXML)
        {
            bool _califica = true;

            try {
                XmlNode _campocalify = Campo.SelectSingleNode("NodoCalifica");
                if (_campocalify != null) {
                    if (_campocalify.InnerText.Trim().Length > 0) {
                        _califica = (FormatoDato(Campo, GetTextNode(EDIXML, _campocalify.InnerText.Trim())).Trim().Length > 0);
                    }
                }
            } catch {
                _califica = true;
            }

            return _califica;
        }
        private string FormatoDato(XmlNode FieldLy, string Value)
        {
            string retval = "";

            int _formato;
            // Every setting is re-read from the field on each call; missing numbers default to -1
            // or 0.
            if (!int.TryParse(GetTextNode(FieldLy, "Formato"), out _formato)) _formato = -1;

            int _tipo;
            if (!int.TryParse(GetTextNode(FieldLy, "Tipo"), out _tipo)) _tipo = -1;

            int _longitud;
            if (!int.TryParse(GetTextNode(FieldLy, "Longitud"), out _longitud)) _longitud = 0;

            bool _explicit = (GetTextNode(FieldLy, "SignoExplicito") == "1");
            bool _trail = (GetTextNode(FieldLy, "SignoPost") == "1");

            int _decimal;
            if (!int.TryParse(GetTextNode(FieldLy, "PosDecimal"), out _decimal)) _decimal = 0;

            bool _complete = (GetTextNode(FieldLy, "Complementa") == "1");
            bool _implicitpoint = (GetTextNode(FieldLy, "PuntoImplicito") == "1");
            bool _unocero = (GetTextNode(FieldLy, "UnCero") == "1");
            string _dato = GetTextNode(FieldLy, "Dato").Trim();
            string _mapnode = GetTextNode(FieldLy, "MapaNodo");
            bool _local = (GetTextNode(FieldLy, "JustificaIzquierda") == "1");
            string _delimitador = GetTextNode(FieldLy, "Delimitador");
            double _valor;

            // Non-numeric values format as 0 in the numeric branches. Parsing follows the current
            // culture.
            if (!double.TryParse(Value, out _valor)) _valor = 0;

            switch (_formato) {
                case 0: // Fijo
                    // Constant values are emitted as they are, with no padding or delimiter.
                    retval = Value;
                    break;

                case 1: // Largo fijo
                case 3: // Largo fijo opcional
                    // Text types are truncated or right-padded to Longitud; numbers go through
                    // FixNum. An unknown Tipo gives "".
                    switch (_tipo) {
                        case 0: // Alfabetico
                        case 1: // Mixto
                        case 3: // Espacios
                            retval = FixLen(Value, _longitud);
                            break;
                        case 2: // Numerico
                            retval = FixNum(_valor, _longitud, _decimal, _implicitpoint, _complete, _explicit, _trail, _local);
                            break;
                    }
                    break;

                case 2: // Separador
                    switch (_tipo) {
                        case 0: // Alfabetico
                        case 1: // Mixto
                        case 3: // Espacios
                            retval = Value.Trim();
                            break;
                        case 2: // Numerico
                            // A zero or non-numeric value gives "" unless UnCero is set, in which
                            // case it gives "0".
                            if (_valor == 0) {
                                if (_unocero) retval = "0";
                            } else {
                                retval = FixNum(_valor, _longitud, _decimal, _implicitpoint, _complete, _explicit, _trail, _local);
                            }
                            break;
                    }
                    // The delimiter is appended even to an empty value, so column positions stay
                    // aligned.
                    retval = retval + _delimitador;
                    break;
            }

            return retval;
        }
        /// <summary>
        /// "ABCDEF",4 gives "ABCD" and "AB",4 gives "AB" followed by two spaces. A length of 0
        /// gives "".
        /// </summary>
        private string FixLen(string Cadena, int Longitud)
        {
            string retval = "";
            if (Cadena.Length >= Longitud)
                retval = Cadena.Substring(0, Longitud);
            else
                retval = Cadena.PadRight(Longitud);
            return retval;
        }
        /// <summary>
        /// Worked case: -12.5 with width 8, 2 decimals, ImplicitPoint and Complete set gives
        /// "-12.50". Removing the sign gives "12.50", and removing the point gives "1250". The
        /// width drops to 7, zero-padding gives "0001250", and the sign makes "-0001250", filling
        /// width 8.
        /// </summary>
        private string FixNum(double Value, int Lenght, int Decimals, bool ImplicitPoint, bool Complete, bool ExplicitSign, bool TrailSign, bool LeftJustification)
        {
            string retval = "";

            if (Decimals > 0) {
                // The pattern has one zero per decimal; for example, 3 decimals gives "0.000",
                // rounded to three places.
                retval = Value.ToString("0." + new string('0', Decimals));
            } else {
                // Convert.ToInt32 rounds halves to even (2.5 gives 2, 3.5 gives 4) and throws
                // outside the int range.
                retval = Convert.ToInt32(Value).ToString();
            }

            //Averigua si es negativo
            bool isNegative = retval.StartsWith("-");
            if (isNegative) retval = retval.Substring(1);

            if (ImplicitPoint) retval = retval.Replace(".", "");

            // The sign takes one position from the width before zero-padding, and gives it back
            // before the final space-pad.
            if (ExplicitSign || isNegative) Lenght--;

            if (Lenght > 0 & Complete) retval = retval.PadLeft(Lenght, '0');

            // An explicit sign is '+' or '-', placed first or last according to TrailSign. Without
            // it, only negatives get a leading '-'.
            if (ExplicitSign) {
                if (TrailSign) {
                    if (isNegative) retval += "-"; else retval += "+";
                } else {
                    if (isNegative) retval = "-" + retval; else retval = "+" + retval;
                }
            } else {
                if (isNegative) retval = "-" + retval;
            }

            if (ExplicitSign || isNegative) Lenght++;
            // Space padding to the full width; left justification pads on the right. Longer values
            // are not truncated.
            if (Lenght > 0) {
                if (LeftJustification) retval = retval.PadRight(Lenght, ' ');
                else retval = retval.PadLeft(Lenght, ' ');
            }

            return retval;
        }

        /// <summary>
        /// Splits at commas outside parentheses: "a, SUM(b,c), x" gives "a", "SUM(b,c)" and "x".
        /// Quotes are not tracked, so a comma inside a quoted literal also splits it. Empty input
        /// gives one empty string.
        /// </summary>
        private List<string> GetParam(string Parametros)
        {
            List<string> retval = new List<string>();
            try {
                string parametro = "";
                int parentesis = 0;
                bool add = false;

                foreach (char c in Parametros) {
                    switch (c) {
                        case ',':
                            if (parentesis == 0) {
                                // The separating comma itself is dropped instead of being added to
                                // the next parameter.
                                add = true;
                            }
                            break;
                        case '(': parentesis++; break;
                        case ')': parentesis--; break;
                    }

                    if (add) {
                        retval.Add(parametro.Trim());
                        add = false;
                        parametro = "";
                    } else {
                        parametro += c;
                    }
                }
                // The last parameter is added after the loop, so a trailing comma yields a final
                // empty string.
                retval.Add(parametro.Trim());

                return retval;
            } catch (Exception) {
                return null;
            }

        }
        /// <summary>
        /// Grows the list with empty strings so that Index is 1-based. On an empty list,
        /// AddVariable(3,"X") gives "", "", "X". An existing slot is overwritten, and an index of 0
        /// or less is ignored.
        /// </summary>
        private void AddVariable(int Index, string Value)
        {
            if (Index > 0) {
                int i = variablelist.Count;
                while (i < Index) {
                    variablelist.Add("");
                    i++;
                }
                variablelist[Index - 1] = Value;
            }
        }
    }
}
