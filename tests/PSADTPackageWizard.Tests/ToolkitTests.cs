/*
 * Loads the toolkit copy through PSADToolkit and PSADTConfig and checks what they parse: function
 * help text, parameter types, defaults and allowed values, environment variables, version, and
 * config sections and settings. A toolkit without Deploy-Application.exe is expected to be
 * refused. Every test works on its own TestToolkit copy, so saving the config or deleting the exe
 * never touches the repository.
 */
using System.IO;
using System.Linq;
using PSADTPackageWizard.Model;
using Xunit;

namespace PSADTPackageWizard.Tests
{
    /// <summary>
    /// xUnit runs tests of one collection one at a time; the config test changes the process-wide
    /// windir variable, so tests sharing this collection do not run alongside it.
    /// </summary>
    [Collection("windir")]
    public class ToolkitTests
    {
        [Fact]
        public void ToolkitIsRead()
        {
            using (var folder = new TestToolkit())
            {
                var toolkit = new PSADToolkit(folder.ToolkitPath);

                var executeProcess = toolkit.Functions.Single(f => f.Name == "Execute-Process");
                Assert.StartsWith("Starts the program", executeProcess.ShortDescription);
                var path = executeProcess.Parameters.Single(p => p.Name == "Path");
                Assert.True(path.IsMandatory);
                Assert.Equal("string", path.DataType);
                var windowStyle = executeProcess.Parameters.Single(p => p.Name == "WindowStyle");
                Assert.False(windowStyle.IsMandatory);
                Assert.Equal("Normal", windowStyle.DefaultValue);
                // Assert.Equal compares the sequences element by element, so the allowed values
                // must also come back in this order.
                Assert.Equal(new[] { "Normal", "Hidden", "Maximized", "Minimized" }, windowStyle.PossibleValues);
                Assert.Single(executeProcess.Examples);
                var recurse = toolkit.Functions.Single(f => f.Name == "Remove-File").Parameters.Single(p => p.Name == "Recurse");
                Assert.Equal("switch", recurse.DataType);
                // A switch default is kept as the PowerShell literal text $false, not as a bool.
                Assert.Equal("$false", recurse.DefaultValue);

                Assert.Contains(toolkit.EnvironmentVariables, v => v.Name == "envWinDir");
                Assert.Equal("3.8.4", toolkit.Version);
                Assert.True(toolkit.HasSupportFilesDirectory);
                // The sections are compared in order, so they must be listed as they appear in the
                // config file.
                Assert.Equal(new[] { "Toolkit_Options", "MSI_Options", "UI_Options" }, toolkit.Config.Sections.Select(s => s.Name));
                Assert.Equal("integer", toolkit.Config.AllSettings["InstallationUI_Timeout"].DataType);
                Assert.Equal("bool", toolkit.Config.AllSettings["ShowBalloonNotifications"].DataType);
                // Trim lets whitespace around the description text pass.
                Assert.StartsWith("Time in seconds", toolkit.Config.AllSettings["InstallationUI_Timeout"].Description.Trim());
            }
        }

        [Fact]
        public void ConfigSettingIsSavedAndReadBack()
        {
            using (var folder = new TestToolkit())
            {
                // Sets windir for the whole process before the config is loaded.
                System.Environment.SetEnvironmentVariable("windir", folder.Root);
                var config = new PSADTConfig(folder.ConfigPath);
                config.AllSettings["Toolkit_LogPath"].Value = folder.Root;
                // Save writes into the temp copy at ConfigPath; the new PSADTConfig below must
                // then find the value in the file, not in memory.
                config.Save();

                var reread = new PSADTConfig(folder.ConfigPath);
                Assert.Equal(folder.Root, reread.AllSettings["Toolkit_LogPath"].Value);
                // The log directory reported by the config is expected to be exactly the saved
                // Toolkit_LogPath.
                Assert.Equal(folder.Root, reread.GetLogfileDirectory().FullName);
                Assert.Equal("3.8.4", reread.Version);
            }
        }

        [Fact]
        public void ToolkitWithoutExeIsRejected()
        {
            using (var folder = new TestToolkit())
            {
                File.Delete(Path.Combine(folder.ToolkitPath, "Deploy-Application.exe"));
                // ThrowsAny accepts any exception type, including derived ones, so the test only
                // requires that construction fails without the exe.
                Assert.ThrowsAny<System.Exception>(() => new PSADToolkit(folder.ToolkitPath));
            }
        }
    }
}
