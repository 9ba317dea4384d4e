using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using CherryTomato_Server;
using RALVAVAN.lorreLix;

/// <summary>
/// Test helper: lorreLix's Form_Main as the program has it after its licence check, which ends
/// the program here: the form without its constructor, with its field values, its remoting
/// endpoint, InitializeComponent and Form_Main_Load run. One for the whole test run.
/// </summary>
public static class LorreLix
{
    static Form_Main main;

    public static Form_Main Main
    {
        get
        {
            if (main == null)
            {
                Remoting.EnsureLorreLix();
                // Form_Main_Load looks for its tools through these Windows variables.
                Environment.SetEnvironmentVariable("ProgramFiles", Path.GetTempPath());
                Environment.SetEnvironmentVariable("ProgramFiles(x86)", Path.GetTempPath());
                main = (Form_Main)FormatterServices.GetUninitializedObject(typeof(Form_Main));
                typeof(Form).GetConstructor(Type.EmptyTypes).Invoke(main, null);
                Set("licenseform", new MainForm(lorreLixProductPackage.Exchange));
                Set("serverList_", new ArrayList());
                Set("timer1", new System.Timers.Timer());
                Set("timer2", new System.Timers.Timer());
                Call("InitializeComponent");
                Call("Form_Main_Load", main, EventArgs.Empty);
            }
            return main;
        }
    }

    public static T Get<T>(string field)
    {
        return (T)typeof(Form_Main).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Main);
    }

    public static void Set(string field, object value)
    {
        typeof(Form_Main).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(main, value);
    }

    public static object Call(string method, params object[] args)
    {
        try
        {
            MethodInfo found = Array.Find(typeof(Form_Main).GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance),
                m => m.Name == method && m.GetParameters().Length == args.Length);
            return found.Invoke(main, args);
        }
        catch (TargetInvocationException e)
        {
            throw e.InnerException;
        }
    }

    /// <summary>
    /// Makes a remote call from another thread while this thread, the windows' own, pumps
    /// messages, as lorreLix's message loop does; Form_Main's handlers wait for that.
    /// </summary>
    public static void Remote(Action call)
    {
        Exception error = null;
        Thread client = new Thread(delegate()
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                error = e;
            }
        });
        client.Start();
        while (client.IsAlive)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        // What the call queued to the windows runs now.
        Application.DoEvents();
        if (error != null)
        {
            throw error;
        }
    }
}
