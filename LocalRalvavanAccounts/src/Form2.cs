/*
 * Shows a small topmost window that lists the user accounts stored in a local SQL Server or
 * VistaDB database and passes the one the user picks to another process over .NET Remoting. The
 * constructor settles the engine type, falling back to the registry, then builds the controls,
 * wires the handlers and shows the window. Showing it fires Load, which fills the list through
 * getAccountNames. Selecting a row raises useraccount_click, whose handler cuts the display text
 * back to the email before sending it. A user close, Done or Logout either ends the application or
 * sends a single space in place of an account.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using ElvaLio;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Ralvavan.SQL;
using Ralvavan.Config;
using System.Data;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting;

namespace LocalRalvavanAccounts
{
    public class Form2 : Form
    {

        // TerminateProcesses makes one only to read account IDs through getUserIDs: no window.
        public Form2()
        {
        }

        /// <summary>
        /// An engine type of None falls back to the registry value. If that is also None, a message
        /// is shown and the constructor returns before InitializeComponent, so this instance never
        /// gets its controls or handlers.
        /// </summary>
        public Form2(sqlTypes sqltype_)
        {
            this.sqltype = sqltype_;
            if (sqltype_ == sqlTypes.None)
            {
                this.sqltype = Ralvavan.Config.Registry2.currentServerType;
            }
            if(sqltype == sqlTypes.None)
            {
                MessageBox.Show("We are sorry. Cannot retrieve account list because of missing database engine type information in registry. Please logout and manually enter the account name.");
                // Returning here skips every step below, including Show, so the caller receives a
                // form with null controls.
                this.Close();
                return;
            }
      
            InitializeComponent();
            

            // A single column; Form2_Load adds items that carry only Text, and that text appears
            // in this column.
            this.listView1.Columns.Add("Accounts", 220, HorizontalAlignment.Center);
                   
            // Handlers are attached before Show because Show fires Load. Load can raise
            // useraccount_click through getAccountNames, and raising the event with no subscriber
            // would throw.
            this.FormClosing += new FormClosingEventHandler(Form2_FormClosing);

            this.useraccount_click += new UserSelectEventHandler(Form2_useraccount_click);
            this.formCloseEvent += new FormClosedByUser(Form2_formCloseEvent);        

            Show();
            Activate();
        }

        /// <summary>
        /// Both a user close and the Done button end here, so either one ends the whole
        /// application, not just this window.
        /// </summary>
        void Form2_formCloseEvent()
        {
            Application.Exit();
            
        }

        void Form2_useraccount_click(string text)
        {
            try
            {
               
                int pr = text.IndexOf("(");
                if (pr > -1 && pr < text.Length)
                {
                    text = text.Substring(0, pr);
                    text = text.Trim();
                }


                // A null interface means no Remoting client is available, so the user is told and
                // nothing is sent.
                lorreLixInterface iface = lorreLixRemotable.Client_userPickAccount();
              if (iface == null)
              {
                  MessageBox.Show(".NET Remoting channel Failure. Unable to send the selected account\"" + text + "\". Error#:LocalRalvavanAccounts 0804162355");
                  return;
              }

              try
              {
                  // Failures of the remote call itself are caught here. The outer catch covers
                  // failures before it, such as getting the proxy.
                  iface.userPickAccount(text);

              }
              catch
              {
                  MessageBox.Show(".NET Remoting channel Failure. Unable to send the selected account\"" +text+ "\". Error#:LocalRalvavanAccounts 0804162355");

                  return;
              }

              
            }
            catch
            {
                MessageBox.Show("Failed to notify RALVAVAN Browser the selected account:"+text+". Error#:LocalRalvavanAccounts 0804162358");
            }
        }

        /// <summary>
        /// Only user-initiated closes are intercepted. formCloseEvent runs first, then the close is
        /// cancelled and the window hidden, so this close does not dispose the form. Every other
        /// close reason passes through untouched.
        /// </summary>
        void Form2_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                this.formCloseEvent();

              e.Cancel = true;
              this.Visible = false;
                

            }
        }

        #region Delegates

        /// <summary>
        /// Raised directly, without a null check, so it needs a subscriber. Only the constructor
        /// that takes an engine type attaches one.
        /// </summary>
        public delegate void UserSelectEventHandler(string text);
        public event UserSelectEventHandler useraccount_click;




        public delegate void FormClosedByUser();
        public event FormClosedByUser formCloseEvent;


        /// <summary>
        /// Raised only by f_signInOK, right after the window is hidden.
        /// </summary>
        public delegate void LoginOk();
        public event LoginOk loginOk;

        #endregion


        #region InitializeComponent

        private ListView listView1;
        private Button button_ManageAccounts;
        private Button button_done;
        private System.ComponentModel.Container components;
        private Button button1;
        private RichTextBox richTextBox1;

        /// <summary>
        /// Disposes the designer container when disposing; the controls in Controls are disposed by
        /// the base Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the window and wires Load, the list's SelectedIndexChanged and the three button
        /// clicks. Every handler below is reached through these bindings.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form2));
            listView1 = new ListView();
            button_ManageAccounts = new Button();
            button_done = new Button();
            richTextBox1 = new RichTextBox();
            button1 = new Button();
            SuspendLayout();
            // 
            // listView1
            // 
            listView1.Location = new Point(8, 59);
            listView1.Name = "listView1";
            listView1.Size = new Size(232, 186);
            listView1.TabIndex = 0;
            listView1.UseCompatibleStateImageBehavior = false;
            listView1.View = View.Details;
            listView1.SelectedIndexChanged += new EventHandler(listView1_SelectedIndexChanged);
            // 
            // button_ManageAccounts
            // 
            button_ManageAccounts.BackColor = Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            button_ManageAccounts.FlatStyle = FlatStyle.Popup;
            button_ManageAccounts.Location = new Point(125, 270);
            button_ManageAccounts.Name = "button_ManageAccounts";
            button_ManageAccounts.Size = new Size(113, 37);
            button_ManageAccounts.TabIndex = 2;
            button_ManageAccounts.Text = "Edit, add or delete an account";
            button_ManageAccounts.UseVisualStyleBackColor = false;
            button_ManageAccounts.Click += new EventHandler(button_ManageAccounts_Click);
            // 
            // button_done
            // 
            button_done.BackColor = SystemColors.Control;
            button_done.FlatStyle = FlatStyle.Popup;
            button_done.Location = new Point(32, 260);
            button_done.Name = "button_done";
            button_done.Size = new Size(64, 23);
            button_done.TabIndex = 3;
            button_done.Text = "Done";
            button_done.UseVisualStyleBackColor = false;
            button_done.Click += new EventHandler(button_done_Click);
            // 
            // richTextBox1
            // 
            richTextBox1.BackColor = Color.FromArgb(((int)(((byte)(173)))), ((int)(((byte)(217)))), ((int)(((byte)(132)))));
            richTextBox1.BorderStyle = BorderStyle.None;
            richTextBox1.Location = new Point(12, 12);
            richTextBox1.Name = "richTextBox1";
            richTextBox1.Size = new Size(226, 41);
            richTextBox1.TabIndex = 4;
            richTextBox1.Text = "Accounts available in your Local RALVAVAN server. Double click one of the account to login in.";
            // 
            // button1
            // 
            button1.BackColor = Color.LightSteelBlue;
            button1.FlatStyle = FlatStyle.Popup;
            button1.Location = new Point(32, 301);
            button1.Name = "button1";
            button1.Size = new Size(64, 23);
            button1.TabIndex = 5;
            button1.Text = "Logout";
            button1.UseVisualStyleBackColor = false;
            button1.Click += new EventHandler(button1_Click);
            // 
            // Form2
            // 
            AutoScaleBaseSize = new Size(5, 13);
            BackColor = Color.FromArgb(((int)(((byte)(173)))), ((int)(((byte)(217)))), ((int)(((byte)(132)))));
            ClientSize = new Size(250, 336);
            Controls.Add(button1);
            Controls.Add(richTextBox1);
            Controls.Add(button_done);
            Controls.Add(button_ManageAccounts);
            Controls.Add(listView1);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Icon = ((Icon)(resources.GetObject("$this.Icon")));
            Name = "Form2";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "Local RALVAVAN Accounts";
            TopMost = true;
            Load += new EventHandler(Form2_Load);
            ResumeLayout(false);

        }

       


        #endregion


        /// <summary>
        /// Static, so it is shared by every Form2 instance. It holds the full display string of the
        /// last single selection, not the trimmed email that is sent.
        /// </summary>
        public static string AccountSelectedByUser = "";
        
        /// <summary>
        /// Set only by the constructor and read by getAccountNames. getUserIDs takes its own
        /// parameter, which shadows this field.
        /// </summary>
        sqlTypes sqltype;

        /// <summary>
        /// Rebuilds the list from scratch on each call. A null result leaves the list empty,
        /// whether the query found no rows or failed.
        /// </summary>
        private void Form2_Load(object sender, EventArgs e)
        {
            listView1.Items.Clear();

                  listView1.AllowColumnReorder = true;
                  listView1.FullRowSelect = true;
                  // Descending order by item text, so entries sort from Z to A rather than in
                  // query order.
                  listView1.Sorting = System.Windows.Forms.SortOrder.Descending;

                  ArrayList accountNames = getAccountNames();

                  listView1.View = System.Windows.Forms.View.Details;


                  
                  if (accountNames == null) return;
                  if (accountNames.Count <= 0) return;

                  foreach (string str in accountNames)
                  {
                      ListViewItem item;
                      item = new ListViewItem();
                      item.Text = str;
                      
                      // Each new entry is compared with every item already added and is skipped if
                      // its text matches one. Filling the list therefore costs up to about n²/2
                      // string comparisons for n rows.
                      bool exist = false;
                      foreach (ListViewItem i in listView1.Items)
                      {
                          if(item.Text == i.Text)
                          {
                              exist=true;
                              break;
                          }
                      }

                      if(!exist)
                      listView1.Items.Add(item);
                  }

              
        }

        /// <summary>
        /// Reuses the Load handler; Form2_Load ignores both of its arguments, so passing null is
        /// harmless.
        /// </summary>
        public void refresh()
        {
            Form2_Load(this, null);
        }
        
        /// <summary>
        /// SelectedIndexChanged fires on both selection and deselection. Only a state with exactly
        /// one selected row forwards an account, so deselecting or selecting several rows sends
        /// nothing.
        /// </summary>
        void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count == 1)
            {

                AccountSelectedByUser = listView1.SelectedItems[0].Text;
                this.useraccount_click(AccountSelectedByUser);
            }
        }

        /// <summary>
        /// The window is hidden before loginOk is raised; loginOk is invoked directly and needs a
        /// subscriber.
        /// </summary>
        private void f_signInOK()
        {
            this.Visible = false;
            this.loginOk.Invoke();
        }

       

       
         
        /// <summary>
        /// Done raises formCloseEvent, which the constructor wires to Application.Exit.
        /// </summary>
        void button_done_Click(object sender, EventArgs e)
        {
            this.formCloseEvent.Invoke();
        }

        /// <summary>
        /// Launches the account-management tool if get_program_location finds it. Any failure to
        /// start the process is swallowed without a message.
        /// </summary>
        void button_ManageAccounts_Click(object sender, EventArgs e)
        {
            string programFiles, fenneTroPath, fullPath;
            programFiles = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
           
            // The leading backslash joins straight onto the folder path, giving for example
            // "C:\Program Files\Ralvavan\One Album Server\Tools\Manage Users\FenneTro.exe".
            fenneTroPath = @"\Ralvavan\One Album Server\Tools\Manage Users\FenneTro.exe";
           

            fullPath = programFiles + fenneTroPath;
          

            string path = get_program_location(fullPath);
            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    System.Diagnostics.Process p = new System.Diagnostics.Process();
                    p.StartInfo.FileName = path;
                    p.Start();
                }
                catch
                {
                }
            }
            
        }


        /// <summary>
        /// Returns one display string per row whose UserID is not 0, or null when there are no
        /// rows, any error occurs or the engine type is not one of the three handled. A failed
        /// connection-string lookup raises useraccount_click with a single space and then carries
        /// on, so the query still runs.
        /// </summary>
        public ArrayList getAccountNames() 
        {



            string connectionString = null;
            bool all_set = true;

            ArrayList retlst = new ArrayList();


            try
            {
                if (sqltype != sqlTypes.None)
                {
                    connectionString = ConnectionString.getString(sqltype);
                }
                else
                {
                    // A single space signals "no account". The click handler sends it over
                    // Remoting exactly as Logout does.
                    this.useraccount_click(" ");
                }
                  
            }
            catch
            {
                this.useraccount_click(" ");
            }


            if (sqltype == sqlTypes.MSSQL2000 || sqltype == sqlTypes.MSSQL2005)
            {
                using (SqlConnection cn = new SqlConnection(connectionString))
                {
                    if (cn == null) return null;

                    #region SQL-Server-verify
                    SqlCommand scmd = cn.CreateCommand();
                    string sqlcommand = "SELECT UserID, Email, FirstName, LastName FROM UserTable WHERE NOT (UserID=0)";

                    try
                    {

                        // Up to ten passes with a 500 ms sleep after each pass that does not
                        // break. Normally pass 0 opens the connection and sleeps, then pass 1 sees
                        // Open and breaks, costing one 500 ms wait. If Open throws, control jumps
                        // to the outer catch.
                        for (Int32 k = 0; k < 10; k++)
                        {
                            if (cn.State == ConnectionState.Closed)
                            {
                                cn.Open();
                            }
                            else if (cn.State == ConnectionState.Open || cn.State == ConnectionState.Connecting)
                            {
                                break;
                            }
                            System.Threading.Thread.Sleep(500);
                        }


                        scmd.CommandText = sqlcommand;
                        using (SqlDataReader reader = scmd.ExecuteReader())
                        {
                            try
                            {
                                while (reader.Read())
                                {

                                    string cur = "";

                                    cur = ((reader["Email"]).ToString()) + " (ID" + ((reader["UserID"]).ToString()) + ": " + ((reader["FirstName"]).ToString()) + " " + ((reader["LastName"]).ToString()) + ")";


                                    retlst.Add(cur);

                                   

                                  
                                }
                            }
                            catch(Exception readError)
                            {
                                // A failure mid-read drops every row gathered so far and shows the
                                // error.
                                all_set = false;
                                MessageBox.Show(readError.Message + "Error: #LocalRalvavanAccounts-080311");
                            }

                        } // End of using

                        
                        
                    }
                    catch (Exception e1)
                    {
                        // Catches failures to open the connection or run the query. Clearing
                        // all_set makes the method return null even if some rows were read.
                        all_set = false;
                        MessageBox.Show(e1.Message + "Error: #LocalRalvavanAccounts-080311");
                    }
                    finally
                    {
                        // Closes the connection on every path. The enclosing using disposes it
                        // again on exit.
                        if (cn != null && cn.State != ConnectionState.Closed)
                        {
                            cn.Close();
                        }
                        if (scmd != null) { cn.Dispose(); }
                    }
                    #endregion
                } // End of using
            } //  SQL Server Check
            else if (sqltype == sqlTypes.VistaDB)
            {
                // Mirrors the SQL Server branch with VistaDB types: the same query, the same open
                // loop, the same display format and the same error handling.
                using (VistaDB.Provider.VistaDBConnection cn = new VistaDB.Provider.VistaDBConnection(connectionString))
                {
                    if (cn == null) return null;

                    #region SQL-Server-verify
                    VistaDB.Provider.VistaDBCommand scmd = cn.CreateCommand();
                    string sqlcommand = "SELECT UserID, Email, FirstName, LastName FROM UserTable WHERE NOT (UserID=0)";

                    try
                    {


                        // Same open loop as above: at most ten passes and one 500 ms sleep per
                        // pass that does not break.
                        for (Int32 k = 0; k < 10; k++)
                        {
                            if (cn.State == ConnectionState.Closed)
                            {
                                cn.Open();
                            }
                            else if (cn.State == ConnectionState.Open || cn.State == ConnectionState.Connecting)
                            {
                                break;
                            }
                            System.Threading.Thread.Sleep(500);
                        }


                        scmd.CommandText = sqlcommand;

                        using (VistaDB.Provider.VistaDBDataReader reader = scmd.ExecuteReader())
                        {
                            try
                            {
                                while (reader.Read())
                                {

                                    string cur = "";

                                    cur = ((reader["Email"]).ToString()) + " (ID" + ((reader["UserID"]).ToString()) + ": " + ((reader["FirstName"]).ToString()) + " " + ((reader["LastName"]).ToString()) + ")";


                                    retlst.Add(cur);




                                }
                            }
                            catch (Exception readError)
                            {
                                all_set = false;
                                MessageBox.Show(readError.Message + "Error: #LocalRalvavanAccounts-080311");
                            }

                        } // End of using


                    }
                    catch (Exception e1)
                    {
                        all_set = false;
                        MessageBox.Show(e1.Message + "Error: #LocalRalvavanAccounts-080311");
                    }
                    finally
                    {
                        if (cn != null && cn.State != ConnectionState.Closed)
                        {
                            cn.Close();
                        }
                        if (scmd != null) { cn.Dispose(); }
                    }
                    #endregion
                } // End of using
            }


            // Only a fully successful read with at least one row returns the list. Rows gathered
            // before an error are thrown away.
            if (all_set && retlst.Count > 0) return retlst;
            return null;
        }


        /// <summary>
        /// Same rules as getAccountNames, but for the engine type it is given, and it returns bare
        /// UserIDs as strings. A None engine type returns null without raising useraccount_click.
        /// </summary>
        public ArrayList getUserIDs(sqlTypes sqltype)
        {
            ArrayList retlst = new ArrayList();
            bool all_set = true;

            string connectionString = "";
            if (sqltype != sqlTypes.None)
            {
                 connectionString = ConnectionString.getString(sqltype);
            }
            else
            {
                // None returns at once, without raising useraccount_click.
                return null;
            }

            if (sqltype == sqlTypes.MSSQL2000 || sqltype == sqlTypes.MSSQL2005)
            {
                using (SqlConnection cn = new SqlConnection(connectionString))
                {
                    if (cn == null) return null;

                    #region SQL-Server-verify
                    SqlCommand scmd = cn.CreateCommand();
                    // Only the ID column is read; the same UserID=0 exclusion applies as in
                    // getAccountNames.
                    string sqlcommand = "SELECT UserID FROM UserTable WHERE NOT (UserID=0)";

                    try
                    {

                        for (Int32 k = 0; k < 10; k++)
                        {
                            if (cn.State == ConnectionState.Closed)
                            {
                                cn.Open();
                            }
                            else if (cn.State == ConnectionState.Open || cn.State == ConnectionState.Connecting)
                            {
                                break;
                            }
                            System.Threading.Thread.Sleep(500);
                        }


                        scmd.CommandText = sqlcommand;

                        using (SqlDataReader reader = scmd.ExecuteReader())
                        {
                            try
                            {
                                while (reader.Read())
                                {                                    
                                    // Each ID is stored as its string form, for example "5". No
                                    // display text is built.
                                    retlst.Add((reader["UserID"]).ToString());                                                                      
                                }
                            }
                            catch (Exception)
                            {
                                // Read errors are not shown here, unlike in getAccountNames, but
                                // they still make the method return null.
                                all_set = false;
                            }

                        } // End of using
                    }
                    catch (Exception e1)
                    {
                        all_set = false;
                        // Open and query errors are shown to the user, as in getAccountNames.
                        MessageBox.Show(e1.Message + "Error: #LocalRalvavanAccounts-080311");
                    }
                    finally
                    {
                        if (cn != null && cn.State != ConnectionState.Closed)
                        {
                            cn.Close();
                        }
                        if (scmd != null) { cn.Dispose(); }
                    }
                    #endregion
                }
            }
            else if (sqltype == sqlTypes.VistaDB)
            {
                using (VistaDB.Provider.VistaDBConnection cn = new VistaDB.Provider.VistaDBConnection(connectionString))
                {
                    if (cn == null) return null;

                    #region SQL-Server-verify
                    VistaDB.Provider.VistaDBCommand scmd = cn.CreateCommand();
                    string sqlcommand = "SELECT UserID FROM UserTable WHERE NOT (UserID=0)";

                    try
                    {

                        for (Int32 k = 0; k < 10; k++)
                        {
                            if (cn.State == ConnectionState.Closed)
                            {
                                cn.Open();
                            }
                            else if (cn.State == ConnectionState.Open || cn.State == ConnectionState.Connecting)
                            {
                                break;
                            }
                            System.Threading.Thread.Sleep(500);
                        }

                        scmd.CommandText = sqlcommand;


                        using (VistaDB.Provider.VistaDBDataReader reader = scmd.ExecuteReader())
                        {
                            try
                            {
                                while (reader.Read())
                                {
                                    retlst.Add((reader["UserID"]).ToString());
                                }
                            }
                            catch (Exception)
                            {
                                all_set = false;
                            }

                        } // End of using
                    }
                    catch (Exception e1)
                    {
                        all_set = false;
                        MessageBox.Show(e1.Message + "Error: #LocalRalvavanAccounts-080311");
                    }
                    finally
                    {
                        if (cn != null && cn.State != ConnectionState.Closed)
                        {
                            cn.Close();
                        }
                        if (scmd != null) { cn.Dispose(); }
                    }
                    #endregion
                }
            }
            

            // Same result rule as getAccountNames: a clean read with at least one row, or else
            // null.
            if (all_set && retlst.Count > 0) return retlst;
            return null;
        }

        /// <summary>
        /// Logout sends a single space as the account, which passes through the "(" trimming
        /// unchanged.
        /// </summary>
        void button1_Click(object sender, EventArgs e)
        {
            this.useraccount_click(" ");
        }

        #region get_program_location

        /// <summary>
        /// A path that exists is returned as given. Otherwise the value of ProgramFiles in the path
        /// is replaced by the value of ProgramFiles(x86) and checked again. For example,
        /// "C:\Program Files\X\a.exe" becomes "C:\Program Files (x86)\X\a.exe". The result is ""
        /// when the new path is not rooted or names neither a file nor a directory.
        /// </summary>
        public static string get_program_location(string progf)
        {
            if (!System.IO.File.Exists(progf))
            {
                string prgm86f = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");

                string prgm64f = System.Environment.GetEnvironmentVariable("ProgramFiles");
                progf = progf.Replace(prgm64f, prgm86f);

                if (!System.IO.Path.IsPathRooted(progf))
                {
                    return ("");
                }
                else // computer on local disk 
                {
                    try
                    {
                        // An existing directory is also accepted, so the result is not always a
                        // file.
                        if (!System.IO.File.Exists(progf) && !System.IO.Directory.Exists(progf))
                        {

                            return ("");
                        }
                    }
                    catch
                    {
                        // An exception while checking the path gives "", the same as not found, so
                        // callers only need to test for an empty string.
                        return ("");
                    }
                }
            }
            return (progf);
        }
        #endregion
    }
}
