using System;
using Microsoft.Win32;
using Proxy.Entity.Web;
using ProxyProtection;
using Xunit;

// Mono makes its DPAPI keys on first use without a lock: on a machine with no key yet, two test
// classes running at once would each make their own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Proxy.Entity.Tests
{
    public class ProtectionAndDatabaseTests
    {
        [Fact]
        public void MachineData_RoundTripsThroughDpapi()
        {
            string stored = ProxyProtectMachineData.Encrypt("s3cret");
            Assert.StartsWith("#", stored);
            Assert.DoesNotContain("s3cret", stored);
            Assert.Equal("s3cret", ProxyProtectMachineData.Decrypt(stored));
        }

        [Theory]
        [InlineData("!plain", "plain")]
        [InlineData("no marker", "")]
        [InlineData("", "")]
        public void MachineData_DecryptHonoursTheMarkers(string stored, string plain)
        {
            Assert.Equal(plain, ProxyProtectMachineData.Decrypt(stored));
            Assert.Equal(string.Empty, ProxyProtectMachineData.Encrypt(""));
        }

        /// <summary>
        /// Writes the database key once, before anything reads it (the connection string is
        /// kept for the process). Mono keeps the machine registry in files, here in a temporary
        /// folder; the instance is a port on this machine where nothing listens.
        /// </summary>
        internal static void WriteDatabaseKey()
        {
            lock (typeof(ProtectionAndDatabaseTests))
            {
                if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") != null)
                {
                    return;
                }
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ProxyEntityTests-" + Guid.NewGuid().ToString("N")));
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(@"Software\Proxy Networks, Inc.\Proxy v10\Proxy Server Database"))
                {
                    key.SetValue("SQLInstance", "tcp:127.0.0.1,1");
                    key.SetValue("SQLDatabase", "ProxyTest");
                    key.SetValue("SQLServiceAuthenticationType", "1");
                    key.SetValue("SQLServiceUsername", "svc");
                    key.SetValue("SQLServicePassword", ProxyProtectMachineData.Encrypt("pa55"));
                }
            }
        }

        [Fact]
        public void ConnectionString_IsBuiltFromTheRegistry()
        {
            WriteDatabaseKey();

            Assert.Equal("Server=tcp:127.0.0.1,1;Database=ProxyTest;Authentication=Sql Password;User ID=svc;Password=pa55;Encrypt=yes;TrustServerCertificate=yes;MultipleActiveResultSets=false;Application Name=WebConsole",
                PROXYDatabaseConfiguration.GetDatabaseConnectionString());
            Assert.Equal("SQL Account Authentication as account = svc", PROXYDatabaseConfiguration.GetDatabaseServiceAuthenticationDescription());
            Assert.Null(PROXYDatabaseConfiguration.GetDatabaseVersionDescription());
        }
    }
}
