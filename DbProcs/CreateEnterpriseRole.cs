/*
 * A modal form that creates an enterprise role for one chosen employee. Picking an employee
 * through the SelectEmployee dialog stores that employee's ids, then proposes a role number and a
 * placeholder name. The Create button checks the input and the existing roles, then opens one
 * transaction on the shared connection. Inside it the code adds a name string, the ROLE row, its
 * privileges and its visibility and employee links, and writes two audit entries before
 * committing. Any failure rolls the transaction back and sets DialogResult to Abort.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using RENRILIO.Data;
using RENRILIO.Data.Sql;

namespace DbProcs
{
	public class CreateEnterpriseRole : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.LinkLabel lnkSelectEmployee;
		private System.Windows.Forms.TextBox txtEmployeeName;
		private System.Windows.Forms.Label User;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button btnCreate;
		private System.Windows.Forms.TextBox txtRoleName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtRoleNumber;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnClose;

		/// <summary>
		/// The connection is supplied by the caller and shared with SelectEmployee; the transaction
		/// in btnCreate_Click is begun on its underlying Connection.
		/// </summary>
		private DatabaseConnection m_conn;
		private int m_nLang;
		/// <summary>
		/// Hierarchy id under which the role is created and checked for duplicates, and which is
		/// written to ROLE_EMPLOYEE.
		/// </summary>
		private long m_nRoot;
		/// <summary>
		/// Only the exact value "oracle" changes behaviour, in RoleExists and AddToStringTable.
		/// </summary>
		private string m_strDBType;

		/// <summary>
		/// Both ids stay 0 until an employee is picked; btnCreate_Click uses a zero employee id to
		/// mean nothing was selected.
		/// </summary>
		private long m_nEmplHSID;
		private long m_nEmployeeId;
		
		protected override void Dispose(bool disposing)
		{
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lnkSelectEmployee = new System.Windows.Forms.LinkLabel();
			this.txtEmployeeName = new System.Windows.Forms.TextBox();
			this.User = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btnCreate = new System.Windows.Forms.Button();
			this.txtRoleName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtRoleNumber = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.btnClose = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// lnkSelectEmployee
			// 
			this.lnkSelectEmployee.AutoSize = true;
			this.lnkSelectEmployee.Location = new System.Drawing.Point(309, 22);
			this.lnkSelectEmployee.Name = "lnkSelectEmployee";
			this.lnkSelectEmployee.Size = new System.Drawing.Size(62, 13);
			this.lnkSelectEmployee.TabIndex = 5;
			this.lnkSelectEmployee.TabStop = true;
			this.lnkSelectEmployee.Text = "Select User";
			this.lnkSelectEmployee.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkSelectEmployee_LinkClicked);
			// 
			// txtEmployeeName
			// 
			this.txtEmployeeName.Enabled = false;
			this.txtEmployeeName.Location = new System.Drawing.Point(79, 17);
			this.txtEmployeeName.Name = "txtEmployeeName";
			this.txtEmployeeName.Size = new System.Drawing.Size(223, 20);
			this.txtEmployeeName.TabIndex = 4;
			this.txtEmployeeName.Text = "None Selected";
			// 
			// User
			// 
			this.User.AutoSize = true;
			this.User.Location = new System.Drawing.Point(18, 19);
			this.User.Name = "User";
			this.User.Size = new System.Drawing.Size(55, 13);
			this.User.TabIndex = 3;
			this.User.Text = "Username";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.txtRoleName);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.txtRoleNumber);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Location = new System.Drawing.Point(21, 43);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(335, 130);
			this.groupBox1.TabIndex = 6;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Role Information";
			// 
			// btnCreate
			// 
			this.btnCreate.Location = new System.Drawing.Point(200, 185);
			this.btnCreate.Name = "btnCreate";
			this.btnCreate.Size = new System.Drawing.Size(75, 23);
			this.btnCreate.TabIndex = 4;
			this.btnCreate.Text = "Create";
			this.btnCreate.UseVisualStyleBackColor = true;
			this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
			// 
			// txtRoleName
			// 
			this.txtRoleName.Location = new System.Drawing.Point(93, 59);
			this.txtRoleName.MaxLength = 64;
			this.txtRoleName.Name = "txtRoleName";
			this.txtRoleName.Size = new System.Drawing.Size(232, 20);
			this.txtRoleName.TabIndex = 3;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(18, 59);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(60, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Role Name";
			// 
			// txtRoleNumber
			// 
			this.txtRoleNumber.Location = new System.Drawing.Point(93, 25);
			this.txtRoleNumber.MaxLength = 9;
			this.txtRoleNumber.Name = "txtRoleNumber";
			this.txtRoleNumber.Size = new System.Drawing.Size(232, 20);
			this.txtRoleNumber.TabIndex = 1;
			this.txtRoleNumber.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtRoleNumber_KeyPress);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(18, 27);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(69, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Role Number";
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(281, 185);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(75, 23);
			this.btnClose.TabIndex = 7;
			this.btnClose.Text = "Close";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// CreateEnterpriseRole
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(411, 276);
			this.Controls.Add(this.btnCreate);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.lnkSelectEmployee);
			this.Controls.Add(this.txtEmployeeName);
			this.Controls.Add(this.User);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CreateEnterpriseRole";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Enterprise Role reateion";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

        /// <summary>
        /// Kept only to build the "Last, First" text in txtEmployeeName.
        /// </summary>
        string m_strLast = "";
        string m_strFirst = "";

		/// <summary>
		/// Only stores the settings; no database work happens until the user picks an employee.
		/// </summary>
		public CreateEnterpriseRole(DatabaseConnection conn, int nlang, long nRoot, string strDBType)
		{
			InitializeComponent();
			m_conn = conn;
			m_nLang = nlang;
			m_strDBType = strDBType;
			m_nRoot = nRoot;
		}
        
        private void lnkSelectEmployee_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // The selection dialog's result is kept in a local so that the number lookup below can
            // run after the dialog has been closed and disposed.
            SelectEmployee  dlg = new SelectEmployee(m_conn, m_nLang);
            DialogResult result = dlg.ShowDialog();

            if (result == DialogResult.OK)
            {
                m_nEmplHSID = dlg.HSID;
                m_nEmployeeId = dlg.EmployeeId;
                m_strLast = dlg.Last;
                m_strFirst = dlg.First;

                txtEmployeeName.Text = m_strLast;
                // With no first name the box shows just the last name, without a trailing comma.
                if (m_strFirst.Length > 0)
                {
                    txtEmployeeName.Text += ", " + m_strFirst;
                }

             }
            dlg.Close(); dlg.Dispose();
            if (result == DialogResult.OK)
            {
                SqlSelect select = new SqlSelect(m_conn);
                // The user may overwrite this default name; the text box caps it at 64 characters.
                txtRoleName.Text = "<<Role generated on " + DateTime.Today.ToShortDateString() + ">>";
                try
                {
                    //Get the next biggest Object Number 
                    select.CommandText = "SELECT ObjectNumber FROM ROLE ORDER BY ObjectNumber";
                    IDataReader rdr = select.Execute();
                    int cnt = 0;
                    bool bGapFound = false;
                    while (rdr.Read() == true)
                    {
                        cnt = cnt + 1;
                        Int64 nObjectNumber = m_conn.GetInt32(rdr, 0);

                        // The first mismatch is the lowest free number: for 1, 2, 4 the third row
                        // has 4, so cnt stays 3 and 3 is proposed.
                        if (cnt != nObjectNumber)
                        {
                            bGapFound = true;
                            break;
                        }
                    }
                    // With no gap the next number after the last one is used: 1, 2, 3 gives 4, and
                    // an empty table gives 1.
                    if (!bGapFound)
                        cnt = cnt + 1;
                    rdr.Close(); rdr.Dispose();
                    txtRoleNumber.Text = cnt.ToString();
                }
                catch (Exception ex)
                {
                    Program.PopupError("Could not read from ROLE table: " + ex.Message);
                    // When the form is shown modally, setting DialogResult closes it.
                    DialogResult = DialogResult.Abort;
                }
            }
        }
        private void btnCreate_Click(object sender, System.EventArgs e)
        {
            IDbTransaction trans;

            // Checked first, so no database call is made without an employee.
            if (m_nEmployeeId == 0)
            {
                Program.PopupError("No employee selected");
                return;
            }

            // The key filter lets only digits through and MaxLength is 9, but pasted text and
            // other scripts' digits get past it, so text that is not a number is refused here.
            int nRoleNumber;
            if ((txtRoleNumber.Text.Length == 0) ||
                 !int.TryParse(txtRoleNumber.Text, out nRoleNumber) ||
                 (nRoleNumber == 0))
            {
                Program.PopupError("Invalid Role Number");
                return;
            }

            if (txtRoleName.Text.Length == 0)
            {
                Program.PopupError("Enter a name for this Role.");
                return;
            }

            // The duplicate check runs before the transaction, so it is not part of the atomic set
            // below.
            if (RoleExists() == true) //Role already present
            {
                Program.PopupError("Role already exists for Object Number " + txtRoleNumber.Text);
                return;
            }

            // Starting an atomic set of modifications
            trans = m_conn.Connection.BeginTransaction();

            try
            {
                long nNewStringID = AddToStringTable(txtRoleName.Text, trans);
                // AddToStringTable returns 0 for any failure, and it has already shown its own
                // error by then.
                if (nNewStringID == 0)
                {
                    Program.PopupError("Could not create new string in string table");
                    trans.Rollback();
                    DialogResult = DialogResult.Abort;
                    return; // WE FAILED
                }

                // AddRole reports and rolls back its own failure, then returns false.
                if (!AddRole(nNewStringID, trans))
                    return;
                // The audit entries are written on the same transaction, so they are kept only if
                // the role is.
                Program.mainForm.Log(trans, (int)Constants.DatabaseFiles.ENT_ROLE, (int)Constants.AuditTrailOperation.Add, "", "", txtRoleName.Text);
                Program.mainForm.Log(trans, (int)Constants.DatabaseFiles.EMPL_DEF, (int)Constants.AuditTrailOperation.Edit, "EmployeeEntRoles.EnterpriseRoles", "(Added)", "Role " + txtRoleNumber.Text);

                trans.Commit();
            }
            catch (Exception ex)
            {
                // Reached when the audit logging or the commit throws, because the helper methods
                // catch their own errors.
                Program.PopupError("Could not read from string table: " + ex.Message);
                trans.Rollback();
                DialogResult = DialogResult.Abort;
            }
        }
        //Checks to see if a given role's number is already taken
        private bool RoleExists()
        {
            int nRow = 0;
            IDataReader rdr = null;

            try
            {
                SqlSelect select = new SqlSelect(m_conn);
                // The number is read from the text box, so this relies on btnCreate_Click having
                // already checked that it parses as an int.
                select.CommandText = "SELECT Count(RoleId) "
                                                + " FROM ROLE "
                                                + " WHERE HierStrucId = " + m_nRoot.ToString() + " AND "
                                                      + "ObjectNumber =  " + int.Parse(txtRoleNumber.Text).ToString();
                rdr = select.Execute();

                if (rdr.Read() == true)
                {
                    // The count is read as a 64-bit value for Oracle and as a 32-bit value
                    // otherwise, then cast to int.
                    if (m_strDBType == "oracle")
                        nRow = (int)m_conn.GetInt64(rdr, 0);
                    else
                        nRow = (int)m_conn.GetInt32(rdr, 0);
                }
                rdr.Close(); rdr.Dispose();
            }
            catch (Exception ex)
            {
                Program.PopupError("Could not read from Role table: " + ex.Message);
                // A failed lookup returns false, which lets btnCreate_Click go on to create the
                // role.
                return (false);
            }
            return (nRow > 0);
        }

        private long AddToStringTable(string strText, IDbTransaction trans)
        {
            long nNumber = 0;

            try
            {
                // A STRING_NUMBERS row with HierStrucID 0 is created first; Run returns its new
                // id, which becomes the key of the text row.
                SqlInsert ins = new SqlInsert("STRING_NUMBERS", m_conn, trans);
                ins.AddZ("HierStrucID", 0);

                nNumber = ins.Run();

                string strIns = "INSERT INTO STRING_TABLE(StringNumberID, LangID, StringText) " +
                    "VALUES ('{0}', {1}, '{2}')";
                // Single quotes are doubled so a name like O'Neil stays inside the SQL literal,
                // and a null text is written as empty.
                m_conn.ExecuteSql(String.Format(strIns, nNumber, m_nLang.ToString(), (strText ?? "").Replace("'", "''")), trans);

                // creating another string to avoid
                // not sql-94 ms sql server risk of process deadlock from multiple simultaneous updates
                if(m_strDBType == "oracle")
                {
                    // create another empty string number
                    ins = new SqlInsert("STRING_NUMBERS", m_conn, trans);
                    ins.AddZ("HierStrucID", 0);
                    ins.Run();
                }
			}
			catch (Exception ex)
			{
                Program.PopupError("Error adding to string table: " + ex.Message);
                DialogResult = DialogResult.Abort;
                // Forced back to 0 so that a failure after the first insert still reads as a
                // failure to the caller.
                nNumber = 0;
            }

            return (nNumber);
        }
	
		private bool AddRole(long nStringId, IDbTransaction trans)
		{
			// Add record to ROLE table
			try
			{
					SqlInsert ins = new SqlInsert("ROLE", m_conn, trans);
					ins.Add("HierStrucID", m_nRoot);
					// ObjectNumber comes straight from the text box, which btnCreate_Click has
					// already checked is a nonzero int.
					ins.AddZ("ObjectNumber", System.Convert.ToUInt64(txtRoleNumber.Text));
					ins.Add("NameID", nStringId);
					ins.Add("RoleType", (int)Constants.RoleType.Enterprise);
					
					long nRole = ins.Run();

                    //Add to role Privileges
                    AddPrivileges( m_conn,trans, nRole, (int)Constants.ObjectAccessType.AllEnterpriseFiles, 1);//Who can view  View
                    AddPrivileges( m_conn,trans, nRole, (int)Constants.ObjectAccessType.AllEnterpriseFiles, 2);//Who can View
                    AddPrivileges( m_conn,trans, nRole, (int)Constants.ObjectAccessType.AllEnterpriseFiles, 3);//Who can add
                    AddPrivileges( m_conn,trans, nRole, (int)Constants.ObjectAccessType.AllEnterpriseFiles, 4);//Who can edit
                    AddPrivileges( m_conn,trans, nRole, (int)Constants.ObjectAccessType.AllEnterpriseActions, 5);//Application E&E   

					// Add record to ROLE_VISIBILITY table
					ins = new SqlInsert("ROLE_VISIBILITY", m_conn, trans);
					ins.Add("RoleID", nRole);
					// The visibility row uses the selected employee's HSID, not m_nRoot.
					ins.Add("HierStrucID", m_nEmplHSID);
					ins.RunNoId();

					// Add record to ROLE_EMPLOYEE table
					m_conn.ExecuteSql("INSERT INTO ROLE_EMPLOYEE(RoleID, EmployeeID, HierStrucID) VALUES (" + nRole + ", " +
						m_nEmployeeId + ", " + m_nRoot + ")", trans);
                    // This message appears before the caller writes the audit entries and commits.
                    Program.PopupInfo("New role saved");

			}
			catch (Exception ex)
			{
                Program.PopupError("Error creating role: " + ex.Message);
                // The rollback happens here, so btnCreate_Click simply returns when this method
                // gives false.
                trans.Rollback();
                DialogResult = DialogResult.Abort;
                return (false);
			}
			return (true);
		}
        //Adds the privileges needed for the given role
        void AddPrivileges(DatabaseConnection conn, IDbTransaction trans, long nRole, int nPrivNum, int nPrivAccess)
        {
            try
            {
                // Uses the conn parameter, which AddRole passes as m_conn, and enlists the insert
                // in the caller's transaction.
                SqlInsert ins = new SqlInsert("ROLE_PRIVILEGE", conn, trans);

                //Who can view
                ins.Add("RoleID", nRole);
                // Every row written here has the object access privilege type; only the number and
                // access value vary.
                ins.Add("PrivilegeType", (int)Constants.PrivilegeType.ObjectAccessPrivilege);
                ins.Add("PrivilegeNumber", nPrivNum);
                ins.Add("PrivilegeAccess", nPrivAccess);
                ins.Run();
            }
            catch (Exception ex)
            {
                Program.PopupError("Error creating role privilege: " + ex.Message);
                // AddRole's catch rolls back and ends the dialog, so nothing runs on after it.
                throw;
            }
        }//END AddPrivileges

        private void btnClose_Click(object sender, System.EventArgs e)
        {
            // Closing reports OK whether or not a role was created.
            DialogResult = DialogResult.OK;
        }
        //Accepts only numeric values
        private void txtRoleNumber_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Backspace is let through so that digits can still be deleted.
            if (!Char.IsDigit(e.KeyChar) && e.KeyChar != '\b')
            {
                e.Handled = true;
            }
        }
    }
}
