using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using PSADTPackageWizard.Model;
using Xunit;

namespace PSADTPackageWizard.Tests
{
    // Tests that set the process-wide windir variable share one collection, so they never run at once.
    [Collection("windir")]
    public class LibraryTests
    {
        [Fact]
        public async System.Threading.Tasks.Task NewPackageIsWrittenAndFound()
        {
            using (var folder = new TestToolkit())
            {
                var source = Path.Combine(folder.Folder("Source"), "setup.txt");
                File.WriteAllText(source, "setup");
                var package = new Package(new PSADToolkit(folder.ToolkitPath)) { PackageName = "Contoso_Notes", ReleaseNotes = "First release" };
                package.Files.Add(new FileInfo(source));
                package.DeploymentScript.AppVendor.Value = "Contoso";
                package.DeploymentScript.RefreshScriptCode();
                var library = folder.Folder("Library");

                await new FilesystemPackageWriter().WriteAsync(package, Path.Combine(library, "Office"));

                var packagePath = Path.Combine(library, "Office", "Contoso_Notes");
                Assert.Equal(packagePath, package.Directory.FullName);
                Assert.True(File.Exists(Path.Combine(packagePath, "Deploy-Application.exe")));
                Assert.True(File.Exists(Path.Combine(packagePath, "AppDeployToolkit", "AppDeployToolkitMain.ps1")));
                Assert.True(File.Exists(Path.Combine(packagePath, "Files", "setup.txt")));
                Assert.Contains("[string]$appVendor = \"Contoso\"", File.ReadAllText(Path.Combine(packagePath, "Deploy-Application.ps1")));
                var releaseNotes = File.ReadAllText(Path.Combine(packagePath, "ReleaseNotes.txt"));
                Assert.StartsWith("First release", releaseNotes);
                Assert.Contains("setup.txt", releaseNotes);
                Assert.Equal(packagePath, package.Toolkit.Directory.FullName);

                Assert.Equal(new[] { packagePath }, await new FilesystemPackageFinder().FindAllAsync(library));
                Assert.Equal(new[] { Path.Combine(library, "Office") }, new FilesystemPackageContainerFinder().FindAll(library));
            }
        }

        [Fact]
        public void ExistingPackageIsUpdatedInPlace()
        {
            using (var folder = new TestToolkit())
            {
                var source = folder.Folder("Source");
                File.WriteAllText(Path.Combine(source, "old.txt"), "old");
                File.WriteAllText(Path.Combine(source, "new.txt"), "new");
                var setup = Directory.CreateDirectory(Path.Combine(source, "Setup"));
                File.WriteAllText(Path.Combine(setup.FullName, "setup.ini"), "ini");
                var package = new Package(new PSADToolkit(folder.ToolkitPath)) { PackageName = "Notes" };
                package.Files.Add(new FileInfo(Path.Combine(source, "old.txt")));
                package.SupportFiles.Add(new FileInfo(Path.Combine(source, "old.txt")));
                var writer = new FilesystemPackageWriter();
                writer.Write(package, folder.Folder("Library"));
                package.Identity.Path = package.Directory.FullName;

                package.Files.Clear();
                package.Files.Add(new FileInfo(Path.Combine(source, "new.txt")));
                package.Directories.Add(setup);
                package.SupportFiles.Clear();
                package.SupportFiles.Add(new FileInfo(Path.Combine(folder.Folder("Other"), "old.txt")));
                File.WriteAllText(package.SupportFiles[0].FullName, "replaced");
                package.ReleaseNotes = "Second release";
                package.DeploymentScript.AppName.Value = "Notes";
                package.DeploymentScript.RefreshScriptCode();
                writer.Write(package);

                var files = Path.Combine(package.Directory.FullName, "Files");
                Assert.False(File.Exists(Path.Combine(files, "old.txt")));
                Assert.True(File.Exists(Path.Combine(files, "new.txt")));
                Assert.True(File.Exists(Path.Combine(files, "Setup", "setup.ini")));
                Assert.Equal(new[] { Path.Combine(files, "new.txt") }, package.Files.Select(f => f.FullName));
                Assert.StartsWith("Second release", File.ReadAllText(Path.Combine(package.Directory.FullName, "ReleaseNotes.txt")));
                Assert.Contains("[string]$appName = \"Notes\"", File.ReadAllText(Path.Combine(package.Directory.FullName, "Deploy-Application.ps1")));
                Assert.Equal("replaced", File.ReadAllText(Path.Combine(package.Directory.FullName, "SupportFiles", "old.txt")));
            }
        }

