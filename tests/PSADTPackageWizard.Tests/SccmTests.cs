/*
 * Exercises the import data used for application import and deployment. The tests cover field
 * validation for the import and deploy modes, switching between device and user collections, and
 * building the availability time from separate hour and minute values. They also check the
 * detection script made for each detection method. The last test checks that the deploy view model
 * gathers distinct packages from messages and validates all of them before running anything.
 */
using System;
using System.Linq;
using PSADTPackageWizard.Model;
using PSADTPackageWizard.ViewModel;
using Xunit;

namespace PSADTPackageWizard.Tests
{
    public class SccmTests
    {
        /// <summary>
        /// Fills only the fields import validation needs, so the deploy-only fields stay empty and
        /// fail once the deploy checks run.
        /// </summary>
        static SccmApplicationImportData ValidImport()
        {
            return new SccmApplicationImportData
            {
                Server = "cm01.example.test", SiteCode = "PS1", ContentSharePath = "\\\\cm01\\content", Collection = "All Workstations",
                DetectionMethod = "File Path", DetectionFilePath = "C:\\Notes\\notes.exe", DoValidation = true
            };
        }

        [Fact]
        public void ImportAndDeployValidationCheckTheirFields()
        {
            // With no ValidationType set, Validate reports nothing, even though every field is
            // empty.
            var data = new SccmApplicationImportData();
            data.Validate();
            Assert.False(data.HasErrors);

            data = ValidImport();
            data.ValidationType = "import";
            data.Validate();
            Assert.False(data.HasErrors);

            // Deploy mode adds checks on availability, deployment method and distribution point
            // group, while the import fields still pass.
            data.ValidationType = "deploy";
            data.Validate();
            foreach (var property in new[] { "AvailableAt", "AvailableEndsAtHour", "DeploymentMethod", "DistributionPointGroup" })
                Assert.NotEmpty(data.GetErrors(property).Cast<string>());
            Assert.Empty(data.GetErrors("Server").Cast<string>());

            data.DistributionPointGroup = "All DPs";
            data.DeploymentMethod = "Required";
            data.AvailableAt = new DateTime(2026, 12, 15);
            data.AvailableEndsAt = new DateTime(2026, 12, 20);
            data.Validate();
            Assert.False(data.HasErrors);

            // A user name makes the domain required, and registry value detection needs a value
            // name. ValidationErrors keeps keys with empty lists, hence the Count filter, and the
            // keys are sorted for a stable comparison.
            data.AccountUserName = "admin";
            data.DetectionMethod = "Registry Value";
            data.DetectionRegistryKeyPath = "HKEY_LOCAL_MACHINE\\Software\\Notes";
            data.Validate();
            Assert.Equal(new[] { "AccountDomain", "DetectionRegistryValueName" }, data.ValidationErrors.Where(e => e.Value.Count > 0).Select(e => e.Key).OrderBy(k => k));
        }

        [Fact]
        public void SwitchingTheCollectionTypeKeepsEachCollectionAndClearsTheMethod()
        {
            // Each collection type keeps its own name, and Collection shows the one that is
            // selected.
            var data = new SccmApplicationImportData { DeviceCollection = "All Workstations", UserCollection = "All Users" };
            data.IsDeviceCollection = true;
            Assert.Equal("All Workstations", data.Collection);
            data.DeploymentMethod = "Required";

            // Switching to the user collection brings back "All Users" and resets DeploymentMethod
            // to an empty string.
            data.IsUserCollection = true;
            Assert.Equal("All Users", data.Collection);
            Assert.Equal("", data.DeploymentMethod);
            // While the user type is selected, writing Collection goes into UserCollection, so
            // switching back leaves "Pilot Users" stored there.
            data.Collection = "Pilot Users";

            data.IsDeviceCollection = true;
            Assert.Equal("All Workstations", data.Collection);
            Assert.Equal("Pilot Users", data.UserCollection);
        }

