using System;
using System.Windows.Forms;
using CalnoNia;
using RENRILIO.Data.Sql;
using SimphonyUtilities.Settings;

namespace DbProcs
{
	/// <summary>
	/// Opens the "default" database, finds the enterprise root and its language, and runs the main
	/// window on that connection.
	/// </summary>
	public class Program
	{
		public static MainForm mainForm;

		[STAThread]
		public static void Main()
		{
			Application.EnableVisualStyles();
			DatabaseConnection conn;
			DatabaseSettings settings;
			try
			{
				settings = DatabaseSettings.GetDbSettings(DatabaseSettings.DB_DFLT_ALIAS);
				conn = new DatabaseConnection(settings);
			}
			catch (Exception ex)
			{
				PopupError("Could not open the database: " + ex.Message);
				return;
			}
			long nRoot = CRvcHierarchy.GetEnterpriseHierStrucID(conn);
			int nLang = LangUtils.GetBaseLangID(conn, nRoot);
			// The dialogs compare this text, "oracle" for Oracle settings.
			string strDBType = settings.mDatabaseType == DatabaseSourceType.Oracle ? "oracle" : "sqlserver";
			mainForm = new MainForm(conn, nLang, nRoot, strDBType);
			Application.Run(mainForm);
			conn.Dispose();
		}

		public static void PopupError(string strMessage)
		{
			MessageBox.Show(strMessage, "DbProcs", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static void PopupInfo(string strMessage)
		{
			MessageBox.Show(strMessage, "DbProcs", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}
