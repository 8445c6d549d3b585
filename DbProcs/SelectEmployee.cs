/*
 * Loads every EMPLOYEE row, sorted by last name then first name, into a single-select list,
 * keeping both numeric ids in each item's Tag. OK, Enter or a double-click copies the selected row
 * into the public fields and closes the dialog with DialogResult.OK.
 */
using System;
using System.Data;
using System.Windows.Forms;
using RENRILIO.Data.Sql;

namespace DbProcs
{
	/// <summary>
	/// Modal dialog listing the employees; on OK the chosen one's HSID, EmployeeId, Last and First
	/// are set.
	/// </summary>
	public class SelectEmployee : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView lvEmployees;
		private System.Windows.Forms.ColumnHeader colNumber;
		private System.Windows.Forms.ColumnHeader colLast;
		private System.Windows.Forms.ColumnHeader colFirst;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		/// <summary>
		/// These fields keep their defaults (0 and "") unless OK succeeds, so callers should check
		/// DialogResult before reading them.
		/// </summary>
		public long HSID;
		public long EmployeeId;
		public string Last = "";
		public string First = "";

		private void InitializeComponent()
		{
			this.lvEmployees = new System.Windows.Forms.ListView();
			this.colNumber = new System.Windows.Forms.ColumnHeader();
			this.colLast = new System.Windows.Forms.ColumnHeader();
			this.colFirst = new System.Windows.Forms.ColumnHeader();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lvEmployees
			// 
			this.lvEmployees.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.colNumber, this.colLast, this.colFirst });
			this.lvEmployees.FullRowSelect = true;
			this.lvEmployees.HideSelection = false;
			this.lvEmployees.Location = new System.Drawing.Point(12, 12);
			this.lvEmployees.MultiSelect = false;
			this.lvEmployees.Name = "lvEmployees";
			this.lvEmployees.Size = new System.Drawing.Size(360, 200);
			this.lvEmployees.TabIndex = 0;
			this.lvEmployees.View = System.Windows.Forms.View.Details;
			this.lvEmployees.DoubleClick += new System.EventHandler(this.btnOK_Click);
			this.colNumber.Text = "Number";
			this.colLast.Text = "Last Name";
			this.colLast.Width = 140;
			this.colFirst.Text = "First Name";
			this.colFirst.Width = 140;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(216, 222);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(297, 222);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// SelectEmployee
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(384, 257);
			this.Controls.Add(this.lvEmployees);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectEmployee";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select Employee";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Employee names are stored as they are, so nlang does not change the list.
		/// </summary>
		public SelectEmployee(DatabaseConnection conn, int nlang)
		{
			InitializeComponent();
			IDataReader rdr = conn.ExecuteReaderSql("SELECT EmployeeID, HierStrucID, ObjectNumber, LastName, FirstName FROM EMPLOYEE ORDER BY LastName, FirstName");
			while (rdr.Read())
			{
				// ObjectNumber, read as Int32, is shown in the Number column; the two ids are not
				// displayed.
				ListViewItem item = new ListViewItem(new string[] { conn.GetInt32(rdr, 2).ToString(), conn.GetString(rdr, 3), conn.GetString(rdr, 4) });
				// The Tag order is EmployeeID then HierStrucID, which btnOK_Click relies on when
				// reading indexes 0 and 1.
				item.Tag = new long[] { conn.GetInt64(rdr, 0), conn.GetInt64(rdr, 1) };
				lvEmployees.Items.Add(item);
			}
			rdr.Close(); rdr.Dispose();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// With nothing selected, an error is shown and the dialog stays open.
			if (lvEmployees.SelectedItems.Count == 0)
			{
				Program.PopupError("Select an employee.");
				return;
			}
			ListViewItem item = lvEmployees.SelectedItems[0];
			EmployeeId = ((long[])item.Tag)[0];
			HSID = ((long[])item.Tag)[1];
			Last = item.SubItems[1].Text;
			First = item.SubItems[2].Text;
			// Setting DialogResult on a modal form closes it and returns this value from
			// ShowDialog.
			DialogResult = DialogResult.OK;
		}
	}
}
