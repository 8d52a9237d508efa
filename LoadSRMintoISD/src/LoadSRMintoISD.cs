/*
 * Copies the WORKPRODUCT element of an SRM XML file into an ISD XML file, replacing the ISD entry
 * whose NAME matches, or deletes such an entry when called with "-remove". Main chooses the action
 * from the argument count and falls back to the ISD path TekISWDMgr supplies. TekISWDMgr.cfgFile
 * is shared state that selects which file later calls read or change.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.IO;


public class LoadSRMintoISD
{
	public static void Main(string[] args)
	{
		if(args.Length == 2)
		{
			if(args[0]== "-remove")
			{
				RemoveWorkProduct(args[1]);
				return;
			}
			if(File.Exists(args[0])&& File.Exists(args[1]))
			{
				LoadISD(args[0],args[1]);
			}	
			else
			{	
				// Two arguments that are not both existing files may be one SRM path split at a
				// space, so they are rejoined and loaded into the default ISD.
				string path = args[0] +" "+ args[1];
				if(File.Exists(path))
				{
					LoadISD(path,TekISWDMgr.getISWDPath());
					return;	
				}

				DialogResult result = MessageBox.Show("Cannot install the SRM file you specified into the ISD file \n SRM:    "+ args[0] +"\n ISD:    "+args[1], "File not found.", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				if(result == DialogResult.Yes)
					Application.Exit();
			}
		}
		else if (args.Length == 1)
		{
			if(System.IO.File.Exists(args[0]))
			{
				LoadISD(args[0], TekISWDMgr.getISWDPath());
			}
				
			else
			{
				DialogResult result = MessageBox.Show("Cannot install the SRM file you specified into the ISD file \n SRM:    "+ args[0] +"\n ISD:    "+TekISWDMgr.getISWDPath(), "File not found.", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				if(result == DialogResult.Yes)
					Application.Exit();
			}
		}
		else
			PrintUsage();
	}

	public static void RemoveWorkProduct(string wpName)
	{
		string path = "/ZalrotorInstalledSoftwareDatabase/WORKPRODUCT[NAME=\""+wpName+"\"]";
		TekISWDMgr.removeElement(path);
	}
 
	public static void LoadISD(string SRMpath, string ISDPath)
	{
		TekISWDMgr.cfgFile = SRMpath;
			

		// Both reads must happen while cfgFile still points at the SRM file.
		string wpName = TekISWDMgr.GetValue("//ZalrotorSoftwareReleaseManifest//WORKPRODUCT//NAME");

		XmlNode SRMnode = TekISWDMgr.getNode("//ZalrotorSoftwareReleaseManifest//WORKPRODUCT");
		
		// From here TekISWDMgr calls act on the ISD file, using the SRM node read above.
		TekISWDMgr.cfgFile = ISDPath;

		// Selects the ISD WORKPRODUCT whose NAME child equals the manifest's name, so the same
		// work product is replaced rather than added.
		string ISDWorkProductPath = "/ZalrotorInstalledSoftwareDatabase/WORKPRODUCT[NAME=\""+wpName+"\"]";
		TekISWDMgr.replaceElement(ISDWorkProductPath,SRMnode);
	}

	public static void PrintUsage()
	{
		System.Console.WriteLine("Usage: LoadSRMintoISD.exe <SRM path> <ISD path>");
	}
	
}
