// Stand-in for Ionic.Utils.FolderBrowserDialogEx: hands on to the WinForms FolderBrowserDialog.
using System;
using System.Windows.Forms;

namespace Ionic.Utils
{
    public class FolderBrowserDialogEx : IDisposable
    {
        readonly FolderBrowserDialog Dialog = new FolderBrowserDialog();

        public bool ShowNewFolderButton { get => Dialog.ShowNewFolderButton; set => Dialog.ShowNewFolderButton = value; }
        public string SelectedPath { get => Dialog.SelectedPath; set => Dialog.SelectedPath = value; }
        public string Description { get => Dialog.Description; set => Dialog.Description = value; }

        public DialogResult ShowDialog() => Dialog.ShowDialog();
        public DialogResult ShowDialog(IWin32Window owner) => Dialog.ShowDialog(owner);

        public void Dispose() => Dialog.Dispose();
    }
}
