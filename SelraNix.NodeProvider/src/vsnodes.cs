/*
 * Builds an XML document of nodes for the configured virus-scan plugins, one per plugin, in
 * plugin-index order. EnumVSRules reads the plugin list from a remote configuration service and
 * orders the entries by PLUGININDEX. It then reads each plugin's own rule for its display name.
 * The names and rule ids come back as two parallel lists. generateNodes looks up each rule id in
 * three fixed tables for the image, page and engine label, and concatenates the Node elements
 * before parsing them into xd. Errors are only traced.
 */
using System;
using System.Xml;
using System.Diagnostics;
using System.Web;
using System.Collections;
using System.IO;
using System.Xml.Schema;


using SelraNix.ML.CS;

namespace SelraNix.NodeProvider 
{

	public class VSNodes
	{
		/// <summary>
		/// Maps plugin rule URI to PLUGINNAME. It is rebuilt on each EnumVSRules call.
		/// </summary>
		private Hashtable pluginNames;

		public VSNodes()
		{
		}

		/// <summary>
		/// On return, vse[i] is the display name and vseID[i] the rule URI of the i-th plugin by
		/// index. serverClass is not read here.
		/// </summary>
		private void EnumVSRules(ConfigurationService m_cs, RemotingHelper serverClass,out ArrayList vse, out ArrayList vseID)
		{
			Trace.WriteLine("Enumerating VSE rules...","vsnodes");
			vse = new ArrayList();
			vseID = new ArrayList();

			IRule pluginRule    = m_cs.Read("Rule://vse_plugins/plugins");
			IRuleValueList plugins = pluginRule.GetValueEx("VSE_PLUGIN");

			int ruleCount = plugins.Count;

			Trace.WriteLine("VSE rules has item count of ::" + plugins.Count.ToString(),"vsnodes");
			
			pluginNames = new Hashtable();
			
			string pluginURI;
			string pluginName = "";
			int pluginIndex;

			ArrayList engineList = new ArrayList();
						
			for (int i = 0; i < plugins.Count; i++)
			{
				pluginURI = plugins.GetValue("PLUGINRULEID", i).ToString();			
				pluginName = Convert.ToString(plugins.GetValue("PLUGINNAME",i));				
				// A duplicate plugin URI makes Hashtable.Add throw ArgumentException, which aborts
				// the whole generation through the caller's catch.
				pluginNames.Add(pluginURI,pluginName);				
				pluginIndex = Convert.ToInt32(plugins.GetValue("PLUGININDEX",i));

				// Entries are sorted as strings; the index is padded with zeros so that it orders
				// as a number: "0000000002;..." sorts before "0000000010;...".
				engineList.Add(pluginIndex.ToString("D10") + ";" + pluginURI);
			}

			// The plugin list has been read.
			pluginRule.Close();

			engineList.Sort();

			IRule pluginSettings;			
			for (int i = 0; i < engineList.Count; i++)
			{
				// Only the text between the first and second ';' is used. A URI that itself
				// contains ';' would be cut short there.
				pluginSettings = m_cs.Read(engineList[i].ToString().Split(';')[1]);
				string vseName = pluginSettings.GetValue("DISPLAYNAME").ToString();
					
				vse.Add(vseName);
				vseID.Add(engineList[i].ToString().Split(';')[1]);
				
				pluginSettings.Close();
			}	
		}

		public void generateNodes(ref XmlDocument xd,string radControls,string remotingURI, string remotingUtil)
		{
			try
			{
				Trace.WriteLine("Starting invoked method...","vsnodes");

				// The three tables share the same rule-id keys. An id missing from them indexes to
				// null, which concatenates as an empty string, so that node gets Image="" and
				// Page="".
				Hashtable ImageListURLList = new Hashtable();
				ImageListURLList.Add("Rule://virusscan/AVG","Tree_av_avg.gif");
				ImageListURLList.Add("Rule://virusscan/KASPERSKY","tree_av_kaspersky.gif");
				ImageListURLList.Add("Rule://virusscan/avx","tree_av_bitdefender.gif");
				ImageListURLList.Add("Rule://virusscan/McAfee","tree_av_mcafee.gif");
				ImageListURLList.Add("Rule://virusscan/<Virus Scan>","tree_av_norman.gif");


				Hashtable pageList = new Hashtable();
				pageList.Add("Rule://virusscan/AVG","virusscan.aspx?engine=AVG");
				pageList.Add("Rule://virusscan/KASPERSKY","virusscan.aspx?engine=KASPERSKY");
				pageList.Add("Rule://virusscan/avx","virusscan.aspx?engine=avx");
				pageList.Add("Rule://virusscan/McAfee","virusscan.aspx?engine=McAfee");
				pageList.Add("Rule://virusscan/<Virus Scan>","virusscan.aspx?engine=virusscan");

				Hashtable VSEngineForDisplay = new Hashtable();
				VSEngineForDisplay.Add("Rule://virusscan/AVG","AVG");
				VSEngineForDisplay.Add("Rule://virusscan/KASPERSKY","Kaspersky");
				VSEngineForDisplay.Add("Rule://virusscan/avx","BitDefender");
				VSEngineForDisplay.Add("Rule://virusscan/McAfee","McAfee");
				VSEngineForDisplay.Add("Rule://virusscan/<Virus Scan>","Norman Virus Control");
				
				Trace.WriteLine("Connecting to remote CS on " + remotingUtil,"vsnodes");				
									
				ConfigurationService cs 	  = (ConfigurationService)Activator.GetObject(typeof(ConfigurationService),remotingURI);
				RemotingHelper serverClass = (RemotingHelper)Activator.GetObject(typeof(RemotingHelper),remotingUtil);
				
				Trace.WriteLine("ServerClasses created ok.","vsnodes");
						
				ArrayList vse = new ArrayList(); ArrayList vseID = new ArrayList();
				
				// The out parameters replace the lists created just above.
				EnumVSRules(cs, serverClass, out vse, out vseID);

				string xmlList = "<nodesCollection>";				

				Trace.WriteLine("VSE has " + vseID.Count.ToString() + " engines.","vsnodes");						

				for(int i = 0; i < vse.Count;i++)
				{
					Trace.WriteLine("Generating node for ID :: "+ vseID[i].ToString(),"vsnodes");
					
					xmlList += "<Node Path=\"\" Image=\"" + ImageListURLList[vseID[i].ToString()] + "\" Subfolder=\"MailSecurity\" Page=\"" + pageList[vseID[i].ToString()] + "\" Name=\"" + vse[i].ToString() + "\">" +
								"<Params><VSEngine>" + VSEngineForDisplay[vseID[i].ToString()] +  "</VSEngine><ScanEngineID>" + HttpUtility.HtmlEncode(vseID[i].ToString()) + "</ScanEngineID><RadControls>" + radControls + "</RadControls><RemotingURI>" + remotingURI + "</RemotingURI><RemotingUtil>" + remotingUtil + "</RemotingUtil></Params></Node>";
				}
				
				xmlList += "</nodesCollection>";
					
				xd.LoadXml(xmlList);

				// ChildNodes[0] is the nodesCollection root, because the string has no XML
				// declaration.
				Trace.WriteLine("XD has childnode count of :: " + xd.ChildNodes[0].ChildNodes.Count.ToString(),"vsnodes");			
			}
			catch(Exception e)
			{
				// The exception is only traced. The caller gets no signal beyond xd's contents.
				Trace.WriteLine("Error :: " + e.Message,"vsnodes");
			}
		}
	}
}
