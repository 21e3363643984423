// Stand-in for the ACE OLE DB provider (Microsoft.ACE.OLEDB.12.0, "Excel 12.0 Xml;HDR=NO;IMEX=1"),
// which is a Windows component; Mono's own System.Data.OleDb says "OleDb is not implemented".
// Only the System.Data.OleDb members Admin/PubSemResult calls are here. The workbook named by the
// connection string's Data Source is read with the ExcelDataReader package: one table per sheet
// ("Sheet1$"), columns F1..Fn, every cell as text, the header row read as data. Compiled into the
// site only where the OS is not Windows (src/VelviRa/VelviRa.csproj); there these types take the
// place of Mono's.
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using ExcelDataReader;

namespace System.Data.OleDb
{
    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    public sealed class OleDbConnection : IDisposable
    {
        List<DataTable> sheets;

        public OleDbConnection(string connectionString) { ConnectionString = connectionString; }

        public string ConnectionString { get; set; }

        public string DataSource
        {
            get { return (string)new DbConnectionStringBuilder { ConnectionString = ConnectionString }["Data Source"]; }
        }

        public ConnectionState State { get { return sheets == null ? ConnectionState.Closed : ConnectionState.Open; } }

        /// <summary>reads every sheet of the workbook: F1..Fn text columns, empty cells as DBNull</summary>
        public void Open()
        {
            var read = new List<DataTable>();
            using (var stream = File.Open(DataSource, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    var table = new DataTable(reader.Name);
                    for (int i = 1; i <= reader.FieldCount; i++)
                        table.Columns.Add("F" + i, typeof(string));
                    while (reader.Read())
                    {
                        var row = table.NewRow();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            object v = reader.GetValue(i);
                            if (v != null) row[i] = Convert.ToString(v, CultureInfo.InvariantCulture);
                        }
                        table.Rows.Add(row);
                    }
                    read.Add(table);
                } while (reader.NextResult());
            }
            sheets = read;
        }

        public void Close() { sheets = null; }

        public void Dispose() { Close(); }

        /// <summary>Tables only: a TABLE_NAME row per sheet, named as the provider names it ("Sheet1$")</summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            if (schema != OleDbSchemaGuid.Tables) throw new NotSupportedException("schema " + schema);
            if (sheets == null) throw new InvalidOperationException("The connection is not open.");
            var result = new DataTable("Tables");
            result.Columns.Add("TABLE_NAME", typeof(string));
            result.Columns.Add("TABLE_TYPE", typeof(string));
            foreach (var sheet in sheets)
            {
                string name = sheet.TableName + "$";
                foreach (char c in sheet.TableName)
                    if (!char.IsLetterOrDigit(c) && c != '_') { name = "'" + name + "'"; break; }
                result.Rows.Add(name, "TABLE");
            }
            return result;
        }

        /// <summary>the sheet a "select * from [Sheet1$]" names</summary>
        internal DataTable Sheet(string commandText)
        {
            if (sheets == null) throw new InvalidOperationException("The connection is not open.");
            int from = commandText.IndexOf('['), to = commandText.LastIndexOf(']');
            string name = from < 0 || to < from ? "" : commandText.Substring(from + 1, to - from - 1).Trim('\'');
            if (name.EndsWith("$")) name = name.Substring(0, name.Length - 1);
            foreach (var sheet in sheets)
                if (string.Equals(sheet.TableName, name, StringComparison.OrdinalIgnoreCase)) return sheet;
            throw new InvalidOperationException("The Microsoft Access database engine could not find the object '" + name + "'.");
        }
    }

    public sealed class OleDbCommand : IDisposable
    {
        public OleDbCommand(string commandText, OleDbConnection connection) { CommandText = commandText; Connection = connection; }
        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public void Dispose() { }
    }

    /// <summary>Fill(DataSet) goes through DataAdapter's own filling, so TableMappings apply and each
    /// Fill adds the sheet's rows to the mapped table, as with the provider.</summary>
    public sealed class OleDbDataAdapter : DataAdapter
    {
        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            SelectCommand = new OleDbCommand(selectCommandText, selectConnection);
        }

        public OleDbCommand SelectCommand { get; set; }

        public override int Fill(DataSet dataSet)
        {
            using (var reader = SelectCommand.Connection.Sheet(SelectCommand.CommandText).CreateDataReader())
                return Fill(dataSet, "Table", reader, 0, 0);
        }
    }
}
