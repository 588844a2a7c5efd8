/*
 * Reads an XML config file, finds the nodes whose Page attribute names quarantine.aspx and that
 * carry a filterString parameter, and tries to upload each one as a filter definition to a remote
 * quarantine store reached through .NET Remoting. Main checks the arguments, loads the XML and
 * creates the remote proxy. It then hands every top-level node to processFEConfigNodes, which
 * walks the tree depth first. For each matching node, getQuarfilter turns the bracket-tagged
 * string into a nested QuarComplexFilter, calling getSimpleQuarfilter for leaf conditions and
 * itself for nested packs. The result is then written into a new definition on the store.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Xml;

using SelraNix.ML.QSS;

using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Services;
using System.Runtime.Remoting.Messaging;

namespace searchFolderUploadTool
{
	class FilterTool
	{
		/// <summary>
		/// Passed as the category of every Trace.WriteLine call, so this tool's lines can be told
		/// apart in the shared log.
		/// </summary>
		private const string TraceCategory = "MSec10_quarFilterTool";

		/// <summary>
		/// Builds a complex filter from a string such as "[filterPack junctionJType =
		/// OR][filter]...[/filter][/filterPack]"; nested packs become nested complex filters
		/// through recursion.
		/// </summary>
		private static QuarComplexFilter getQuarfilter(string filterStr)
		{
			QuarComplexFilter qcf;
			// "junctionJType =" is 15 characters long, so the junction text starts 15 past its
			// index and runs up to the next "]".
			int iPos1 = filterStr.IndexOf("junctionJType =");
			int iPos2 = filterStr.IndexOf("]", iPos1);

			string junctionJType = filterStr.Substring(iPos1 + 15, iPos2 - (iPos1 + 15)) ;

			// Only a trimmed, case-sensitive "OR" gives OR; any other junction text, including an
			// empty one, gives AND.
			if (junctionJType.Trim().Equals("OR"))
				qcf = new QuarComplexFilter(EXPRESSIONOPERATORS.OR);
			else
				qcf = new QuarComplexFilter(EXPRESSIONOPERATORS.AND);

			// The search starts at the "]" that closes the junction, so the pack's own opening tag
			// is not taken as a child.
			iPos2 = filterStr.IndexOf("[filter", iPos2);
			while (iPos2 != -1)
			{
				// The ten characters after the bracket tell a nested "[filterPack" from a plain
				// "[filter]".
				string subFilter = filterStr.Substring(iPos2 + 1, 10);
				if (subFilter.Equals("filterPack"))
				{
					//i inherited a packfilter..
					// Its end tag is the one that closes it, past those of the packs nested in it.
					int iEnd = filterStr.IndexOf("[/filterPack]", iPos2);
					int iInner = filterStr.IndexOf("[filterPack", iPos2 + 1);
					// Matches nesting by counting. If one inner pack opens before the first
					// closing tag, that tag belongs to the inner pack. iEnd then moves to the next
					// closing tag, and this repeats until no inner opening tag comes before iEnd.
					while (iInner != -1 && iEnd != -1 && iInner < iEnd)
					{
						iEnd = filterStr.IndexOf("[/filterPack]", iEnd + 1);
						iInner = filterStr.IndexOf("[filterPack", iInner + 1);
					}
					// The substring stops before "[/filterPack]" and still starts with the pack's
					// own tag, so the recursive call finds that pack's junctionJType first.
					string subFilterStr = filterStr.Substring(iPos2, iEnd - iPos2);
					qcf.addCondition(getQuarfilter(subFilterStr));
					// Jumping to the closing tag makes the next search start after the pack.
					iPos2 = iEnd;

				}
				else
				{
					// The condition text runs from "[filter" up to, but not including, its
					// "[/filter]".
					string subFilterStr = filterStr.Substring(iPos2, filterStr.IndexOf("[/filter]", iPos2) - iPos2);
					qcf.addCondition(getSimpleQuarfilter(subFilterStr));
				}
				// A closing "[/filter..." tag has a slash after the bracket, so this search only
				// finds opening tags.
				iPos2 = filterStr.IndexOf("[filter", iPos2 + 1);

			}
			return qcf;

		}
		/// <summary>
		/// Pulls the field, operator and value out of their tags. The offsets 7, 10 and 7 are the
		/// lengths of "[field]", "[operator]" and "[value]".
		/// </summary>
		private static QuarSimpleFilter getSimpleQuarfilter(string filterStr)
		{
			int iPos1 = filterStr.IndexOf("[field]");
			int iPos2 = filterStr.IndexOf("[/field]", iPos1);
			string fieldName = filterStr.Substring(iPos1 + 7, iPos2 - (iPos1 + 7));
			iPos1 = filterStr.IndexOf("[operator]");
			iPos2 = filterStr.IndexOf("[/operator]", iPos1);
			string fieldOperator = filterStr.Substring(iPos1 + 10, iPos2 - (iPos1 + 10));
			iPos1 = filterStr.IndexOf("[value]");
			iPos2 = filterStr.IndexOf("[/value]", iPos1);
			string fieldValue = filterStr.Substring(iPos1 + 7, iPos2 - (iPos1 + 7));
			FILTEROPERATORS fe;
			// Operator names are compared exactly, with no trimming and no case folding.
			// "contains" and any name not listed both map to LIKE.
			if (fieldOperator.Equals("equals"))
				fe = FILTEROPERATORS.EQUAL;
			else if (fieldOperator.Equals("less"))
				fe = FILTEROPERATORS.LESS_THAN;
			else if (fieldOperator.Equals("lessequal"))
				fe = FILTEROPERATORS.LESS_THAN_EQUAL;
			else if (fieldOperator.Equals("greater"))
				fe = FILTEROPERATORS.GREATER_THAN;
			else if (fieldOperator.Equals("greaterequal"))
				fe = FILTEROPERATORS.GREATER_THAN_EQUAL;
			else if (fieldOperator.Equals("contains"))
				fe = FILTEROPERATORS.LIKE;
			else if (fieldOperator.Equals("unique"))
				fe = FILTEROPERATORS.NOT_UNIQUE_TO_QUERY;
			else
				fe = FILTEROPERATORS.LIKE;

			return new QuarSimpleFilter(fieldName, fe, fieldValue);
		}

		/// <summary>
		/// Returns true only when the node's Page attribute contains quarantine.aspx, its first
		/// child is Params, and that Params has a filterString child. The name falls back to
		/// "Unnamed".
		/// </summary>
		private static bool isFilterNode(System.Xml.XmlNode xn, out string filterString, out string filterName)
		{
			filterString = "";
			filterName = "";

			//Check if root level node of FEConfig Node
			//node attributes should have name=<filterName></filterName> and page=quarantine.aspx
			if (xn.Attributes != null && xn.Attributes["Page"] != null && xn.Attributes["Page"].Value.IndexOf("quarantine.aspx") != -1)
			{
				//get Name of node for new filter def name
				if (xn.Attributes["Name"] != null)
					filterName = xn.Attributes["Name"].Value;
				else
					filterName = "Unnamed";

				if (xn.HasChildNodes)
				{
					// Only the first child is checked, so a Params element in any later position
					// is not seen.
					if (xn.FirstChild.Name.Equals("Params") && xn.FirstChild.HasChildNodes)
					{
						foreach (XmlNode xparamNode in xn.FirstChild.ChildNodes)
						{
							// filterString should be in a params child
							if (xparamNode.Name.Equals("filterString"))
							{
								filterString = xparamNode.InnerText;
								return true;
							}
						}
					}
				}
			}

			return false;

		}

		/// <summary>
		/// A matching node is converted and uploaded, and its children are not visited. Any other
		/// node, including a quarantine.aspx node without a filterString, is searched recursively.
		/// </summary>
		private static void processFEConfigNodes(System.Xml.XmlNode xn, IQuarantineStore serverClass)
		{
			string filterString = "";
			string filterName = "";
			//searchFolderCheck
			if (isFilterNode(xn, out filterString, out filterName))
			{
				Trace.WriteLine("Found user search node with name of :: " + filterName + ", and filterString :: " + filterString, TraceCategory);
				Trace.WriteLine("Converting string filter to QuarcomplexFilter....", TraceCategory);
				// Parsing sits outside the try below, so a malformed filter string goes up to
				// Main's handler and stops the whole run instead of skipping one folder.
				QuarComplexFilter quarFilter = getQuarfilter(filterString);
				Trace.WriteLine("Converted.", TraceCategory);

				//connect to qss
				try
				{
					Trace.WriteLine("Initialising filterDef...", TraceCategory);
					IQuarFilterManager qrfm = serverClass.getQuarFilterManager();
					IQuarFilterDef qdef = null;
					// The manager fills qdef through the ref parameter; the filter must be saved
					// into it before the display name and defaults are set.
					qrfm.createFilterDef(ref qdef);
					Trace.WriteLine("fdef ok.", TraceCategory);

					//convert qcf to fdef
					Trace.WriteLine("Saving complex filter to fdef.", TraceCategory);
					quarFilter.SaveToFilterDef(qdef);
					Trace.WriteLine("Saved.", TraceCategory);

					//do further things like enable purging and rss
					Trace.WriteLine("Setting filter name and default purging settings to fdef", TraceCategory);
					qdef.FilterDisplayName = filterName;
					qdef.AutoPurgeEnabled = false;
					Trace.WriteLine("fdef name and purging defauilts set.", TraceCategory);

					Trace.WriteLine("Setting RSS defaults...", TraceCategory);
					qdef.RssFeedUpdateInterval = 10;
					qdef.RssFeedMaxItems = 100;
					qdef.RssFeedEnabled = false;
					qdef.RssPrivacyGuidEnabled = true;
					qdef.RssPrivacyGuid = System.Guid.NewGuid().ToString().Replace("{","").Replace("}","");

					//save fdef to qss
					Trace.WriteLine("Saving fdef to QSS.", TraceCategory);
					QSSRESULT saved = qrfm.saveFilterDef(qdef);
					// A store that could not write the definition fails the folder like an error.
					if (saved != QSSRESULT.S_OK)
						throw new Exception("The filter definition was not saved :: " + saved);

					Console.WriteLine("Successfully converted folder :: " + qdef.FilterDisplayName);
					Trace.WriteLine("FDEF to QSS Completed.", TraceCategory);
				}
				catch (Exception re)
				{
					// Any failure in this block lands here, including a rejected save, and the
					// walk then goes on with the next node.
					Console.WriteLine("Failed to communicate with QSS using specified remote URL");
					Trace.WriteLine("Failed to communicate with QSS using specified remote URL :: " + re.Message, TraceCategory);
				}
			}
			else
			{
				if (xn.HasChildNodes)
				{
					foreach (XmlNode xkid in xn.ChildNodes)
						processFEConfigNodes(xkid, serverClass);
				}
			}

		}

		[STAThread]
		static void Main(string[] args)
		{
			// Existing listeners are removed so trace output goes only to the directory listener
			// in the working directory.
			Trace.Listeners.Clear();
			Trace.Listeners.Add( new LANDETRO.Common.DirectoryListener( Directory.GetCurrentDirectory() ) );
			Trace.AutoFlush = true;
			Trace.WriteLine("Filter upload tool started.", TraceCategory);

			// At least two arguments are needed: the remote store URI, then the config path. Any
			// further arguments are ignored.
			if (args != null && args.Length > 1)
			{
				string remoteQssUri = args[0];
				string feConfigFilePath = args[1];

				Trace.WriteLine("Uploading Northwind MailSecurity 9 search folders to Northwind MailSecurity 10.", TraceCategory);

				Trace.WriteLine("Loading version 9 data....", TraceCategory);
				Trace.WriteLine(feConfigFilePath, TraceCategory);
				if (File.Exists(feConfigFilePath))
				{
					Trace.WriteLine("FEConfig file exists.", TraceCategory);
					//open xml file using xmldocument
					bool bFeConfigLoaded = false;
					try
					{
						XmlDocument fxml = new XmlDocument();
						// With no resolver, external entities and DTDs referenced by the file are
						// not fetched while it loads.
						fxml.XmlResolver = null;
						fxml.Load( feConfigFilePath );
						bFeConfigLoaded = true;

						//attempt to communicate with server
						Trace.WriteLine("Connecting to Northwind Mailsecurity10 Attendant service...", TraceCategory);
						Trace.WriteLine(remoteQssUri, TraceCategory);
						IQuarantineStore serverClass;
						Type classType = typeof(IQuarantineStore);
						// Remoting's GetObject only builds a proxy, so a store that cannot be
						// reached first shows up when a node is processed.
						serverClass = (IQuarantineStore)Activator.GetObject(classType, remoteQssUri);
						Trace.WriteLine("Connected.", TraceCategory);

						//if connected, then proceed to filter conversion time
						Trace.WriteLine("Processing XML...", TraceCategory);
						// Top-level children include the root element as well as any declaration
						// or comment nodes; the non-matching ones simply have no children to
						// search.
						foreach (System.Xml.XmlNode xn in fxml.ChildNodes)
						{
							processFEConfigNodes(xn, serverClass);
						}
						Trace.WriteLine("Processing complete.", TraceCategory);
						Console.WriteLine("Process complete.");
					}
					catch (Exception ee)
					{
						// bFeConfigLoaded tells a load failure apart from a failure after the file was
						// parsed, so each gets its own message.
						if (!bFeConfigLoaded)
						{
							Trace.WriteLine("Error Loading XML object from specified feconfig file. Error :: " + ee.Message, TraceCategory);
							Console.WriteLine("Stopping process, specified feconfig file is malformed.");
						}
						else
						{
							Trace.WriteLine("Stopping process, general error occured while processing filters. Error :: " + ee.Message, TraceCategory);
							Console.WriteLine("Stopping process, general error occured while processing filters.");
						}
					}
				}
				else
				{
					Trace.WriteLine("Stopping process, specified feconfig file does not exist.", TraceCategory);
					Console.WriteLine("Stopping process, specified feconfig file does not exist.");
				}

			}
			else
			{

				Trace.WriteLine("Error in parameters. Usage :: searchFolderUploadTool <remoteQSS_URI> <feconfigPATH>", TraceCategory);
				Console.WriteLine("Error in parameters. Usage :: searchFolderUploadTool <remoteQSS_URI> <feconfigPATH>");

			}
			//finalize stuff
			Trace.Flush();
			// Flush and Close run on every path, including the bad-argument and missing-file
			// branches.
			Trace.Close();
		}
	}

}
