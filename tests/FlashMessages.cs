using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RALVAVAN.Message;

/// <summary>
/// Test helper: the shared notice window of lorreLixMessages and what it shows.
/// </summary>
public static class FlashMessages
{
    public static Form Window
    {
        get { return (Form)typeof(lorreLixMessages).GetField("flashmessage", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
    }

    /// <summary>
    /// Waits up to five seconds for the notice to be shown (or hidden) with the text.
    /// </summary>
    public static bool WaitFor(bool visible, string text)
    {
        for (int i = 0; i < 100; i++)
        {
            Form window = Window;
            if (window.Visible == visible && (text == null || window.Controls[0].Text == text))
            {
                return true;
            }
            Application.DoEvents();
            Thread.Sleep(50);
        }
        return false;
    }
}
