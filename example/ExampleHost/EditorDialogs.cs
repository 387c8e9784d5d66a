using System;
using System.Linq;
using UnityEditor;

namespace ExampleHost
{
    // The host as the user of the editor SDK's native dialogs (the IdP list and the web view of agreement and sign-in
    // pages): it shows what is open, picks an IdP, types into the page's form and sends it, or closes the dialog.
    // Each waits up to 5 s for the SDK to open a dialog, then runs the frames that bring the answer back.
    public partial class Globals
    {
        /// <summary>What the SDK shows: the IdP list with its items, or the web view with its page title and address.</summary>
        public string Dialog() => WaitForDialog()?.ToString() ?? "no dialog";

        /// <summary>Picks an item of the open list, e.g. Pick("guest").</summary>
        public void Pick(string item)
        {
            WaitForDialog();
            EditorNativeDialogs.Pick(item);
            Wait(0.5f);
        }

        /// <summary>Types the fields into the open page's form and sends it, e.g. Submit("service=y", "privacy=y").</summary>
        public void Submit(params string[] fields)
        {
            WaitForDialog();
            EditorNativeDialogs.Submit(fields.Select(f => f.Split(new[] { '=' }, 2)).ToDictionary(f => f[0], f => f.Length > 1 ? f[1] : ""));
            Wait(0.5f);
        }

        /// <summary>Signs in on the open sign-in page with the id and password.</summary>
        public void SignIn(string id, string password) => Submit("id=" + id, "password=" + password);

        /// <summary>Closes the open dialog (the SDK gets "close").</summary>
        public void CloseDialog()
        {
            WaitForDialog();
            EditorNativeDialogs.Close();
            Wait(0.5f);
        }

        static EditorNativeDialogs.Dialog WaitForDialog()
        {
            var end = DateTime.UtcNow.AddSeconds(5);
            while (EditorNativeDialogs.Current == null && DateTime.UtcNow < end)
                Program.RunFrames(0.05f);
            return EditorNativeDialogs.Current;
        }
    }
}
