/*
 * Defines the view side of an SQL item picker, which raises selection-complete and cancel events
 * and is fed items, busy state and messages.
 */
using System;
using System.Collections.Generic;

namespace ServerConfigCheck.SQLBrowse
{
    public interface ISQLPickerView
    {
        event EventHandler RequestSelectionComplete;
        event EventHandler RequestCancel;

        List<string> ItemList { set;}
        string SelectedItem { get; }
        bool UIBusy { set; }
        string StartupMessage { set; }
        void ShowErrorMessage(string Message);

    }
}
