using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// Test helper: runs an action on this thread and closes every modal dialog it opens (message
/// boxes included), returning "caption: text" for each.
/// </summary>
public static class Dialogs
{
    public static List<string> CloseAll(Action action)
    {
        List<string> texts = new List<string>();
        Timer timer = new Timer();
        timer.Interval = 100;
        timer.Tick += delegate
        {
            List<Form> forms = new List<Form>();
            foreach (Form form in Application.OpenForms)
            {
                forms.Add(form);
            }
            foreach (Form form in forms)
            {
                if (form.Modal)
                {
                    // Mono's message box draws its text itself and keeps it in this field.
                    FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    texts.Add(form.Text + ": " + (field != null ? field.GetValue(form) : ""));
                    form.Close();
                }
            }
        };
        timer.Start();
        try
        {
            action();
        }
        finally
        {
            timer.Stop();
            timer.Dispose();
        }
        return texts;
    }
}
