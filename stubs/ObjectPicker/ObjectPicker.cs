// Stand-in for CubicOrange.Net.DsObjectPickerWrapper, the wrapper of the Windows directory object
// picker dialog: a dialog listing the users and groups of the directory (the domain's, under
// LDAP://, and this machine's, under WinNT://) as the System.DirectoryServices stand-in reads
// them, several of which can be picked.
using System;
using System.Collections;
using System.DirectoryServices;
using System.Drawing;
using System.Windows.Forms;

namespace CubicOrange.Net.DsObjectPickerWrapper
{
	public class ADObject
	{
		public string Name;
		public string ClassName;
		/// <summary>
		/// The object's ADsPath, for example LDAP://CN=Ann,CN=Users,DC=corp,DC=example.
		/// </summary>
		public string UPN;
	}

	public class ObjectPickerWrapper
	{
		/// <summary>
		/// The objects picked, or null when the dialog is cancelled.
		/// </summary>
		public ADObject[] ShowObjectPicker(IntPtr parentHandle)
		{
			ArrayList found = new ArrayList();
			foreach(string root in new string[] { "LDAP://", "WinNT://" })
			{
				try
				{
					Collect(new DirectoryEntry(root), found);
				}
				catch(Exception)
				{
				}
			}

			using(Form dialog = new Form())
			{
				ListView list = new ListView();
				list.View = View.Details;
				list.FullRowSelect = true;
				list.Columns.Add("Name", 200, HorizontalAlignment.Left);
				list.Columns.Add("Class", 60, HorizontalAlignment.Left);
				list.Columns.Add("In Folder", 220, HorizontalAlignment.Left);
				list.SetBounds(8, 8, 500, 260);
				foreach(ADObject o in found)
				{
					ListViewItem li = list.Items.Add(o.Name);
					li.SubItems.Add(o.ClassName);
					li.SubItems.Add(o.UPN);
					li.Tag = o;
				}
				Button ok = new Button();
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				ok.SetBounds(352, 276, 75, 23);
				Button cancel = new Button();
				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;
				cancel.SetBounds(433, 276, 75, 23);
				dialog.Text = "Select Users or Groups";
				dialog.ClientSize = new Size(516, 307);
				dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
				dialog.StartPosition = FormStartPosition.CenterParent;
				dialog.Controls.AddRange(new Control[] { list, ok, cancel });
				dialog.AcceptButton = ok;
				dialog.CancelButton = cancel;
				if(dialog.ShowDialog(Control.FromHandle(parentHandle)) != DialogResult.OK)
					return null;
				ArrayList picked = new ArrayList();
				foreach(ListViewItem li in list.SelectedItems)
					picked.Add(li.Tag);
				return (ADObject[])picked.ToArray(typeof(ADObject));
			}
		}

		/// <summary>
		/// The users and groups at and below the entry.
		/// </summary>
		private static void Collect(DirectoryEntry entry, ArrayList found)
		{
			string schema = entry.SchemaClassName.ToLower();
			if(schema == "user" || schema == "group")
			{
				ADObject o = new ADObject();
				o.Name = entry.Name.StartsWith("CN=") ? entry.Name.Substring(3) : entry.Name;
				o.ClassName = schema;
				o.UPN = entry.Path;
				found.Add(o);
			}
			foreach(DirectoryEntry child in entry.Children)
				Collect(child, found);
		}
	}
}
