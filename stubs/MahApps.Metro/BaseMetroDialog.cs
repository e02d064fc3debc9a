// Stand-in for MahApps.Metro's BaseMetroDialog (not served here): a plain content control that the
// kiosk's window lays over its pages while the dialog is shown.
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public class BaseMetroDialog : ContentControl
    {
    }
}
