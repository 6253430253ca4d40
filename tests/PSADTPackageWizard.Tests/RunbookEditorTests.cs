/*
 * Checks that the runbook editor, after an AddRunbook message, sits in its parent's child view
 * models under its type name, holds the sent runbook, and allows saving only while the runbook has
 * a non-empty name and at least one package.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using PSADTPackageWizard.Model;
using PSADTPackageWizard.ViewModel;
using Xunit;

namespace PSADTPackageWizard.Tests
{
    public class RunbookEditorTests
    {
        [Fact]
        public void RunbookWithoutNameOrPackagesCannotBeSaved()
        {
            using (var folder = new TestToolkit())
            {
                // The main window's constructor needs WPF, so the parent is made without it.
                var main = (MainWindowViewModel)FormatterServices.GetUninitializedObject(typeof(MainWindowViewModel));
                // The uninitialized parent has no dictionary, so one is set by hand for the editor
                // to be found in.
                main.ChildViewModels = new Dictionary<string, BaseChildViewModel>();
                var editor = new RunbookEditorViewModel(main);
                var document = new XmlDocument();
                var runbook = new Runbook(document.CreateElement("Runbook"));

                // The message reaches the editor through the static Communicator, with the runbook
                // as its payload.
                Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.AddRunbook), runbook);
                Assert.Same(editor, main.ChildViewModels["RunbookEditorViewModel"]);
                Assert.Same(runbook, editor.Runbook);
                Assert.False(editor.SaveRunbookCommand.CanExecute(null));
                runbook.Name = "Office";
                Assert.False(editor.SaveRunbookCommand.CanExecute(null));
                runbook.AddPackage(new Package(folder.ToolkitPath));
                Assert.True(editor.SaveRunbookCommand.CanExecute(null));
                // Saving is rechecked on every CanExecute call, so clearing the name turns it off
                // again even with a package present.
                runbook.Name = "";
                Assert.False(editor.SaveRunbookCommand.CanExecute(null));
            }
        }
    }
}