        [Fact]
        public void PackageNameWrittenBackKeepsOneSuffix()
        {
            var package = new Package("Notes", "") { NameSuffix = "-x64" };
            package.PackageName = package.PackageName;
            Assert.Equal("Notes", package.Name);
            Assert.Equal("Name: Notes-x64", package.ToString());
        }

        [Fact]
        public void FindersRejectAMissingLibrary()
        {
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Assert.Throws<DirectoryNotFoundException>(() => new FilesystemPackageFinder().FindAll(missing));
            Assert.Throws<DirectoryNotFoundException>(() => new FilesystemPackageContainerFinder().FindAll(missing));
        }

        [Fact]
        public void MultiKeyDictionaryFindsByEitherKeyAndKeepsOrder()
        {
            var dictionary = new MultiKeyDictionary<Guid, string, string>();
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            dictionary.Add(first, "/a", "A");
            dictionary.Add(second, "/b", "B");

            string found;
            Assert.True(dictionary.TryGetValue("/b", out found));
            Assert.Equal("B", found);
            Assert.Equal(new[] { "A", "B" }, dictionary.Values);

            dictionary.Values.RemoveAt(0);
            Assert.Equal(2, dictionary.Count);
            Assert.True(dictionary.Remove(first));
            Assert.False(dictionary.TryGetValue("/a", out found));
            Assert.False(dictionary.ContainsKey(first));
            Assert.Throws<ArgumentException>(() => dictionary.Add(Guid.NewGuid(), "/b", "C"));
        }

        [Fact]
        public void RunbookSavesAndLoadsItsPackages()
        {
            using (var folder = new TestToolkit())
            {
                var document = new XmlDocument();
                var element = document.CreateElement("Runbook");
                document.AppendChild(element);
                var runbook = new Runbook(element) { Name = "Office", Description = "Office packages" };
                var packagePath = Path.Combine(folder.Root, "Office-x64");
                Directory.Move(folder.ToolkitPath, packagePath);
                runbook.AddPackage(new Package(packagePath));
                runbook.Save();

                var loaded = new Runbook(element);
                loaded.Load();
                Assert.Equal("Office", loaded.Name);
                Assert.Equal("Office packages", loaded.Description);
                Assert.Equal(packagePath, loaded.Packages.Single().Directory.FullName);
                Assert.Equal("Office", loaded.Packages.Single().Name);
                Assert.Equal("Office-x64", loaded.Packages.Single().PackageName);

                Directory.Delete(packagePath, true);
                var broken = new Runbook(element);
                Assert.Throws<Exception>(() => broken.Load());
                Assert.Empty(broken.Packages);
            }
        }

        [Fact]
        public void RunbookRecordsAPackageWhoseProcessCannotStart()
        {
            using (var folder = new TestToolkit())
            {
                var runbook = new Runbook(new XmlDocument().CreateElement("Runbook"));
                runbook.AddPackage(new Package(folder.ToolkitPath));
                runbook.Packages[0].DeploymentScript.AppVendor.Value = "Contoso";
                File.Delete(Path.Combine(folder.ToolkitPath, "Deploy-Application.exe"));
                // The toolkit's log folder is "$envWinDir\Logs\Software".
                Environment.SetEnvironmentVariable("windir", folder.Root);
                Directory.CreateDirectory(folder.Root + "\\Logs\\Software");
                var executer = new RunbookExecuter { UseDeployApplicationExe = true };
                executer.SetRunbook(runbook);

                executer.Execute();

                var result = executer.Result.PackageExecutionResults.Single();
                Assert.NotNull(result.Error);
                Assert.False(result.Success);
                Assert.False(result.IsExecuting);
                Assert.False(executer.Result.Success);
                Assert.False(executer.IsExecuting);
            }
        }
    }
}
