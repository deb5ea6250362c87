/*
 * Runs the registry helper program under mono and checks what it did to HKEY_CURRENT_USER. Each
 * test instance works in its own GUID-named key under a shared parent, and Dispose removes that
 * key, plus the parent once it is empty. The exit codes tell whether a value or subkey was
 * created, left alone or replaced, and invalid arguments must give a nonzero code.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Valnenix.PowerControls.ExtractWizard.RegistryLibrary.Tests
{
    /// <summary>Runs the registry helper program as its caller does and reads the registry it changed.</summary>
    public class CommandLineTests : IDisposable
    {
        const string Parent = @"Software\ValnenixTests";
        /// <summary>
        /// A new GUID per instance, so runs never share a key.
        /// </summary>
        readonly string key = Parent + @"\" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            // The false argument means no error if the key was never created.
            Registry.CurrentUser.DeleteSubKeyTree(key, false);
            // The parent is removed only when empty, so keys from other runs stay.
            using (var k = Registry.CurrentUser.OpenSubKey(Parent))
                if (k != null && k.SubKeyCount == 0 && k.ValueCount == 0)
                    Registry.CurrentUser.DeleteSubKey(Parent, false);
        }

        static int Run(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Valnenix.PowerControls.ExtractWizard.RegistryLibrary.exe");
            // Each argument is wrapped in quotes, so values with spaces arrive as one argument.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            { UseShellExecute = false };
            using (var process = Process.Start(start))
            {
                // Fails if the program runs past 60 seconds.
                Assert.True(process.WaitForExit(60000));
                return process.ExitCode;
            }
        }

        static object Read(string key, string name)
        {
            using (var k = Registry.CurrentUser.OpenSubKey(key))
                return k == null ? null : k.GetValue(name);
        }

        [Fact]
        public void SetsAndRemovesValuesAndSubKeys()
        {
            string full = @"HKEY_CURRENT_USER\" + key;
            // Exit code 1 when the value is new; replacing it or keeping it with Preserve gives 0.
            Assert.Equal(1, Run("SetValue", full, "Name", "first", "string"));
            Assert.Equal(0, Run("SetValue", full, "Name", "second", "string", "Preserve"));
            Assert.Equal("first", Read(key, "Name"));
            Assert.Equal(0, Run("SetValue", full, "Name", "third", "string"));
            Assert.Equal("third", Read(key, "Name"));
            Assert.Equal(1, Run("SetValue", full, "Count", "42", "dword"));
            Assert.Equal(42, Read(key, "Count"));
            // 8589934592 is 2^33, beyond 32 bits, so the qword comes back as a long.
            Assert.Equal(1, Run("SetValue", full, "Big", "8589934592", "qword"));
            Assert.Equal(8589934592L, Read(key, "Big"));

            // RemoveValue and the subkey commands take the hive name and a relative key, while
            // SetValue takes the full path.
            Assert.Equal(0, Run("RemoveValue", "CurrentUser", key, "Count"));
            Assert.Null(Read(key, "Count"));

            Assert.Equal(1, Run("CreateSubKey", "CurrentUser", key, "Child"));
            // Creating an existing subkey returns 0 instead of 1.
            Assert.Equal(0, Run("CreateSubKey", "CurrentUser", key, "Child"));
            using (var k = Registry.CurrentUser.OpenSubKey(key + @"\Child"))
                Assert.NotNull(k);
            Assert.Equal(0, Run("RemoveSubKey", "CurrentUser", key, "Child"));
            using (var k = Registry.CurrentUser.OpenSubKey(key + @"\Child"))
                Assert.Null(k);
        }

        /// <summary>
        /// The cases are: no arguments, too few arguments, an unknown hive, a missing parent key
        /// and an unsupported value type.
        /// </summary>
        [Theory]
        [InlineData()]
        [InlineData("SetValue", @"HKEY_CURRENT_USER\Software\ValnenixTests", "Name")]
        [InlineData("CreateSubKey", "NoSuchHive", @"Software", "Child")]
        [InlineData("CreateSubKey", "CurrentUser", @"Software\ValnenixTests\NoSuchKey", "Child")]
        [InlineData("SetValue", @"HKEY_CURRENT_USER\Software\ValnenixTests", "Name", "x", "binary")]
        public void FailsWithAnErrorCode(params string[] args)
        {
            Assert.NotEqual(0, Run(args));
        }
    }
}
