/*
 * Builds one window that holds one of each flat control: a toolbar with a plain button and a
 * drop-down button, a text box, a radio button and a tree view. It then runs that window as the
 * application's main form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace vbWindowsUI
{
    /// <summary>
    /// Example: one window that shows the four flat controls.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms expects its UI thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Form form = new Form();
            form.Text = "vbWindowsUI";
            form.ClientSize = new Size(320, 240);

            FlatToolbar toolbar = new FlatToolbar();
            toolbar.DropDownArrows = true;
            toolbar.DropDownAsOne = true;
            toolbar.Buttons.Add("Open");
            ToolBarButton dropDown = new ToolBarButton("More");
            dropDown.Style = ToolBarButtonStyle.DropDownButton;
            dropDown.DropDownMenu = new ContextMenu(new MenuItem[] { new MenuItem("First"), new MenuItem("Second") });
            toolbar.Buttons.Add(dropDown);

            FlatTextBox textBox = new FlatTextBox();
            textBox.Text = "FlatTextBox";
            textBox.SetBounds(10, 50, 200, 20);

            FlatRadioButton radioButton = new FlatRadioButton();
            radioButton.Text = "FlatRadioButton";
            radioButton.SetBounds(10, 80, 200, 24);

            FlatTreeView treeView = new FlatTreeView();
            // Nodes.Add returns the new node, so "Node" becomes a child of the root
            // "FlatTreeView".
            treeView.Nodes.Add("FlatTreeView").Nodes.Add("Node");
            treeView.SetBounds(10, 110, 200, 110);

            form.Controls.AddRange(new Control[] { textBox, radioButton, treeView, toolbar });

            // Shows the form and blocks until it is closed.
            Application.Run(form);
        }
    }
}
