using System;
using System.Data;
using CalnoNia;
using RENRILIO.Data.Sql;
using SimphonyUtilities.Settings;

// What a caller of the libraries writes: open a connection from DbSettings.xml, insert a string
// with SqlInsert, read it back with SqlSelect and the typed getters, and find the enterprise root.
class Example
{
    static void Main()
    {
        using (DatabaseConnection db = new DatabaseConnection(DatabaseSettings.GetDbSettings("default")))
        {
            SqlInsert number = new SqlInsert("STRING_NUMBERS", db);
            number.Add("HierStrucID", 1);
            long id = number.Run();
            Console.WriteLine("new string number: " + id);

            SqlInsert text = new SqlInsert("STRING_TABLE", db);
            text.Add("StringNumberID", id);
            text.Add("LangID", 1);
            text.Add("StringText", "Hello from the example");
            text.RunNoId();

            SqlSelect select = new SqlSelect(db);
            select.CommandText = "SELECT StringNumberID, LangID, StringText FROM STRING_TABLE WHERE StringNumberID = :StringNumberID";
            select.Add("StringNumberID", id);
            using (IDataReader reader = select.Execute())
            {
                while (reader.Read())
                {
                    Console.WriteLine("read back: {0} / language {1} / {2}", db.GetInt64(reader, 0), db.GetInt32(reader, 1), db.GetString(reader, 2));
                }
            }

            Console.WriteLine("enterprise root: " + CRvcHierarchy.GetEnterpriseHierStrucID(db));
        }
    }
}
