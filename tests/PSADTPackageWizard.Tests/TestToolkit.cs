/*
 * Gives each test a private folder under the system temp path, named by a fresh GUID, and fills it
 * with a copy of the repository's stubs/PSAppDeployToolkit tree. Dispose deletes the whole folder,
 * so tests create it in a using block. The path properties are all derived from Root.
 */
using System;
using System.IO;

namespace PSADTPackageWizard.Tests
{
    /// <summary>
    /// A temp folder holding a copy of the stand-in toolkit, with the template's author filled in
    /// (under Mono the Windows identity has no DOMAIN\user name to default to).
    /// </summary>
    public sealed class TestToolkit : IDisposable
    {
        /// <summary>
        /// Set once per instance; the "N" format is 32 hex digits without hyphens, so parallel
        /// tests never share a folder.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "PSADTPackageWizardTests", Guid.NewGuid().ToString("N"));
        public string ToolkitPath => Path.Combine(Root, "Toolkit");
        public string TemplatePath => Path.Combine(ToolkitPath, "Deploy-Application.ps1");
        public string ConfigPath => Path.Combine(ToolkitPath, "AppDeployToolkit", "AppDeployToolkitConfig.xml");

        public TestToolkit()
        {
            Copy(Path.Combine(RepositoryRoot(), "stubs", "PSAppDeployToolkit"), ToolkitPath);
            // The template is rewritten in the copy, after Copy has run, so the repository
            // template keeps its placeholder.
            File.WriteAllText(TemplatePath, File.ReadAllText(TemplatePath).Replace("<author name>", "tester"));
        }

        public string Folder(string name)
        {
            // CreateDirectory returns the existing directory when it is already there, so asking
            // for the same name twice is harmless.
            return Directory.CreateDirectory(Path.Combine(Root, name)).FullName;
        }

        public static string RepositoryRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
            return dir.FullName;
        }

        static void Copy(string source, string target)
        {
            Directory.CreateDirectory(target);
            // Files are copied before recursing into subfolders. File.Copy does not overwrite,
            // which suits a freshly created target.
            foreach (var file in Directory.GetFiles(source)) File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(source)) Copy(dir, Path.Combine(target, Path.GetFileName(dir)));
        }

        public void Dispose()
        {
            // The Exists check makes a second Dispose do nothing.
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
        }
    }
}
