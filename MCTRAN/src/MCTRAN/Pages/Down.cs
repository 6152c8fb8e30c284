/*
 * Declares the dialog contract: open over a border with a mask, apply or cancel, and raise opening
 * and closed events.
 */
using System.Windows;
using System.Windows.Controls;

namespace MCTRAN.Pages
{
    public delegate void Closed(object sender);
    public delegate void Opening();

    public interface DialogInterface
    {
        bool Apply();
        void Open(Border dialog, Border mask, DialogInterface show);
        void Cancel();
        event Closed OnClosed;
        event Opening OnOpening;
    }
}
