using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using vbWindowsUI;
using Xunit;

public class FlatControlsTests
{
    [Fact]
    public void TheTextBoxAndTreeViewDrawTheirBorderOnRepaint()
    {
        using (Form form = new Form())
        {
            FlatTextBox textBox = new FlatTextBox();
            textBox.Text = "FlatTextBox";
            textBox.SetBounds(10, 10, 200, 20);
            textBox.HighlightBorder = false;
            textBox.BorderColor = Color.Red;
            FlatTreeView treeView = new FlatTreeView();
            treeView.Nodes.Add("FlatTreeView");
            treeView.SetBounds(10, 40, 200, 100);
            treeView.HighlightBorder = false;
            treeView.BorderColor = Color.Lime;
            form.Controls.AddRange(new Control[] { textBox, treeView });
            form.Show();
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }

            textBox.Refresh();
            treeView.Refresh();

            Assert.Equal(Color.Red.ToArgb(), ScreenPixel(textBox).ToArgb());
            Assert.Equal(Color.Lime.ToArgb(), ScreenPixel(treeView).ToArgb());
        }
    }

    [Fact]
    public void ADropDownButtonShowsItsMenuOnAClickOfTheButtonItself()
    {
        using (Form form = new Form())
        {
            ClickableToolbar toolbar = new ClickableToolbar();
            toolbar.DropDownArrows = true;
            toolbar.DropDownAsOne = true;
            ToolBarButton dropDown = new ToolBarButton("More");
            dropDown.Style = ToolBarButtonStyle.DropDownButton;
            ContextMenu menu = new ContextMenu(new MenuItem[] { new MenuItem("First") });
            dropDown.DropDownMenu = menu;
            toolbar.Buttons.Add(dropDown);
            form.Controls.Add(toolbar);
            form.Show();
            Application.DoEvents();
            // The menu runs its own message loop while open: it is closed by a message posted
            // as it opens.
            int shown = 0;
            menu.Popup += delegate
            {
                shown++;
                form.BeginInvoke((MethodInvoker)delegate
                {
                    ((Control)typeof(Menu).GetField("Wnd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu)).Hide();
                });
            };

            toolbar.ClickAt(new Point(dropDown.Rectangle.X + 3, dropDown.Rectangle.Y + 3));

            Assert.Equal(1, shown);
            Assert.Same(toolbar, menu.SourceControl);
        }
    }

    class ClickableToolbar : FlatToolbar
    {
        public void ClickAt(Point p)
        {
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
            OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
        }
    }

    // The screen pixel at the top left of the control's client area.
    static Color ScreenPixel(Control control)
    {
        Point p = control.PointToScreen(Point.Empty);
        using (Bitmap bitmap = new Bitmap(1, 1))
        {
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.CopyFromScreen(p, Point.Empty, new Size(1, 1));
            }
            return bitmap.GetPixel(0, 0);
        }
    }
}
