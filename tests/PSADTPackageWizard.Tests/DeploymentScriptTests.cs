using System.IO;
using System.Linq;
using PSADTPackageWizard.Model;
using Xunit;

namespace PSADTPackageWizard.Tests
{
    public class DeploymentScriptTests
    {
        [Fact]
        public void EditedVariablesAndSectionsAreWrittenAndReadBack()
        {
            using (var folder = new TestToolkit())
            {
                var package = new Package(new PSADToolkit(folder.ToolkitPath));
                var script = package.DeploymentScript;
                Assert.Equal("tester", script.AppScriptAuthor.Value);
                Assert.Equal("Application", script.PackageType.Value);

                script.AppVendor.Value = "Contoso";
                script.AppName.Value = "Notes";
                script.AppVersion.Value = "2.1";
                script.AppRevisionNumber = 3;
                script.PackageName.Value = "Contoso_Notes_2.1";
                script.InstallationScriptCode = "Execute-Process -Path 'setup.exe' -Parameters '/S'\n\t\t";
                script.PostUninstallationScriptCode = "Remove-File -Path 'C:\\Notes'\n\t\t";
                script.RefreshScriptCode();

                Assert.Contains("[string]$appVendor = \"Contoso\"", script.ScriptCode);
                Assert.Contains("[string]$appRevision = \"03\"", script.ScriptCode);
                Assert.Contains("## Variables: Package", script.ScriptCode);

                script.AppVendor.Value = "changed";
                script.InstallationScriptCode = "";
                script.RefreshScriptCodeParts();

                Assert.Equal("Contoso", script.AppVendor.Value);
                Assert.Equal("Notes", script.AppName.Value);
                Assert.Equal(3, script.AppRevisionNumber);
                Assert.Equal("Contoso_Notes_2.1", script.PackageName.Value);
                Assert.StartsWith("Execute-Process -Path 'setup.exe'", script.InstallationScriptCode);
                Assert.StartsWith("Remove-File -Path 'C:\\Notes'", script.PostUninstallationScriptCode);
                Assert.StartsWith("[string]$installPhase = 'Pre-Installation'", script.PreInstallationScriptCode.Trim());
            }
        }

        [Fact]
        public void CustomVariablesAreAddedAndRemoved()
        {
            using (var folder = new TestToolkit())
            {
                var script = new PSADTDeploymentScript(folder.TemplatePath);
                var custom = new PSADTAppVariable("installDir", "C:\\Notes");

                script.AddCustomVariable(custom);
                script.AddCustomVariable(new PSADTAppVariable("appName", "ignored"));
                Assert.Contains("[string]$installDir = \"C:\\Notes\"", script.ScriptCode);
                Assert.Single(script.CustomVariables);

                script.RefreshScriptCodeParts();
                Assert.Equal("C:\\Notes", script.CustomVariables.Single().Value);

                script.RemoveCustomVariable(script.CustomVariables.Single());
                Assert.DoesNotContain("installDir", script.ScriptCode);
                Assert.Empty(script.CustomVariables);
                Assert.Equal("", script.AppName.Value);
            }
        }

        [Fact]
        public void SectionsAreWrittenWhenTheTemplateLacksOne()
        {
            using (var folder = new TestToolkit())
            {
                File.WriteAllText(folder.TemplatePath, File.ReadAllText(folder.TemplatePath).Replace("##* PRE-UNINSTALLATION", ""));
                var script = new PSADTDeploymentScript(folder.TemplatePath);
                script.InstallationScriptCode = "Execute-Process -Path 'setup.exe'\n\t\t";
                script.RefreshScriptCode();
                Assert.Contains("Execute-Process -Path 'setup.exe'", script.ScriptCode);
            }
        }

        [Fact]
        public void TemplateMissingARequiredVariableIsRejected()
        {
            using (var folder = new TestToolkit())
            {
                File.WriteAllText(folder.TemplatePath, File.ReadAllText(folder.TemplatePath).Replace("[string]$appVersion = ''", ""));
                Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => new PSADTDeploymentScript(folder.TemplatePath));
            }
        }

        [Theory]
        [InlineData("appVendor", "  ", false)]
        [InlineData("appVendor", "Contoso (EU)", true)]
        [InlineData("appVendor", "Contoso!", false)]
        [InlineData("appName", "", false)]
        [InlineData("appName", "Notes/Pro", false)]
        [InlineData("appVersion", "2.1 beta_3", true)]
        [InlineData("appVersion", "2,1", false)]
        [InlineData("appLang", "EN", true)]
        [InlineData("appLang", "any", true)]
        [InlineData("appLang", "ENG", false)]
        [InlineData("appScriptAuthor", "", false)]
        public void ApplicationVariablesAreValidated(string name, string value, bool valid)
        {
            var variable = new PSADTAppVariable(name, value);
            variable.Validate("Value");
            Assert.Equal(valid, !variable.HasErrors);
        }

        [Fact]
        public void ScriptReportsTheFirstErrorOfEachCheckedVariable()
        {
            using (var folder = new TestToolkit())
            {
                var script = new PSADTDeploymentScript(folder.TemplatePath);
                script.Validate();
                Assert.Equal(new[] { "AppName", "AppVendor", "AppVersion" }, script.ValidationErrors.Keys.OrderBy(k => k));

                script.AppVendor.Value = "Contoso";
                script.AppName.Value = "Notes";
                script.AppVersion.Value = "1.0";
                script.Validate();
                Assert.False(script.HasErrors);
            }
        }
    }
}
