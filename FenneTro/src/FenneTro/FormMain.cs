/*
 * Lets an administrator list, add, edit and delete the users an IDbEngine holds, and change the
 * admin password. The Load handler passes four settings to the engine and connects. If an admin
 * password is stored, it compares the MD5Hash2 hash of the typed text with it; a failed
 * connection, a cancel or a mismatch closes the form. Add, Edit and Delete take their input
 * through the modal dialog Ask, send it to the engine and then call FillUsers, which rereads every
 * user. Each list row carries its DBUser in Tag, and SelectedUser returns it to Edit and Delete.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;

namespace FenneTro
{
	/// <summary>
	/// "Manage Users": the server's user accounts in a list, with Add, Edit and Delete, and the admin
	/// password with its hint. When an admin password is set, it is asked for before the list opens.
	/// The server, the picture of user database names, the site and the description come from the
	/// program's settings (FenneTro.exe.config).
	/// </summary>
	public class FormMain : Form
	{
		private IDbEngine dbEngine;
		private ListView listViewUsers;
		private Button buttonAdd;
		private Button buttonEdit;
		private Button buttonDelete;
		private Button buttonPassword;
		private Label labelSite;

		public FormMain()
		{
			InitializeComponent();
			dbEngine = new SQLEngine();
		}

		#region InitializeComponent
		private void InitializeComponent()
		{
			this.listViewUsers = new ListView();
			this.buttonAdd = new Button();
			this.buttonEdit = new Button();
			this.buttonDelete = new Button();
			this.buttonPassword = new Button();
			this.labelSite = new Label();

			this.listViewUsers.View = View.Details;
			this.listViewUsers.FullRowSelect = true;
			this.listViewUsers.MultiSelect = false;
			this.listViewUsers.HideSelection = false;
			this.listViewUsers.Columns.Add("ID", 50);
			this.listViewUsers.Columns.Add("E-mail", 180);
			this.listViewUsers.Columns.Add("First name", 100);
			this.listViewUsers.Columns.Add("Last name", 100);
			this.listViewUsers.SetBounds(8, 28, 440, 260);
			this.listViewUsers.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.listViewUsers.DoubleClick += new EventHandler(this.buttonEdit_Click);

			this.labelSite.SetBounds(8, 6, 560, 18);

			this.buttonAdd.Text = "&Add...";
			this.buttonAdd.SetBounds(456, 28, 112, 26);
			this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);
			this.buttonEdit.Text = "&Edit...";
			this.buttonEdit.SetBounds(456, 60, 112, 26);
			this.buttonEdit.Click += new EventHandler(this.buttonEdit_Click);
			this.buttonDelete.Text = "&Delete";
			this.buttonDelete.SetBounds(456, 92, 112, 26);
			this.buttonDelete.Click += new EventHandler(this.buttonDelete_Click);
			this.buttonPassword.Text = "Admin &password...";
			this.buttonPassword.SetBounds(456, 262, 112, 26);
			this.buttonPassword.Click += new EventHandler(this.buttonPassword_Click);
			foreach (Button b in new Button[] { this.buttonAdd, this.buttonEdit, this.buttonDelete, this.buttonPassword })
				b.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonPassword.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			this.Text = "Manage Users";
			this.ClientSize = new Size(576, 296);
			this.Controls.AddRange(new Control[] { this.labelSite, this.listViewUsers, this.buttonAdd, this.buttonEdit, this.buttonDelete, this.buttonPassword });
			this.Load += new EventHandler(this.FormMain_Load);
		}
		#endregion

		/// <summary>
		/// Shows an engine error to the user. where names the method that failed.
		/// </summary>
		public static void ErrorMessage(string where, string message)
		{
			// where and message are joined with a colon, so FormMain.Add and "The passwords do not
			// match." show as "FormMain.Add: The passwords do not match.".
			MessageBox.Show(where + ": " + message, "Manage Users", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private void FormMain_Load(object sender, EventArgs e)
		{
			NameValueCollection settings = ConfigurationManager.AppSettings;
			dbEngine.SetDescription(settings["Description"]);
			dbEngine.SetSite(settings["Site"]);
			dbEngine.SetDbPicture(settings["DbPicture"]);
			this.Text = "Manage Users - " + dbEngine.GetDescription();
			this.labelSite.Text = "Server: " + dbEngine.GetSite();
			// A failed connection closes the form before the password check, so no other engine
			// call runs.
			if (!dbEngine.SetConnection(settings["Connection"]))
			{
				this.Close();
				return;
			}
			if (dbEngine.isAdminPasswordSet())
			{
				string[] pwd = Ask("Admin password", "Hint: " + dbEngine.GetPasswordHint(), new string[] { "Password" }, new string[] { "" });
				// The stored password is compared as an MD5Hash2 hash, the same form
				// buttonPassword_Click saves, so both must keep using one hash function.
				if (pwd == null || Utils.MD5Hash2(pwd[0]) != dbEngine.GetPassword())
				{
					if (pwd != null)
						ErrorMessage("FormMain", "The admin password is wrong.");
					this.Close();
					return;
				}
			}
			FillUsers();
		}

		private void FillUsers()
		{
			ArrayList users = new ArrayList();
			// EnumUsers fills the list it is passed; the view is cleared first so the refresh
			// after each change does not append duplicates.
			dbEngine.EnumUsers(ref users);
			this.listViewUsers.Items.Clear();
			foreach (DBUser user in users)
			{
				ListViewItem item = new ListViewItem(new string[] { user.UserId.ToString(), user.Email, user.FirstName, user.LastName });
				item.Tag = user;
				this.listViewUsers.Items.Add(item);
			}
		}

		private DBUser SelectedUser()
		{
			if (this.listViewUsers.SelectedItems.Count == 0)
				return null;
			return (DBUser)this.listViewUsers.SelectedItems[0].Tag;
		}

		private void buttonAdd_Click(object sender, EventArgs e)
		{
			string[] v = Ask("Add user", null, new string[] { "E-mail", "First name", "Last name", "Password", "Confirm password" }, new string[] { "", "", "", "", "" });
			if (v == null)
				return;
			if (v[3] != v[4])
			{
				ErrorMessage("FormMain.Add", "The passwords do not match.");
				return;
			}
			// When CheckUser finds the address, || skips CreateUser and nothing is written;
			// otherwise CreateUser runs, and a return of -2 gets the same message. The list is
			// refreshed in every case.
			if (dbEngine.CheckUser(v[0]) > 0 || dbEngine.CreateUser(v[0], v[1], v[2], Utils.MD5Hash2(v[3])) == -2)
				ErrorMessage("FormMain.Add", "The e-mail address " + v[0] + " is already used.");
			FillUsers();
		}

		private void buttonEdit_Click(object sender, EventArgs e)
		{
			DBUser user = SelectedUser();
			if (user == null)
				return;
			string[] v = Ask("Edit user " + user.UserId.ToString(), "Leave the password empty to keep it.", new string[] { "E-mail", "First name", "Last name", "Password", "Confirm password" },
				new string[] { user.Email, user.FirstName, user.LastName, "", "" });
			if (v == null)
				return;
			if (v[3] != v[4])
			{
				ErrorMessage("FormMain.Edit", "The passwords do not match.");
				return;
			}
			if (dbEngine.CheckUser(v[0], user.UserId) > 0)
			{
				ErrorMessage("FormMain.Edit", "The e-mail address " + v[0] + " is already used.");
				return;
			}
			// An empty password is sent as "" rather than hashed, because the hash of an empty
			// string is not empty; the engine can tell "keep it" apart from a new password.
			dbEngine.UpdateUser(user.UserId, v[0], v[1], v[2], v[3] == "" ? "" : Utils.MD5Hash2(v[3]));
			FillUsers();
		}

		private void buttonDelete_Click(object sender, EventArgs e)
		{
			DBUser user = SelectedUser();
			if (user == null)
				return;
			if (MessageBox.Show("Delete " + user.Email + " and the user's database?", "Manage Users", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			dbEngine.DropUser(user.UserId);
			FillUsers();
		}

		private void buttonPassword_Click(object sender, EventArgs e)
		{
			string[] v = Ask("Admin password", null, new string[] { "New password", "Confirm password", "Hint" }, new string[] { "", "", dbEngine.GetPasswordHint() });
			if (v == null)
				return;
			if (v[0] != v[1])
			{
				ErrorMessage("FormMain.Password", "The passwords do not match.");
				return;
			}
			// The hash is stored, matching the comparison in FormMain_Load; an empty new password
			// is hashed too, not skipped.
			dbEngine.SetPassword(Utils.MD5Hash2(v[0]), v[2]);
		}

		/// <summary>
		/// A small dialog with one text box a label; fields whose label holds "assword" are masked.
		/// Returns the texts, or null when it is cancelled.
		/// </summary>
		private static string[] Ask(string title, string note, string[] labels, string[] values)
		{
			using (Form form = new Form())
			{
				form.Text = title;
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.StartPosition = FormStartPosition.CenterParent;
				form.MinimizeBox = form.MaximizeBox = false;
				// y is the top of the next row: the note takes 24 pixels and each field 28. A note
				// and five fields give y = 10 + 24 + 140 = 174, buttons at 180 and a client area
				// 214 high.
				int y = 10;
				if (note != null)
				{
					Label n = new Label();
					n.Text = note;
					n.SetBounds(10, y, 330, 18);
					form.Controls.Add(n);
					y += 24;
				}
				// values must hold at least as many entries as labels, or values[i] throws.
				TextBox[] boxes = new TextBox[labels.Length];
				for (int i = 0; i < labels.Length; i++)
				{
					Label l = new Label();
					l.Text = labels[i];
					l.SetBounds(10, y + 3, 110, 18);
					boxes[i] = new TextBox();
					boxes[i].Text = values[i];
					boxes[i].SetBounds(124, y, 216, 20);
					// The match is on "assword" and is case-sensitive, so "Password", "New
					// password" and "Confirm password" are masked while "Hint" is not.
					if (labels[i].IndexOf("assword") >= 0)
						boxes[i].PasswordChar = '*';
					form.Controls.Add(l);
					form.Controls.Add(boxes[i]);
					y += 28;
				}
				Button ok = new Button();
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				ok.SetBounds(184, y + 6, 75, 24);
				Button cancel = new Button();
				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;
				cancel.SetBounds(265, y + 6, 75, 24);
				form.Controls.Add(ok);
				form.Controls.Add(cancel);
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				form.ClientSize = new Size(350, y + 40);
				// Any close other than OK, including Esc or the close box, returns null; the texts
				// are read inside the using block, before the form and its boxes are disposed.
				if (form.ShowDialog() != DialogResult.OK)
					return null;
				string[] result = new string[boxes.Length];
				for (int i = 0; i < boxes.Length; i++)
					result[i] = boxes[i].Text;
				return result;
			}
		}
	}
}
