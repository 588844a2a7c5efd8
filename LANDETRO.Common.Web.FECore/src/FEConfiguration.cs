/*
 * Loads an XML page tree from the file named by the XMLPath app setting, maps a split request path
 * to a page file and its tree node, and edits and saves that tree. The constructor loads the file
 * twice. One copy has every isDynamic placeholder replaced by nodes generated through reflection
 * and serves lookups; the other stays as it is on disk and is the only one edited and written back
 * by SaveConfigFile. ParseTree must run before ParsedPath and ParsedNode are read, and it records
 * the matched node in both copies so editableNode can send edits of the parsed node to the saved
 * copy.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.IO;
using System.Web;
using System.Reflection;

namespace LANDETRO.Common.Web.FECore
{
	/// <summary>
	/// FEConfig is a class to load and adjust the configuration for FE10
	/// </summary>
	public class FEConfiguration
	{
		// Constants
		private const String _cat = "FE10Configuration";

		/// <summary>
		/// get dynamic childnodes
		/// </summary>
		private System.Xml.XmlNodeList getDynamicNodeList(System.Xml.XmlNode xn) {
			// Returns null when the node is not dynamic, when loading or invoking fails, or when
			// the loaded method leaves the document empty. In those cases any exception is traced
			// and swallowed by the catch below.
			try{
				if(xn.Attributes["isDynamic"] != null && xn.Attributes["isDynamic"].Value.Equals("true")) {
					String loadAssembly = "";
					String loadClass = "";
					String loadMethod = "";

					if(xn.Attributes["LoadingAssembly"] != null) {
						loadAssembly = xn.Attributes["LoadingAssembly"].Value;
					}
					if(xn.Attributes["LoadingClass"] != null) {
						loadClass = xn.Attributes["LoadingClass"].Value;
					}
					if(xn.Attributes["LoadingMethod"] != null) {
						loadMethod = xn.Attributes["LoadingMethod"].Value;
					}

					XmlDocument retDoc = new XmlDocument();
					XmlNodeList retNodeList;

					// The assembly file name is resolved under the application's bin folder, so
					// this needs a live HttpContext; without one the access throws and the catch
					// returns null.
					string path = HttpContext.Current.Request.MapPath("~/bin/" + loadAssembly);
					Trace.WriteLine("Trying to load ::" + path, _cat);
					Assembly asm = Assembly.LoadFile(  path );
					Trace.WriteLine("Assembly loaded.", _cat);

					if(asm != null) {
						// The class needs a public parameterless constructor, and GetMethod
						// without binding flags finds only public methods; an unknown class or
						// method name throws here and ends in the catch.
						Type type = asm.GetType(loadClass);
						MethodInfo meth = type.GetMethod(loadMethod);
						Object objClassInstance = Activator.CreateInstance(type);
						Trace.WriteLine("Trying to check xn's childnodes " + xn.InnerXml, _cat);
						//check for childnodes
						if(xn.ChildNodes.Count > 0) {
							Trace.WriteLine("XN has childnodes " + xn.ChildNodes.Count, _cat);

							// The invoked method receives the empty result document first, then
							// the InnerText of each child of the dynamic node's first child, in
							// order. For a first child holding <a>1</a><b>x</b> the array is
							// {retDoc, "1", "x"}, so the method must take an XmlDocument and two
							// strings.
							Object[] OArray=new Object[xn.ChildNodes[0].ChildNodes.Count + 1];
							OArray[0] = retDoc;
							int indx = 1;
							foreach(XmlNode mxn in xn.ChildNodes[0]) {
								Trace.WriteLine("Adding extra parameter " + indx, _cat);
								OArray[indx] = mxn.InnerText;
								indx++;
							}
							Trace.WriteLine("Invoking method...", _cat);
							meth.Invoke(objClassInstance, OArray);
							Trace.WriteLine("Method invoked", _cat);
						}
						else {
							Object[] OArray= {retDoc};
							Trace.WriteLine("Invoking method...", _cat);
							meth.Invoke(objClassInstance, OArray);
							Trace.WriteLine("Method invoked", _cat);
						}
					}
					else {
						return null;
					}

					// The generated nodes are the child list of whatever node the called method
					// put first into the document; the wrapper itself is not returned.
					XmlNode retXMLNode = retDoc.ChildNodes[0];

					retNodeList = retXMLNode.ChildNodes;
					Trace.WriteLine("Returning on the fly generated nodelist of node count ::" + retNodeList.Count, _cat);
					return retNodeList;
				}
				else {
					return null;
				}
			}
			catch(Exception ex) {
				Trace.WriteLine("Error " + ex.Message, _cat);
				return null;
			}
		}

		/// <summary>
		/// process node
		/// </summary>
		private XmlNode processNode(XmlNode mxn) {

			// New elements and attributes must be created by the tree's own document so they can
			// be inserted into it.
			XmlDocument doc = mxn.OwnerDocument;

            //Loop through each xn in the node, taking the next one first because xn may be removed
			XmlNode nextXn;
			for(XmlNode xn = mxn.FirstChild; xn != null; xn = nextXn) {
				nextXn = xn.NextSibling;
				//look for attributes or null attributes
                    if (xn.Attributes != null && xn.Attributes["isDynamic"] != null && xn.Attributes["isDynamic"].Value.Equals("true"))
                    {
                        Trace.WriteLine("Found dynamic node", _cat);
                        //get on the fly generated nodes and copy attributes and childnodes
                        XmlNodeList dynamicNodeList = getDynamicNodeList(xn);
                        // When the loader returns null the placeholder stays in the tree
                        // unchanged.
                        if (dynamicNodeList != null)
                        {
                            Trace.WriteLine("Received node list of item count " + dynamicNodeList.Count, _cat);
                            foreach (XmlNode dynamicLoopNode in dynamicNodeList)
                            {
                                try
                                {
                                    // Each generated node becomes an element named Node with the
                                    // same attributes and a Params child holding its inner XML,
                                    // whatever its own element name was.
                                    XmlElement newNode = doc.CreateElement("Node");
                                    Trace.WriteLine("Element created, looping in attributes", _cat);
                                    if (dynamicLoopNode.Attributes != null && dynamicLoopNode.Attributes.Count > 0)
                                    {
                                        foreach (XmlAttribute xa in dynamicLoopNode.Attributes)
                                        {
                                            XmlAttribute rxa = doc.CreateAttribute(xa.Name);
                                            rxa.Value = xa.Value;
                                            newNode.Attributes.Append(rxa);
                                        }
                                    }
                                    Trace.WriteLine("Attributes created, copying inner XML", _cat);
                                    if (dynamicLoopNode.ChildNodes != null)
                                    {
                                        XmlElement parame = doc.CreateElement("Params");
                                        parame.InnerXml = dynamicLoopNode.InnerXml;
                                        newNode.AppendChild(parame);
                                    }
                                    Trace.WriteLine("Inserting element", _cat);
                                    // Inserting before the placeholder keeps the generated nodes
                                    // in list order, and since they sit before nextXn the loop
                                    // neither revisits nor recurses into them.
                                    mxn.InsertBefore(newNode, xn);
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one generated node skips only that node.
                                    Trace.WriteLine("Error adding child ::" + ex.Message, _cat);
                                }
                            }
                            Trace.WriteLine("Removing dynamic node xn", _cat);
                            // The placeholder is removed only after all inserts, because each
                            // insert uses it as the reference point.
                            mxn.RemoveChild(xn);
                        }
                    }
                    //recursively loop till there are no more childnodes
                    else if (xn.HasChildNodes)
                    {
                        // Children of a dynamic node are read as arguments, not expanded, because
                        // the else branch is the only one that descends.
                        processNode(xn);
                    }
            }
			return mxn;
		}

		/// <summary>
		/// DynamicXMLLoader - helper function to process nodes
		/// </summary>
		/// <param name="doc"></param>
		private void dynamicXMLLoader(ref XmlDocument doc) {
			// The root element, wherever a declaration or comments put it among the document's
			// children.
			if(doc.DocumentElement != null) {
				processNode(doc.DocumentElement); 
			}
		}

		/// <summary>
		/// Builds an XPath string literal for a value
		/// </summary>
		private static String xpathLiteral(String value) {
			// A null value becomes the empty literal ''.
			if(value == null) value = "";
			// XPath 1.0 has no escape inside literals, so the value is wrapped in whichever quote
			// it lacks.
			if(value.IndexOf('\'') == -1) return "'" + value + "'";
			if(value.IndexOf('"') == -1) return "\"" + value + "\"";
			// With both quote kinds present, a'b"c becomes concat('a',"'",'b"c').
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}
		
		// Attributes
		private String xslGlobal = "FEConfiguration/Global";
		/// <summary>
		/// Together with xslGlobal, the element paths ParseTree starts from: pages under Global are
		/// found by file name alone, pages under Nodes by following folder Path attributes.
		/// </summary>
		private String xslNodes = "FEConfiguration/Nodes";
		/// <summary>
		/// Copy with dynamic nodes expanded, used for lookups and never saved.
		/// </summary>
		private XmlDocument xdConfig = null;
		/// <summary>
		/// Copy as loaded from disk; additions, removals and saves work on this one.
		/// </summary>
		private XmlDocument originalXdConfig = null;
		/// <summary>
		/// Stays empty until a page is resolved, and ParsedPath treats empty as not parsed.
		/// </summary>
		private String _parsedpath = "";
		private XmlNode _parsednode = null;
		/// <summary>
		/// The parsed node's counterpart in originalXdConfig, or null when the page exists only
		/// among generated nodes.
		/// </summary>
		private XmlNode _cloneParsednode = null;

		// Constructor
		public FEConfiguration()
		{
			// The path is mapped through the request when it contains '~' or '/' and a request is
			// active; otherwise it is loaded as given.
			String strCfg = System.Configuration.ConfigurationSettings.AppSettings["XMLPath"];
			
			if(strCfg.IndexOfAny("~/".ToCharArray()) != -1 && HttpContext.Current != null) {
				strCfg = HttpContext.Current.Request.MapPath(strCfg);
			}
			
			Trace.WriteLine("Loading XML doc: " + strCfg, _cat);
			xdConfig = new XmlDocument();
			xdConfig.Load(strCfg);
			
			// A second, independent load keeps an unexpanded copy, since the expansion below
			// rewrites xdConfig in place.
			originalXdConfig = new XmlDocument();
			originalXdConfig.Load(strCfg);

			//Load dynamic content
			Trace.WriteLine("Calling function", _cat);
			dynamicXMLLoader(ref xdConfig);
			Trace.WriteLine("Returning from called function", _cat);

			Trace.WriteLine("Loaded ok", _cat);
		}
		
		// Methods
		internal bool ParseTree(string[] parts, string AppPath, string PagesPath)
		{
			// A page listed under Global is taken first: its path comes from the Global entry and
			// its node from walking the folder parts under Nodes. Otherwise the folder walk must
			// end at a child Node with a matching Page, or the last folder node itself must carry
			// that Page. Returns false when the needed lookup finds nothing.
			Trace.WriteLine("Parsing started", _cat);

			// Init
			XmlAttribute mainTreeNode = null;
			XmlNode parsedTreeNode = null;
			XmlAttribute cloneMainTreeNode = null;
			XmlNode cloneParsedTreeNode = null;
			String xpath = xslGlobal;
			// For parts {"a","b","page.aspx"} this gives
			// FEConfiguration/Global/Node/@Page[.='page.aspx'].
			xpath += "/Node/@Page[.=" + xpathLiteral(parts[parts.Length - 1]) + "]";
			mainTreeNode = (XmlAttribute)xdConfig.SelectSingleNode(xpath);
			cloneMainTreeNode = (XmlAttribute)originalXdConfig.SelectSingleNode(xpath);

			if(mainTreeNode != null) {
				Trace.WriteLine("Global page located", _cat);
				XmlAttribute AtrSubfolder = mainTreeNode.OwnerElement.Attributes["Subfolder"];
				if(AtrSubfolder != null) {
					// With AppPath "/app", PagesPath "Pages", Subfolder "sub" and Page "page.aspx"
					// this gives /app/Pages/sub/page.aspx.
					_parsedpath = AppPath + "/" + PagesPath + "/" + AtrSubfolder.Value + "/" + mainTreeNode.Value;
				}
				else {
					_parsedpath = AppPath + "/" + PagesPath + "/" + mainTreeNode.Value;
				}
			}

			xpath = xslNodes;
			
			String newxpath = "";
			// For {"a","b","page.aspx"} the loop builds Nodes/Node[@Path='a/']/Node[@Path='b/'];
			// without a global match xpath then adds /Node/@Page[.='page.aspx'] while newxpath
			// adds only /@Page[.='page.aspx'].
			for(int i = 0; i < parts.Length; i++) {
				if(i != parts.Length - 1) {
					// An empty part, as from a doubled or trailing slash, matches a Node whose
					// Path is empty rather than '/'.
					if(parts[i] == "") {
						xpath += "/Node[@Path='']";
					}
					else {
						xpath += "/Node[@Path=" + xpathLiteral(parts[i] + "/") + "]";
					}
				}
				else {
					// With a global match the page step is left off, so xpath selects the last
					// folder node itself.
					if(mainTreeNode == null) {
						newxpath = xpath;
						xpath += "/Node/@Page[.=" + xpathLiteral(parts[i]) + "]";
						newxpath += "/@Page[.=" + xpathLiteral(parts[i]) + "]";
					}
				}
			}

			if(mainTreeNode != null) {
				// For a single part the xpath is just FEConfiguration/Nodes, so a top-level global
				// page gets that element as its node.
				parsedTreeNode = xdConfig.SelectSingleNode(xpath);
				cloneParsedTreeNode = originalXdConfig.SelectSingleNode(xpath);

				if(parsedTreeNode != null) {
					_parsednode = parsedTreeNode;
					_cloneParsednode = cloneParsedTreeNode;
				}
				else {
					Trace.WriteLine("Error: Tree not found for global page", _cat);
					return false;
				}
			}
			else {
				mainTreeNode = (XmlAttribute)xdConfig.SelectSingleNode(xpath);
				// The clone lookups use the same XPath on the unexpanded tree. A page that exists
				// only in generated nodes gives a null clone, and it has no counterpart there.
				cloneMainTreeNode = (XmlAttribute)originalXdConfig.SelectSingleNode(xpath);
				if(mainTreeNode == null) {
					// Falls back to a folder node whose own Page attribute matches the last part.
					Trace.WriteLine("Try local root page", _cat);
					mainTreeNode = (XmlAttribute)xdConfig.SelectSingleNode(newxpath);
					cloneMainTreeNode = (XmlAttribute)originalXdConfig.SelectSingleNode(newxpath);
					if(mainTreeNode == null) {
						Trace.WriteLine("Error: Requested page was not found in the tree", _cat);
						return false;
					}
				}

				XmlAttribute AtrSubfolder = mainTreeNode.OwnerElement.Attributes["Subfolder"];
				if(AtrSubfolder != null) {
					_parsedpath = AppPath + "/" + PagesPath + "/" + AtrSubfolder.Value + "/" + mainTreeNode.Value;
				}
				else {
					_parsedpath = AppPath + "/" + PagesPath + "/" + mainTreeNode.Value;
				}

				// The node is the element owning the matched Page attribute.
				_parsednode = mainTreeNode.OwnerElement;
				_cloneParsednode = (cloneMainTreeNode != null) ? cloneMainTreeNode.OwnerElement : null;
			}

			Trace.WriteLine("Parsing completed. Parsed path: " + _parsedpath, _cat);
			return true;
		}
		
		// Properties
		public String ParsedPath
		{
			get
			{
				if(_parsedpath != "") return _parsedpath;
				else throw new ApplicationException("Path not parsed");
			}
		}

		public XmlNode ParsedNode
		{
			get
			{
				if(_parsednode != null) return _parsednode;
				else throw new ApplicationException("Tree not parsed");
			}
		}

		/// <summary>
		/// Adds a Node under the user nodes host in the unexpanded tree, keeping the host's
		/// children ordered by Name, and saves the file at once. Returns null without changes when
		/// there is no host.
		/// </summary>
		public XmlNode AddUserNode(string Image, string Page, string Name, string Subfolder, string ParamsXml, string ContextMenuName)
		{
			Trace.WriteLine("Appending node: " + Name + ", page:" + Page, _cat);

			// The leading "//" searches the whole unexpanded document, not only under the parsed
			// node, and the first host it finds wins.
			XmlNode parentNode = originalXdConfig.SelectSingleNode("//Node[@UserNodesHost='true']");
			if(parentNode == null) {
				Trace.WriteLine("Warning: User nodes host node was not found", _cat);
				return null;
			}

			int highestID = 0;
			XmlNode foundNode = null;
			foreach(XmlNode node in parentNode.ChildNodes) {
				// Comments and text among the user nodes have no attributes.
				if(node != null && node.Attributes != null) {
					XmlAttribute atrPage = node.Attributes["Page"];
					if(atrPage != null) {
						String nodeName = "";
						XmlAttribute atrName = node.Attributes["Name"];
						if(atrName != null) {
							nodeName = atrName.Value;
						}
						// Only the first child whose Name sorts after the new Name is kept; when
						// none does, foundNode stays null and InsertBefore appends at the end.
						if((String.Compare(Name, nodeName) < 0) && foundNode == null) {
							foundNode = node;
						}
                        
						// Matches children whose Page starts with the new Page, ignoring case, and
						// continues with a number. With Page "Doc" and existing "Doc3" and "doc7",
						// highestID ends as 8 in either order. Non-numeric suffixes make int.Parse
						// throw and are skipped.
						if(atrPage.Value.Length > Page.Length && atrPage.Value.Substring(0, Page.Length).ToLower() == Page.ToLower()) {
							try {
								int i = int.Parse(atrPage.Value.Substring(Page.Length));
								if(i >= highestID)
									highestID = i + 1;
							}
							catch {
							}
						}
					}
				}
			}

			Trace.WriteLine("New ID to be appended as path info: " + highestID, _cat);

			XmlElement newNode = originalXdConfig.CreateElement("Node");

			XmlAttribute ImageAttr = originalXdConfig.CreateAttribute("Image");
			XmlAttribute PageAttr = originalXdConfig.CreateAttribute("Page");
			XmlAttribute NameAttr = originalXdConfig.CreateAttribute("Name");
			XmlAttribute SubfolderAttr = originalXdConfig.CreateAttribute("Subfolder");
			XmlAttribute ContextMenuNameAttr = originalXdConfig.CreateAttribute("ContextMenuName");
			XmlElement parms = originalXdConfig.CreateElement("Params");
			
			ImageAttr.Value = Image;
			PageAttr.Value = Page;
			NameAttr.Value = Name;
			SubfolderAttr.Value = Subfolder;
			ContextMenuNameAttr.Value = ContextMenuName;
			// ParamsXml must be well-formed XML content, or this throws before anything is
			// inserted.
			parms.InnerXml = ParamsXml;
			
			newNode.Attributes.Append(ImageAttr);
			newNode.Attributes.Append(NameAttr);
			newNode.Attributes.Append(SubfolderAttr);
			newNode.Attributes.Append(PageAttr);
			newNode.Attributes.Append(ContextMenuNameAttr);
			
			newNode.AppendChild(parms);

			XmlNode retNode = parentNode.InsertBefore(newNode, foundNode);

			Trace.WriteLine("Node added, page: " + Page + highestID, _cat);

			SaveConfigFile();
			return retNode;
		}

		/// <summary>
		/// Depth-first search for a child whose Name equals pageTitle and whose Page equals
		/// pageFileName, compared case-sensitively. The break leaves the loop over a list that was
		/// just changed, so at most one match is removed from each list of siblings, while other
		/// branches are still searched.
		/// </summary>
		private void deleteNodeFromParsedNode(XmlNode node, string pageTitle, string pageFileName)
		{
			foreach(XmlNode subnode in node) {
				if(subnode.Attributes != null && subnode.Attributes["Name"] != null && subnode.Attributes["Page"] != null) {
					Trace.WriteLine("Comparing " + pageTitle + " with " + subnode.Attributes["Name"].Value + " and " + pageFileName + " with " + subnode.Attributes["Page"].Value + ".", _cat);
				}
				
				if(subnode.Attributes != null && subnode.Attributes["Name"] != null && subnode.Attributes["Name"].Value.Equals(pageTitle) && subnode.Attributes["Page"] != null && subnode.Attributes["Page"].Value.Equals(pageFileName)) {
					Trace.WriteLine("Node to delete found. deleting it.", _cat);
					node.RemoveChild(subnode);
					break;
				}
				else if(subnode.HasChildNodes) {
					deleteNodeFromParsedNode(subnode, pageTitle, pageFileName);
				}
			}
			return;
		}

		public void RemoveUserNode(string pageTitle, string pageFileName)
		{
			Trace.WriteLine("Deleting node from node input where pageTitle is " + pageTitle + " and page file name is " + pageFileName, _cat);
			// The document's top-level children include the root element, so recursion reaches
			// every node of the unexpanded tree; generated nodes are not found here.
			foreach(XmlNode xn in originalXdConfig) {
				deleteNodeFromParsedNode(xn, pageTitle, pageFileName);
			}
			SaveConfigFile();
			return;
		}

		/// <summary>
		/// The parsed node's counterpart in the unexpanded tree, where edits are saved from
		/// </summary>
		private XmlNode editableNode(XmlNode node)
		{
			// Any other node is returned as is, and the parsed node maps to _cloneParsednode,
			// which may be null.
			return (node == _parsednode) ? _cloneParsednode : node;
		}

		public XmlNode MoveNodeUp(XmlNode node, bool save)
		{
			Trace.WriteLine("Moving node up", _cat);
			node = editableNode(node);
			XmlNode prevNode = node.PreviousSibling;

			if(prevNode == null) {
				Trace.WriteLine("Already first node", _cat);
				return node;
			}

			// Inserting a node already in the tree first removes it from its place, so this swaps
			// it with its previous sibling and returns it.
			XmlNode retnode = node.ParentNode.InsertBefore(node, prevNode);
			Trace.WriteLine("Node moved", _cat);

			// Without save the change stays only in memory until a later SaveConfigFile call.
			if(save) {
				SaveConfigFile();
			}

			return retnode;
		}

		public XmlNode MoveNodeDown(XmlNode node, bool save)
		{
			Trace.WriteLine("Moving node down", _cat);
			node = editableNode(node);
			XmlNode nextNode = node.NextSibling;

			if(nextNode == null) {
				Trace.WriteLine("Already last node", _cat);
				return node;
			}

			// Reinserting after the next sibling swaps the two.
			XmlNode retnode = node.ParentNode.InsertAfter(node, nextNode);
			Trace.WriteLine("Node moved", _cat);

			if(save) {
				SaveConfigFile();
			}

			return retnode;
		}

		public XmlNode MoveNodeTop(XmlNode node, bool save)
		{
			Trace.WriteLine("Moving node top", _cat);
			node = editableNode(node);

			if(node.PreviousSibling == null) {
				Trace.WriteLine("Already first node", _cat);
				return node;
			}

			// The first child may be a comment or text node; the node goes before it either way.
			XmlNode retnode = node.ParentNode.InsertBefore(node, node.ParentNode.FirstChild);
			Trace.WriteLine("Node moved", _cat);

			if(save) {
				SaveConfigFile();
			}

			return retnode;
		}

		public XmlNode MoveNodeBottom(XmlNode node, bool save)
		{
			Trace.WriteLine("Moving node bottom", _cat);
			node = editableNode(node);

			if(node.NextSibling == null) {
				Trace.WriteLine("Already last node", _cat);
				return node;
			}
			// The last child may be a comment or text node; the node goes after it either way.
			XmlNode retnode = node.ParentNode.InsertAfter(node, node.ParentNode.LastChild);
			Trace.WriteLine("Node moved", _cat);

			if(save) {
				SaveConfigFile();
			}

			return retnode;
		}

		public bool SaveConfigFile()
		{
			try {
				// Resolves the path the same way as the constructor and writes only
				// originalXdConfig, so generated nodes never reach the file.
				String strCfg = System.Configuration.ConfigurationSettings.AppSettings["XMLPath"];
				
				if(strCfg.IndexOfAny("~/".ToCharArray()) != -1 && HttpContext.Current != null) {
					strCfg = HttpContext.Current.Request.MapPath(strCfg);
				}
				
				Trace.WriteLine("Saving XML doc: " + strCfg, _cat);
				originalXdConfig.Save(strCfg);
				Trace.WriteLine("Saved ok", _cat);
			}
			catch(Exception ex) {
				Trace.WriteLine("Error: Cannot save config file: " + ex.Message, _cat);
				return false;
			}
			return true;
		}
	}
}
