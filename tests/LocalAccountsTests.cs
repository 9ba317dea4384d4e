/*
 * Tests the account picker Form2 of LocalRalvavanAccounts and its program entry point. The first
 * test makes a user through the engine from FenneTroTests and opens the picker directly. It checks
 * the list and the selection the picker sends through the static lorreLixRemotable event. The
 * second test runs the assembly's Main with different arguments through Run, which watches the
 * open forms on a timer to spot a filled picker. Registry2.currentServerType is static state
 * shared by these runs, so the test sets it back to None when it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ElvaLio;
using FenneTro;
using LocalRalvavanAccounts;
using Ralvavan.Config;
using Ralvavan.SQL;
using Xunit;

/// <summary>
/// The account picker against the SQL Server stand-in, which the listing stand-in lists for both
/// engines (see README); accounts are made through FenneTro's SQLEngine.
/// </summary>
public class LocalAccountsTests
{
    [Fact]
    public void ThePickerListsTheAccountsAndSendsThePickToLorreLix()
    {
        Listing.Ensure();
        Remoting.EnsureLorreLix();
        IDbEngine engine = FenneTroTests.Engine();
        string email = FenneTroTests.NewEmail();
        long uid = engine.CreateUser(email, "Ann", "Lee", Utils.MD5Hash2("pw"));
        List<string> picked = new List<string>();
        lorreLixRemotable.AccountsSelectedDelegate pick = delegate(string account) { picked.Add(account); };
        // The handler is removed in finally because the event is static and would otherwise also
        // catch picks made by later tests.
        lorreLixRemotable.accountSelected += pick;
        Form2 picker = new Form2(sqlTypes.MSSQL2005);
        try
        {
            ListView list = (ListView)picker.Controls["listView1"];
            string[] texts = list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();

            Assert.Contains(email + " (ID" + uid + ": Ann Lee)", texts);
            // No row may carry ID 0, and the rows must be in descending current-culture order.
            Assert.DoesNotContain(texts, t => t.Contains("(ID0:"));
            Assert.Equal(texts.OrderByDescending(t => t, StringComparer.CurrentCulture), texts);

            list.Items.Cast<ListViewItem>().First(i => i.Text.StartsWith(email)).Selected = true;
            ((Button)picker.Controls["button1"]).PerformClick();

            // The pick arrives as two calls: the account, then a single space.
            Assert.Equal(new[] { email, " " }, picked);
        }
        finally
        {
            lorreLixRemotable.accountSelected -= pick;
            picker.Dispose();
        }
    }

    [Fact]
    public void TheEngineTypeComesFromTheArgumentElseFromTheRegistry()
    {
        Listing.Ensure();
        FenneTroTests.Engine().CreateUser(FenneTroTests.NewEmail(), "Cy", "Type", Utils.MD5Hash2("pw"));
        string[] missing = { ": We are sorry. Cannot retrieve account list because of missing database engine type information in registry. Please logout and manually enter the account name." };
        // With no engine type in the registry, the argument alone decides. "none", "vistadb" and
        // an unknown word give the missing-type message, "SQL2000" lists accounts, and "quit"
        // shows nothing.
        Registry2.currentServerType = sqlTypes.None;

        Assert.Equal(missing, Run("none"));
        Assert.Equal(missing, Run("vistadb"));
        Assert.Equal(missing, Run("other"));
        Assert.Equal(new[] { "listed" }, Run("SQL2000"));
        Assert.Empty(Run("quit"));

        // Once the registry holds MSSQL2005, the argument "none" no longer blocks the listing.
        Registry2.currentServerType = sqlTypes.MSSQL2005;
        Assert.Equal(new[] { "listed" }, Run("none"));
        // Reset so that later tests see no engine type.
        Registry2.currentServerType = sqlTypes.None;
    }

    /// <summary>
    /// Runs LocalRalvavanAccounts.exe's Main here. A picker that lists accounts is disposed, which
    /// ends its message loop: Done would end it through Application.Exit, which disposes every form
    /// of the test run.
    /// </summary>
    static List<string> Run(string argument)
    {
        List<string> seen = new List<string>();
        Timer end = new Timer();
        end.Interval = 200;
        // Every 200 ms, look for a visible picker that has at least one item. Disposing it ends
        // Main's message loop so that Invoke returns.
        end.Tick += delegate
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form is Form2 && form.Visible && ((ListView)form.Controls["listView1"]).Items.Count > 0)
                {
                    seen.Add("listed");
                    form.Dispose();
                    return;
                }
            }
        };
        end.Start();
        try
        {
            // Main is invoked by reflection on Form2's assembly entry point with one argument. The
            // message-box texts it shows are appended after any "listed" that the timer added
            // during the run.
            seen.AddRange(Dialogs.CloseAll(() => typeof(Form2).Assembly.EntryPoint.Invoke(null, new object[] { new string[] { argument } })));
        }
        finally
        {
            end.Dispose();
        }
        return seen;
    }
}
