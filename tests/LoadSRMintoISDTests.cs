/*
 * Runs LoadSRMintoISD.Main against manifests and databases written to a temporary folder or to the
 * default ISD, then lists the installed products to check the result. Because TekISWDMgr.cfgFile
 * is static and a run can leave it naming another file, the constructor resets it. Dispose writes
 * back the default ISD's original text and deletes the folder, so each test starts from the same
 * files.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Xunit;

public class LoadSRMintoISDTests : IDisposable
{
	const string strEmptyISD = "<ZalrotorInstalledSoftwareDatabase />";
	static string strTwoProductISD = "<ZalrotorInstalledSoftwareDatabase>" + WorkProduct("Scope Driver", "1.0") + WorkProduct("Probe Tool", "3") + "</ZalrotorInstalledSoftwareDatabase>";
	string m_strDir = Path.Combine(Path.GetTempPath(), "LoadSRMintoISDTests");
	/// <summary>
	/// xUnit builds a new instance for each test, so this reads the default ISD before that test
	/// can overwrite it, and Dispose restores exactly this text.
	/// </summary>
	string m_strDefaultISD = File.ReadAllText(TekISWDMgr.getISWDPath());

	public LoadSRMintoISDTests()
	{
		Directory.CreateDirectory(m_strDir);
		// Each run of the program starts with cfgFile at the default ISD.
		TekISWDMgr.cfgFile = TekISWDMgr.getISWDPath();
	}

	public void Dispose()
	{
		File.WriteAllText(TekISWDMgr.getISWDPath(), m_strDefaultISD);
		Directory.Delete(m_strDir, true);
	}

	string Write(string strName, string strXml)
	{
		string strPath = Path.Combine(m_strDir, strName);
		File.WriteAllText(strPath, strXml);
		return strPath;
	}

	static string WorkProduct(string strName, string strVersion)
	{
		return "<WORKPRODUCT><NAME>" + strName + "</NAME><VERSION>" + strVersion + "</VERSION></WORKPRODUCT>";
	}

	static string SRM(string strName, string strVersion)
	{
		return "<ZalrotorSoftwareReleaseManifest>" + WorkProduct(strName, strVersion) + "</ZalrotorSoftwareReleaseManifest>";
	}

	/// <summary>
	/// Lists name, space, version and a semicolon per product in document order, e.g. "Scope Driver
	/// 2.1;Probe Tool 3;", so order changes are caught too.
	/// </summary>
	static string Installed(string strISD)
	{
		XmlDocument doc = new XmlDocument();
		doc.Load(strISD);
		string strInstalled = "";
		foreach(XmlNode node in doc.SelectNodes("/ZalrotorInstalledSoftwareDatabase/WORKPRODUCT"))
			strInstalled += node["NAME"].InnerText + " " + node["VERSION"].InnerText + ";";
		return strInstalled;
	}

	[Fact]
	public void InstallReplacesProductOfThatNameAndKeepsOthers()
	{
		string strISD = Write("isd.xml", strTwoProductISD);
		LoadSRMintoISD.Main(new string[] { Write("srm.xml", SRM("Scope Driver", "2.1")), strISD });
		// The new version takes the old product's place, ahead of the one that was kept.
		Assert.Equal("Scope Driver 2.1;Probe Tool 3;", Installed(strISD));
	}

	[Fact]
	public void InstallIntoDefaultISDAddsAbsentProduct()
	{
		File.WriteAllText(TekISWDMgr.getISWDPath(), strEmptyISD);
		LoadSRMintoISD.Main(new string[] { Write("srm.xml", SRM("Scope Driver", "2.1")) });
		Assert.Equal("Scope Driver 2.1;", Installed(TekISWDMgr.getISWDPath()));
	}

	[Fact]
	public void SRMPathSplitAtItsSpaceIsJoinedAndInstalledIntoDefaultISD()
	{
		File.WriteAllText(TekISWDMgr.getISWDPath(), strEmptyISD);
		string strSRM = Write("release manifest.xml", SRM("Scope Driver", "2.1"));
		// Splitting at the space gives Main two arguments; the expected result shows it joins them
		// back into one SRM path and uses the default ISD.
		LoadSRMintoISD.Main(strSRM.Split(' '));
		Assert.Equal("Scope Driver 2.1;", Installed(TekISWDMgr.getISWDPath()));
	}

	[Fact]
	public void RemoveDeletesThatProductFromDefaultISDOnly()
	{
		File.WriteAllText(TekISWDMgr.getISWDPath(), strTwoProductISD);
		LoadSRMintoISD.Main(new string[] { "-remove", "Scope Driver" });
		Assert.Equal("Probe Tool 3;", Installed(TekISWDMgr.getISWDPath()));

		string strBefore = File.ReadAllText(TekISWDMgr.getISWDPath());
		// Removing a product that is no longer there must leave the file text unchanged, since
		// nothing is saved when no element matches.
		LoadSRMintoISD.Main(new string[] { "-remove", "Scope Driver" });
		Assert.Equal(strBefore, File.ReadAllText(TekISWDMgr.getISWDPath()));
	}

	[Fact]
	public void MissingSRMShowsFileNotFound()
	{
		Ui.Run("", delegate
		{
			string strTitle = null;
			// The missing manifest is expected to be reported in a message box titled "File not
			// found." rather than as an exception.
			Ui.OnNextDialog(delegate(Form message) { strTitle = message.Text; message.Close(); });
			LoadSRMintoISD.Main(new string[] { Path.Combine(m_strDir, "none.xml") });
			Assert.Equal("File not found.", strTitle);
		});
	}

	[Fact]
	public void NoArgumentsPrintsUsage()
	{
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try
		{
			LoadSRMintoISD.Main(new string[0]);
		}
		finally
		{
			// Restored in finally so that a throw from Main cannot leave later tests writing into
			// the StringWriter.
			Console.SetOut(console);
		}
		Assert.Equal("Usage: LoadSRMintoISD.exe <SRM path> <ISD path>" + Environment.NewLine, output.ToString());
	}
}