        [Fact]
        public void AvailabilityTimeComesFromTheHourAndMinute()
        {
            var data = new SccmApplicationImportData { AvailableAtHour = 14, AvailableAtMinute = 30 };
            // Only the date of the assigned value is kept, and the time comes from hour and
            // minute: 9:00 becomes 14:30. Changing the hour to 8 then gives 8:30 on the same day.
            data.AvailableAt = new DateTime(2026, 12, 15, 9, 0, 0);
            Assert.Equal(new DateTime(2026, 12, 15, 14, 30, 0), data.AvailableAt);
            data.AvailableAtHour = 8;
            Assert.Equal(new DateTime(2026, 12, 15, 8, 30, 0), data.AvailableAt);
        }

        [Theory]
        [InlineData("File Path", "if (Test-Path -LiteralPath \"C:\\Notes\\notes.exe\" -PathType Leaf) { Write-Output \"Installed\" }")]
        [InlineData("Registry Key", "if (Test-Path -LiteralPath \"Registry::HKEY_LOCAL_MACHINE\\Software\\Notes\") { Write-Output \"Installed\" }")]
        [InlineData("Registry Value", "if ((Get-ItemProperty -LiteralPath \"Registry::HKEY_LOCAL_MACHINE\\Software\\Notes\" -Name \"Version\" -ErrorAction SilentlyContinue).\"Version\" -eq \"2.1\") { Write-Output \"Installed\" }")]
        [InlineData("Custom PowerShell Code", "Get-Notes")]
        public void DetectionMethodsBecomeDetectionCode(string method, string code)
        {
            var data = new SccmApplicationImportData
            {
                DetectionMethod = method, DetectionFilePath = "C:\\Notes\\notes.exe", DetectionRegistryKeyPath = "HKEY_LOCAL_MACHINE\\Software\\Notes",
                DetectionRegistryValueName = "Version", DetectionRegistryValueContent = "2.1", DetectionCustomCode = "Get-Notes"
            };
            // The strings must match exactly. Registry paths get the "Registry::" prefix, and
            // custom code is passed through unchanged.
            Assert.Equal(code, SccmImportViewModel.CreateDetectionCode(data));
        }

        [Fact]
        public void DeployValidatesEveryPackageBeforeRunningAny()
        {
            using (var folder = new TestToolkit())
            {
                var deploy = new SccmDeployViewModel(new BaseParentViewModel());
                var first = new Package(folder.ToolkitPath);
                var second = new Package(folder.ToolkitPath);
                Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.DeployPackageInSccm), first);
                Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.DeployPackageInSccm), second);
                // The second message for the first package adds nothing, so the list keeps one
                // entry per package in arrival order.
                Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.DeployPackageInSccm), first);
                Assert.Equal(new[] { first, second }, deploy.Packages.Select(p => p.Package));
                Assert.Equal(folder.ToolkitPath, deploy.Packages[0].SccmApplicationImportData.PackagePath);

                var valid = deploy.Packages[0].SccmApplicationImportData;
                valid.Server = "cm01"; valid.SiteCode = "PS1"; valid.ContentSharePath = "\\\\cm01\\content"; valid.Collection = "All Workstations";
                valid.DetectionMethod = "Custom PowerShell Code"; valid.DetectionCustomCode = "Get-Notes"; valid.DistributionPointGroup = "All DPs";
                valid.DeploymentMethod = "Required"; valid.AvailableAt = DateTime.Today; valid.AvailableEndsAt = DateTime.Today.AddDays(1);

                // Only the first package is complete. The run validates both, selects the failing
                // second package and starts nothing, so there are no results and IsRunning stays
                // false.
                deploy.RunCommand.Execute(null);

                Assert.Same(deploy.Packages[1], deploy.SelectedPackage);
                Assert.False(valid.HasErrors);
                Assert.True(deploy.Packages[1].SccmApplicationImportData.HasErrors);
                Assert.Empty(deploy.Results);
                Assert.False(deploy.IsRunning);

                var canceled = false;
                // The listener is registered before cancelling, because cancel clears the package
                // list and sends the canceled message.
                Communicator.Register(new ViewModelMessage(ViewModelMessages.DeployPackageInSccmCanceled), _ => canceled = true);
                deploy.CancelCommand.Execute(null);
                Assert.Empty(deploy.Packages);
                Assert.True(canceled);
            }
        }
    }
}
