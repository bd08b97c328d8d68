using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml.Linq;

namespace Proxy.Data.Tests
{
    /// <summary>
    /// The context with the model loaded for real, whose procedures answer with the rows a test
    /// gives: each call is kept, and its rows become the ObjectResult the data manager takes, made
    /// by the model's own materializer (ObjectContext.Translate).
    /// </summary>
    public class FakeDb : Db
    {
        public readonly Dictionary<string, Func<ObjectParameter[], DataTable>> Results = new Dictionary<string, Func<ObjectParameter[], DataTable>>();
        public readonly List<KeyValuePair<string, ObjectParameter[]>> Calls = new List<KeyValuePair<string, ObjectParameter[]>>();
        public Action<string, ObjectParameter[]> OnCall = delegate { };

        static FakeDb()
        {
            MonoSchemas.Lend();
        }

        public FakeDb(string providerConnectionString = "Server=tcp:127.0.0.1,1;Connect Timeout=1")
            : base(providerConnectionString)
        {
        }

        public FakeDb Returns<T>(string functionName, params object[] rows)
        {
            Results[functionName] = p => Table<T>(rows);
            return this;
        }

        /// <summary>The parameters of the last call of a procedure, by name.</summary>
        public Dictionary<string, object> Args(string functionName)
        {
            return Calls.Last(c => c.Key == functionName).Value.ToDictionary(p => p.Name, p => p.Value);
        }

        protected override ObjectResult<T> Execute<T>(string functionName, params ObjectParameter[] parameters)
        {
            Calls.Add(new KeyValuePair<string, ObjectParameter[]>(functionName, parameters));
            OnCall(functionName, parameters);
            return Translate<T>(Results[functionName](parameters).CreateDataReader());
        }

        protected override int Execute(string functionName, params ObjectParameter[] parameters)
        {
            Calls.Add(new KeyValuePair<string, ObjectParameter[]>(functionName, parameters));
            OnCall(functionName, parameters);
            return 1;
        }

        /// <summary>
        /// A result set of type T: one column per property of T; a row takes the values of the
        /// anonymous object's properties of the same name, the others are null, or empty or zero
        /// where the model requires a value.
        /// </summary>
        public static DataTable Table<T>(params object[] rows)
        {
            var table = new DataTable();
            PropertyInfo[] columns = typeof(T).IsValueType || typeof(T) == typeof(string) ? new PropertyInfo[0]
                : typeof(T).GetProperties().Where(p => p.IsDefined(typeof(EdmScalarPropertyAttribute), false)).ToArray();
            if (columns.Length == 0)
            {
                table.Columns.Add("Value", Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
                foreach (object row in rows) table.Rows.Add(row);
                return table;
            }
            foreach (PropertyInfo c in columns) table.Columns.Add(c.Name, Nullable.GetUnderlyingType(c.PropertyType) ?? c.PropertyType);
            foreach (object row in rows)
            {
                DataRow r = table.NewRow();
                foreach (PropertyInfo c in columns)
                {
                    PropertyInfo given = row.GetType().GetProperty(c.Name);
                    bool required = !c.GetCustomAttributes(typeof(EdmScalarPropertyAttribute), false).Cast<EdmScalarPropertyAttribute>().Single().IsNullable;
                    object value = given != null ? given.GetValue(row, null)
                        : !required ? null : c.PropertyType == typeof(string) ? "" : Activator.CreateInstance(c.PropertyType);
                    r[c.Name] = value ?? DBNull.Value;
                }
                table.Rows.Add(r);
            }
            return table;
        }
    }

    public static class MonoSchemas
    {
        /// <summary>
        /// Mono's System.Data.Entity is built without the schema resources that EF4 reads its
        /// metadata with. The EntityFramework 6 package carries the same resources; its SQL Server
        /// provider manifest names three newer type kinds, which are left out for EF4.
        /// </summary>
        static MonoSchemas()
        {
            Assembly ef = typeof(System.Data.Entity.DbContext).Assembly;
            Assembly efSql = typeof(System.Data.Entity.SqlServer.SqlProviderServices).Assembly;
            const string manifestName = "System.Data.Resources.SqlClient.SqlProviderServices.ProviderManifest.xml";
            XDocument manifest = XDocument.Load(efSql.GetManifestResourceStream(manifestName));
            string[] newKinds = { "HierarchyId", "Geography", "Geometry" };
            manifest.Descendants().Where(e => e.Name.LocalName == "Type" && newKinds.Contains((string)e.Attribute("PrimitiveTypeKind"))
                || e.Name.LocalName == "Function" && e.Descendants().Any(p => newKinds.Any(k => ((string)p.Attribute("Type") ?? "").Contains(k)))).Remove();
            string folder = Path.Combine(Path.GetTempPath(), "ProxyDataTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Ef4Manifest"), AssemblyBuilderAccess.Save, folder);
            var stream = new MemoryStream();
            manifest.Save(stream);
            stream.Position = 0;
            builder.DefineDynamicModule("Ef4Manifest.dll", "Ef4Manifest.dll").DefineManifestResource(manifestName, stream, ResourceAttributes.Public);
            builder.Save("Ef4Manifest.dll");
            Assembly ef4Manifest = Assembly.LoadFrom(Path.Combine(folder, "Ef4Manifest.dll"));
            AppDomain.CurrentDomain.ResourceResolve += (sender, e) =>
                e.Name == manifestName ? ef4Manifest : new[] { ef, efSql }.FirstOrDefault(a => a.GetManifestResourceNames().Contains(e.Name));
        }

        /// <summary>Lends the resources once, before the first model is loaded.</summary>
        public static void Lend()
        {
        }
    }
}
