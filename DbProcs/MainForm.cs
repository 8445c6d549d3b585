/*
 * A small window with one button that opens the CreateEnterpriseRole dialog, using the connection,
 * language, root id and database type received at construction. It also exposes Log for writing
 * audit rows in a caller's transaction.
 */
using System;
using System.Data;
using System.Windows.Forms;
using RENRILIO.Data.Sql;

namespace DbProcs
{
	/// <summary>
	/// The main window: opens the procedures on the program's connection and writes their audit
	/// rows.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnCreateEnterpriseRole;
		private DatabaseConnection m_conn;
		private int m_nLang;
		private long m_nRoot;
		private string m_strDBType;

		private void InitializeComponent()
		{
			this.btnCreateEnterpriseRole = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnCreateEnterpriseRole
			// 
			this.btnCreateEnterpriseRole.Location = new System.Drawing.Point(21, 21);
			this.btnCreateEnterpriseRole.Name = "btnCreateEnterpriseRole";
			this.btnCreateEnterpriseRole.Size = new System.Drawing.Size(200, 23);
			this.btnCreateEnterpriseRole.TabIndex = 0;
			this.btnCreateEnterpriseRole.Text = "Create Enterprise Role...";
			this.btnCreateEnterpriseRole.UseVisualStyleBackColor = true;
			this.btnCreateEnterpriseRole.Click += new System.EventHandler(this.btnCreateEnterpriseRole_Click);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(242, 66);
			this.Controls.Add(this.btnCreateEnterpriseRole);
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "DbProcs";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The four values are stored unchanged and passed to each dialog and to Log.
		/// </summary>
		public MainForm(DatabaseConnection conn, int nlang, long nRoot, string strDBType)
		{
			InitializeComponent();
			m_conn = conn;
			m_nLang = nlang;
			m_nRoot = nRoot;
			m_strDBType = strDBType;
		}

		private void btnCreateEnterpriseRole_Click(object sender, System.EventArgs e)
		{
			// A form shown with ShowDialog is not disposed when it closes, so the using block
			// releases it after the modal call returns.
			using (CreateEnterpriseRole dlg = new CreateEnterpriseRole(m_conn, m_nLang, m_nRoot, m_strDBType))
			{
				dlg.ShowDialog(this);
			}
		}

		/// <summary>
		/// Writes one AUDIT_TRAIL row for the enterprise root inside the caller's transaction.
		/// nFileNumber is a Constants.DatabaseFiles value and nOperation an AuditTrailOperation.
		/// </summary>
		public void Log(IDbTransaction trans, int nFileNumber, int nOperation, string strField, string strOldValue, string strNewValue)
		{
			SqlInsert ins = new SqlInsert("AUDIT_TRAIL", m_conn, trans);
			ins.Add("Application", "DbProcsUtility");
			ins.Add("FileNumber", nFileNumber);
			ins.Add("Operation", nOperation);
			ins.Add("FieldName", strField);
			ins.Add("OldValue", strOldValue);
			ins.Add("NewValue", strNewValue);
			// Every row is attributed to the root id given at construction, not to the record
			// being changed.
			ins.Add("HierStrucID", m_nRoot);
			// Stamped with the local clock, not UTC.
			ins.Add("AuditTime", DateTime.Now);
			ins.RunNoId();
		}
	}
}
