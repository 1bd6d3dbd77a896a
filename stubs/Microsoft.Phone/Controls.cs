// Stand-in for the Windows Phone 7 host: Silverlight's System.Windows.Controls.
namespace System.Windows.Controls
{
    public class Control
    {
    }
}
