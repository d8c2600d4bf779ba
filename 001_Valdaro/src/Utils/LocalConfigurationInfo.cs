using System;
using System.Data;

namespace Valdaro.Utils
{
    /// <summary>
    /// The settings behind LocalConfigurationStore: one table of name and value strings, read from
    /// and written to config.xml by the DataSet's own ReadXml and WriteXml.
    /// </summary>
    public class LocalConfigurationInfo : DataSet
    {
        public LocalConfigurationInfo() : base("Configuration")
        {
            DataTable settings = Tables.Add("Setting");
            settings.PrimaryKey = new DataColumn[] { settings.Columns.Add("Name", typeof(string)) };
            settings.Columns.Add("Value", typeof(string));
        }

        /// <summary>
        /// The application data folder is made on the first write, so a first start can keep its
        /// settings.
        /// </summary>
        public new void WriteXml(string path)
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            base.WriteXml(path);
        }

        private DataTable Settings
        {
            get { return Tables["Setting"]; }
        }

        public bool HasValue(string name)
        {
            return Settings.Rows.Find(name) != null;
        }

        public string GetValue(string name)
        {
            DataRow row = Settings.Rows.Find(name);
            return row == null ? null : row["Value"] as string;
        }

        public void SetValue(string name, string value)
        {
            // A null value is kept as DBNull, which a row does not take as null.
            object stored = (object)value ?? DBNull.Value;
            DataRow row = Settings.Rows.Find(name);
            if (row == null)
            {
                Settings.Rows.Add(name, stored);
            }
            else
            {
                row["Value"] = stored;
            }
        }
    }
}
