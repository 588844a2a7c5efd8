/*
 * Builds an XML document of navigation nodes, one per quarantine filter held by a remote
 * quarantine store, for a caller-supplied XmlDocument. generateNodes opens a remoting proxy and
 * asks its filter manager for two things: the filter definitions keyed by id and the ordered id
 * list. It walks the ids in order and uses isDefaultFilter to drop the built-in ones. Each
 * remaining filter becomes a Node element that carries the page, stylesheet and remoting values
 * passed in. Any failure is only traced, so the caller sees whatever xd held.
 */
using System;
using System.Xml;
using System.Diagnostics;
using System.Collections;
using System.Web;

using SelraNix.ML.QSS;

namespace SelraNix.NodeProvider 
{

	public class QSSSearchFolders
	{
		/// <summary>
		/// Remoting proxy for the quarantine store. generateNodes replaces it on every call and it
		/// stays set afterwards.
		/// </summary>
		public IQuarantineStore QSSserverClass;

		public QSSSearchFolders()
		{
		}

        /// <summary>
        /// Ids of the four built-in filters, which return true and get no node. Any other id,
        /// including null, returns false.
        /// </summary>
        private bool isDefaultFilter(string filterId)
        {
            switch (filterId)
            {
                case "allitems":
                    return true;
                case "today":
                    return true;
                case "thisweek":
                    return true;
                case "yesterday":
                    return true;
                default:  // other filters
                    return false;
            }
        }

		public void generateNodes(ref XmlDocument xd,string qssRemotingURI, string editFilter, string lstylesheet, string stylesheet, string ConfigURI)
		{
			try
			{
				Trace.WriteLine("Starting invoked method...","qsssearchfolders");
					
				Trace.WriteLine("Connecting to remote QSS on " + qssRemotingURI,"qsssearchfolders");
				
				// connect to the remotingURI to get the objects
				System.Type typeObj = typeof(SelraNix.ML.QSS.IQuarantineStore);
				// Activator.GetObject only creates a proxy. An unreachable URI first fails at
				// getQuarFilterManager and lands in the catch.
				QSSserverClass = (IQuarantineStore)Activator.GetObject(typeObj,qssRemotingURI);
				Trace.WriteLine("QSSserverClass created ok.","qsssearchfolders");
				
				Trace.WriteLine("Enumerating folders from QSS..","qsssearchfolders");
				IQuarFilterManager qss_filterM = QSSserverClass.getQuarFilterManager();
		
				Hashtable qss_filterDefList;
				qss_filterM.getFilterDefList(out qss_filterDefList);		

				ArrayList qss_filterIdList = null;
				qss_filterM.getFilterIdList(out qss_filterIdList);


				string xmlList = "<filterCollection>";

				// If either list is null, the result is just an empty filterCollection root.
				if(qss_filterIdList != null && qss_filterDefList != null)
				{

					for(int i=0; i < (qss_filterIdList.Count); i++)
					{
						// Ids with no matching definition are skipped. Node order follows the id
						// list, not the Hashtable.
						if(qss_filterDefList[qss_filterIdList[i]] != null)
						{
                            SelraNix.ML.QSS.IQuarFilterDef  quarFilterDef = (SelraNix.ML.QSS.IQuarFilterDef)qss_filterDefList[qss_filterIdList[i]];                        

                            if (!isDefaultFilter(quarFilterDef.FilterId))
                            {
                                // The display name is encoded twice, so "A&B" becomes
                                // "A&amp;amp;B" and reads "A&amp;B" after parsing. The other
                                // values are inserted unencoded and must already be valid XML
                                // text, or LoadXml throws.
                                xmlList += "<Node Image=\"tree_quarantine_folders.gif\" Name=\"" + HttpUtility.HtmlEncode(HttpUtility.HtmlEncode(quarFilterDef.FilterDisplayName)) + "\" Subfolder=\"MailSecurity\" Page=\"quarantine.aspx?folderID=" + quarFilterDef.FilterId + "\" ContextMenuName=\"\">" +
                                    "\t\t<editFilter>" + editFilter + "</editFilter>" +
                                    "\t\t<lstylesheet>" + lstylesheet + "</lstylesheet>" +
                                    "\t\t<stylesheet>" + stylesheet + "</stylesheet>" +
                                    "\t   \t\t<RemotingURI>" + qssRemotingURI + "</RemotingURI>" +
                                    "     \t<ConfigURI>" + ConfigURI + "</ConfigURI>" +
                                    "</Node>";
                            }
						}
					}

				}

				xmlList += "</filterCollection>";

					
				xd.LoadXml(xmlList);

				Trace.WriteLine("XD has childnode count of :: " + xd.ChildNodes[0].ChildNodes.Count.ToString(),"qsssearchfolders");			
			}
			catch(Exception e)
			{
				// The error is not rethrown, so a failed call returns normally.
				Trace.WriteLine("Error :: " + e.Message,"qsssearchfolders");
			}
		}

	}
}
