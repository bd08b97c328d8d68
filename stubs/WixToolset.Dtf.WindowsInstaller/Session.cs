// Stand-in for WixToolset.Dtf.WindowsInstaller (Session, Record, View, CustomActionData and the
// enums custom actions use). Windows Installer is not available here: the session keeps its
// properties, log lines and database tables in memory, and whoever plays the installer fills them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace WixToolset.Dtf.WindowsInstaller
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    public enum ActionResult
    {
        Success,
        Failure,
    }

    /// <summary>
    /// The message type sits in the high byte; the low bits carry the message box flags.
    /// </summary>
    [Flags]
    public enum InstallMessage
    {
        User = 0x03000000,
    }

    /// <summary>
    /// The button the user chose; None when no user interface answered.
    /// </summary>
    public enum MessageResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
    }

    /// <summary>
    /// One installer session: property values (a missing one reads as ""), the log, the messages
    /// shown and the installer database. A deferred action reads its CustomActionData from the
    /// property of that name.
    /// </summary>
    public class Session
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        public List<string> LogLines { get; } = new List<string>();

        public List<string> Messages { get; } = new List<string>();

        /// <summary>
        /// The answer of the installer's user interface to a message box; None in a quiet install.
        /// </summary>
        public MessageResult MessageAnswer { get; set; } = MessageResult.None;

        public Database Database { get; } = new Database();

        public string this[string property]
        {
            get { return properties.TryGetValue(property, out string value) ? value : ""; }
            set { properties[property] = value ?? ""; }
        }

        public CustomActionData CustomActionData
        {
            get { return new CustomActionData(this["CustomActionData"]); }
        }

        public void Log(string msg)
        {
            LogLines.Add(msg);
        }

        public void Log(string format, params object[] args)
        {
            Log(args == null || args.Length == 0 ? format : string.Format(format, args));
        }

        /// <summary>
        /// Replaces each [Name] with the property's value.
        /// </summary>
        public string Format(string format)
        {
            return Regex.Replace(format ?? "", @"\[([^\[\]]+)\]", m => this[m.Groups[1].Value]);
        }

        /// <summary>
        /// Field 0 of the record is the template; [n] in it stands for field n.
        /// </summary>
        public MessageResult Message(InstallMessage messageType, Record record)
        {
            string text = Regex.Replace(record.GetString(0), @"\[(\d+)\]", m => record.GetString(int.Parse(m.Groups[1].Value)));
            Messages.Add(text);
            Log("Message ({0:X}): {1}", (int)messageType, text);
            return MessageAnswer;
        }
    }

    public class Record
    {
        private readonly object[] fields;

        public Record(int fieldCount)
        {
            fields = new object[fieldCount + 1];
        }

        public Record(params object[] values)
        {
            fields = new object[] { null }.Concat(values).ToArray();
        }

        public int FieldCount
        {
            get { return fields.Length - 1; }
        }

        public object this[int field]
        {
            get { return fields[field]; }
            set { fields[field] = value; }
        }

        public void SetString(int field, string value)
        {
            fields[field] = value;
        }

        public string GetString(int field)
        {
            return fields[field]?.ToString() ?? "";
        }
    }

    /// <summary>
    /// The installer database's tables, each a list of rows.
    /// </summary>
    public class Database
    {
        public Dictionary<string, List<Record>> Tables { get; } = new Dictionary<string, List<Record>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Understands "select * from Table".
        /// </summary>
        public View OpenView(string sql)
        {
            Match m = Regex.Match(sql, @"^\s*select\s+\*\s+from\s+`?(\w+)`?\s*$", RegexOptions.IgnoreCase);
            if (!m.Success || !Tables.TryGetValue(m.Groups[1].Value, out List<Record> rows))
            {
                throw new InvalidOperationException("OpenView failed: " + sql);
            }
            return new View(rows);
        }
    }

    public class View
    {
        private readonly List<Record> rows;
        private int next = -1;

        internal View(List<Record> rows)
        {
            this.rows = rows;
        }

        public void Execute()
        {
            next = 0;
        }

        public Record Fetch()
        {
            if (next < 0)
            {
                throw new InvalidOperationException("The view was not executed");
            }
            return next < rows.Count ? rows[next++] : null;
        }

        public void Close()
        {
            next = -1;
        }
    }

    /// <summary>
    /// Key/value pairs passed to a deferred action as one string: key=value pairs joined by ';',
    /// with a ';' inside a value doubled.
    /// </summary>
    public class CustomActionData
    {
        private readonly Dictionary<string, string> data = new Dictionary<string, string>();
        private readonly List<string> keys = new List<string>();

        public CustomActionData()
        {
        }

        public CustomActionData(string keyValueList)
        {
            string text = keyValueList ?? "";
            StringBuilder pair = new StringBuilder();
            for (int i = 0; i <= text.Length; i++)
            {
                if (i < text.Length && text[i] == ';' && i + 1 < text.Length && text[i + 1] == ';')
                {
                    pair.Append(';');
                    i++;
                }
                else if (i < text.Length && text[i] != ';')
                {
                    pair.Append(text[i]);
                }
                else
                {
                    string item = pair.ToString();
                    int eq = item.IndexOf('=');
                    if (eq > 0)
                    {
                        Add(item.Substring(0, eq), item.Substring(eq + 1));
                    }
                    pair.Clear();
                }
            }
        }

        public ICollection<string> Keys
        {
            get { return keys; }
        }

        public string this[string key]
        {
            get { return data[key]; }
            set { if (!data.ContainsKey(key)) keys.Add(key); data[key] = value; }
        }

        public void Add(string key, string value)
        {
            data.Add(key, value);
            keys.Add(key);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string key in keys)
            {
                sb.Append(sb.Length > 0 ? ";" : "").Append(key).Append('=').Append((data[key] ?? "").Replace(";", ";;"));
            }
            return sb.ToString();
        }
    }
}
