/*
 * Drives the DbProcs WinForms program from test code. Forms run on their own STA thread, and the
 * test thread reaches them only through Invoke and BeginInvoke, reading private controls by
 * reflection. Message boxes are found among the open forms by the type name MessageBoxForm; their
 * text is read and the box is closed, so a modal prompt never stalls the test. The role test seeds
 * ROLE rows, works the CreateEnterpriseRole dialog through validation, a save and a duplicate,
 * then adds CHECK constraints to make saves fail, counting rows through a second connection.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DbProcs;
using RENRILIO.Data.Sql;
using Xunit;

namespace Tests
{
    public class DbProcsTests
    {
        /// <summary>
        /// Reads a private instance field by name; a wrong name gives a null FieldInfo and so a
        /// NullReferenceException.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls up to 200 times at 50 ms, about ten seconds, then asserts the condition once
            // more so that a timeout fails the test.
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        private static T On<T>(Control ui, Func<T> action)
        {
            // Runs the function on the control's UI thread and blocks until it returns; Invoke
            // returns object, hence the cast.
            return (T)ui.Invoke(action);
        }

        private static Form OpenForm(Control ui, string typeName)
        {
            // Application.OpenForms is searched on the UI thread, and only a visible form with the
            // given type name counts.
            return On(ui, () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName && f.Visible));
        }

        /// <summary>Runs the action on the dialog's thread, waits for the message box it shows, and closes it.</summary>
        private static string Popup(Control ui, Action action)
        {
            // BeginInvoke rather than Invoke, because the action shows a modal box and would block
            // until that box closed.
            ui.BeginInvoke(action);
            Form box = null;
            WaitFor(() => (box = OpenForm(ui, "MessageBoxForm")) != null);
            string text = On(ui, () => Field<string>(box, "msgbox_text"));
            ui.Invoke(new Action(box.Close));
            // Waits until the box is gone, so a following Popup cannot pick up this same box.
            WaitFor(() => OpenForm(ui, "MessageBoxForm") == null);
            return text;
        }

        /// <summary>Closes each message box the dialog shows until its thread ends, and gives their texts.</summary>
        private static string PopupsUntilTheEnd(Thread ui)
        {
            string texts = "";
            Form shown = null;
            // Join(50) both waits and reports whether the dialog thread has ended, giving up after
            // about ten seconds.
            for (int i = 0; i < 200 && !ui.Join(50); i++)
            {
                // The forms collection is copied before searching, since the dialog thread may
                // open or close forms meanwhile.
                Form box = Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
                // A box that was already sent Close but is still visible is skipped until it goes.
                if (box == null || box == shown)
                    continue;
                shown = box;
                texts += Field<string>(box, "msgbox_text") + "|";
                // Closed on the box's own thread without waiting, so the loop keeps polling.
                box.BeginInvoke(new Action(box.Close));
            }
            Assert.True(ui.Join(0));
            return texts;
        }

        private static CreateEnterpriseRole Open(DatabaseConnection db, out Thread ui)
        {
            CreateEnterpriseRole dlg = null;
            // The thread builds the main form into Program.mainForm, then shows the dialog
            // modally; both are disposed when ShowDialog returns.
            ui = new Thread(() =>
            {
                using (Program.mainForm = new MainForm(db, 1, 1, "oracle"))
                using (dlg = new CreateEnterpriseRole(db, 1, 1, "oracle"))
                    dlg.ShowDialog();
            });
            // WinForms needs a single-threaded apartment, and a background thread does not keep
            // the process alive if a dialog is left open.
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            // Invoke needs a created handle, so the test waits until the dialog's handle exists
            // and the dialog is visible.
            WaitFor(() => dlg != null && dlg.IsHandleCreated && On(dlg, () => dlg.Visible));
            return dlg;
        }

        private static void PickFirstEmployee(CreateEnterpriseRole dlg)
        {
            MethodInfo pick = dlg.GetType().GetMethod("lnkSelectEmployee_LinkClicked", BindingFlags.NonPublic | BindingFlags.Instance);
            // The private link handler is called with a null sender and null arguments, through
            // BeginInvoke because it opens the modal employee picker.
            dlg.BeginInvoke(new Action(() => pick.Invoke(dlg, new object[] { null, null })));
            Form picker = null;
            WaitFor(() => (picker = OpenForm(dlg, "SelectEmployee")) != null);
            picker.Invoke(new Action(() =>
            {
                ListView list = Field<ListView>(picker, "lvEmployees");
                // Selects the first listed employee and confirms, which fills the dialog's
                // employee and role fields.
                list.Items[0].Selected = true;
                Field<Button>(picker, "btnOK").PerformClick();
            }));
        }

        private static long Count(DatabaseConnection db, string sql)
        {
            // The caller passes the query from its FROM clause onward.
            using (IDataReader r = db.ExecuteReaderSql("SELECT COUNT(*) " + sql))
            {
                r.Read();
                return db.GetInt64(r, 0);
            }
        }

        [Fact]
        public void ProgramOpensItsMainWindowOnTheDatabase()
        {
            // Program.Main runs its own message loop on this thread; closing the main form ends
            // it, so the join below should succeed.
            Thread ui = new Thread(Program.Main);
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            WaitFor(() => Program.mainForm != null && Program.mainForm.IsHandleCreated && On(Program.mainForm, () => Program.mainForm.Visible));
            Assert.Equal("DbProcs", On(Program.mainForm, () => Program.mainForm.Text));
            Program.mainForm.Invoke(new Action(Program.mainForm.Close));
            Assert.True(ui.Join(10000));
        }

        [Fact]
        public void EnterpriseRoleIsCreatedForThePickedEmployeeInOneTransaction()
        {
            using (DatabaseConnection db = DataTests.Open())
            using (DatabaseConnection check = DataTests.Open())
            {
                // Object numbers 1, 2 and 4 under HierStrucID 1 leave 3 as the first free number,
                // which the dialog should propose once an employee is picked.
                foreach (int taken in new[] { 1, 2, 4 })
                    db.ExecuteSql("INSERT INTO ROLE (HierStrucID, ObjectNumber, NameID, RoleType) VALUES (1, " + taken + ", 0, 1)");
                Thread ui;
                CreateEnterpriseRole dlg = Open(db, out ui);
                // A snapshot of the role, string-number and audit counts, compared later to show
                // whether anything was written.
                Func<string> written = () => Count(check, "FROM ROLE") + "/" + Count(check, "FROM STRING_NUMBERS") + "/" + Count(check, "FROM AUDIT_TRAIL");
                string before = written();
                Button create = Field<Button>(dlg, "btnCreate");
                TextBox number = Field<TextBox>(dlg, "txtRoleNumber");
                TextBox name = Field<TextBox>(dlg, "txtRoleName");

                // Create with no employee picked is refused before the number or name is checked.
                Assert.Equal("No employee selected", Popup(dlg, create.PerformClick));

                PickFirstEmployee(dlg);
                WaitFor(() => On(dlg, () => number.Text) == "3");
                Assert.StartsWith("<<Role generated on ", On(dlg, () => name.Text));
                Assert.Equal("Cashier", On(dlg, () => Field<TextBox>(dlg, "txtEmployeeName").Text));

                // An empty, a zero and a non-numeric number are each refused, then an empty name;
                // none of these attempts writes a row.
                dlg.Invoke(new Action(() => number.Text = ""));
                Assert.Equal("Invalid Role Number", Popup(dlg, create.PerformClick));
                dlg.Invoke(new Action(() => number.Text = "0"));
                Assert.Equal("Invalid Role Number", Popup(dlg, create.PerformClick));
                dlg.Invoke(new Action(() => number.Text = "3a"));
                Assert.Equal("Invalid Role Number", Popup(dlg, create.PerformClick));
                dlg.Invoke(new Action(() => { number.Text = "3"; name.Text = ""; }));
                Assert.Equal("Enter a name for this Role.", Popup(dlg, create.PerformClick));
                Assert.Equal(before, written());

                // The apostrophe in the name checks that it is stored intact; the queries below
                // double it to match.
                dlg.Invoke(new Action(() => name.Text = "Night O'Shift"));
                Assert.Equal("New role saved", Popup(dlg, create.PerformClick));
                // Waits for the two new audit rows, one for the role and one for the employee
                // link, before checking the rest.
                WaitFor(() => Count(check, "FROM AUDIT_TRAIL") == long.Parse(before.Split('/')[2]) + 2);
                long role;
                using (IDataReader r = check.ExecuteReaderSql("SELECT RoleID, NameID FROM ROLE WHERE ObjectNumber = 3 AND HierStrucID = 1"))
                {
                    Assert.True(r.Read());
                    role = check.GetInt64(r, 0);
                    Assert.Equal(1, Count(check, "FROM STRING_TABLE WHERE StringText = 'Night O''Shift' AND LangID = 1 AND StringNumberID = " + check.GetInt64(r, 1)));
                }
                // The save is expected to add two string numbers, five type-2 privileges including
                // 3001 with access 5, one visibility row at HierStrucID 1, and a link to the
                // Cashier employee.
                Assert.Equal(2, Count(check, "FROM STRING_NUMBERS") - long.Parse(before.Split('/')[1]));
                Assert.Equal(5, Count(check, "FROM ROLE_PRIVILEGE WHERE PrivilegeType = 2 AND RoleID = " + role));
                Assert.Equal(1, Count(check, "FROM ROLE_PRIVILEGE WHERE PrivilegeNumber = 3001 AND PrivilegeAccess = 5 AND RoleID = " + role));
                Assert.Equal(1, Count(check, "FROM ROLE_VISIBILITY WHERE HierStrucID = 1 AND RoleID = " + role));
                Assert.Equal(1, Count(check, "FROM ROLE_EMPLOYEE e JOIN EMPLOYEE m ON m.EmployeeID = e.EmployeeID WHERE m.LastName = 'Cashier' AND e.RoleID = " + role));
                Assert.Equal(1, Count(check, "FROM AUDIT_TRAIL WHERE Application = 'DbProcsUtility' AND FileNumber = 563 AND Operation = 2 AND NewValue = 'Night O''Shift' AND HierStrucID = 1"));
                Assert.Equal(1, Count(check, "FROM AUDIT_TRAIL WHERE FileNumber = 44 AND Operation = 1 AND FieldName = 'EmployeeEntRoles.EnterpriseRoles' AND OldValue = '(Added)' AND NewValue = 'Role 3'"));

                string after = written();
                // Saving again with number 3 meets the existing role and changes no counts.
                Assert.Equal("Role already exists for Object Number 3", Popup(dlg, create.PerformClick));
                Assert.Equal(after, written());

                dlg.Invoke(new Action(dlg.Close));
                Assert.True(ui.Join(10000));

                // A failed insert rolls the whole role back, says why and ends the dialog.
                string[][] refusals = {
                    new[] { "STRING_TABLE", "StringText <> 'Refused'", "Error adding to string table: ", "Could not create new string in string table|" },
                    new[] { "ROLE_PRIVILEGE", "PrivilegeNumber <> 3001 OR RoleID <= " + role, "Error creating role privilege: ", "|Error creating role: " } };
                // Each CHECK constraint refuses one table's rows: in STRING_TABLE any text of
                // 'Refused', in ROLE_PRIVILEGE any privilege other than 3001 for a role newer than
                // the one saved above. The third entry must start the popup texts and the fourth
                // must appear somewhere in them.
                foreach (string[] refusal in refusals)
                {
                    // The constraint is added through the test's connection, which the dialog also
                    // uses.
                    db.ExecuteSql("ALTER TABLE " + refusal[0] + " ADD CONSTRAINT Refused CHECK (" + refusal[1] + ")");
                    try
                    {
                        dlg = Open(db, out ui);
                        PickFirstEmployee(dlg);
                        // With 1 to 4 now taken, the next free number is 5.
                        WaitFor(() => On(dlg, () => Field<TextBox>(dlg, "txtRoleNumber").Text) == "5");
                        dlg.Invoke(new Action(() => Field<TextBox>(dlg, "txtRoleName").Text = "Refused"));
                        // The click is queued because the save shows popups and, on failure, ends
                        // the dialog.
                        dlg.BeginInvoke(new Action(Field<Button>(dlg, "btnCreate").PerformClick));
                        // Collects every popup text, each followed by |, until the dialog thread
                        // ends.
                        string shown = PopupsUntilTheEnd(ui);
                        Assert.StartsWith(refusal[2], shown);
                        Assert.Contains(refusal[3], shown);
                    }
                    finally
                    {
                        // Dropped even on failure so that the next refusal, and later runs, can
                        // write to the table.
                        db.ExecuteSql("ALTER TABLE " + refusal[0] + " DROP CONSTRAINT Refused");
                    }
                    // Unchanged role, string-number and audit counts show the refused save was
                    // rolled back as a whole.
                    Assert.Equal(after, written());
                }
            }
        }
    }
}
