/*
 * Checks three flat-styled Windows Forms controls by drawing them on a real form and reading
 * pixels back. The border test shows a form and pumps messages so the controls get windows and
 * paint. It then forces a repaint and samples the screen at each control's client origin through
 * ScreenPixel. The toolbar tests use ClickableToolbar, a subclass that exposes the protected paint
 * and mouse handlers, so a test can paint into a bitmap or press a point without real input. Each
 * test disposes its form through using, and that also disposes the controls added to it.
 */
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
            // With highlighting off, the pixel read later is expected to be exactly BorderColor.
            textBox.HighlightBorder = false;
            textBox.BorderColor = Color.Red;
            FlatTreeView treeView = new FlatTreeView();
            treeView.Nodes.Add("FlatTreeView");
            treeView.SetBounds(10, 40, 200, 100);
            treeView.HighlightBorder = false;
            treeView.BorderColor = Color.Lime;
            form.Controls.AddRange(new Control[] { textBox, treeView });
            form.Show();
            // Twenty passes of DoEvents with 20 ms sleeps, about 400 ms in all, let the form be
            // created, shown and painted before any pixel is read.
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }

            // Refresh paints at once rather than queueing the paint, so the border is on screen
            // when ScreenPixel copies it just after.
            textBox.Refresh();
            treeView.Refresh();

            // The pixel is read from the screen, so another window covering the form's top-left
            // corner would make these asserts fail.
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
            // DropDownAsOne is set so that a press on the button body, not only on its arrow, is
            // expected to open the menu.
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
            // Popup fires as the menu opens. Counting it proves the menu was shown. The posted
            // delegate reads Menu's non-public Wnd field by reflection, casts it to Control and
            // hides it once the menu's own loop pumps messages, which lets ClickAt return.
            menu.Popup += delegate
            {
                shown++;
                form.BeginInvoke((MethodInvoker)delegate
                {
                    ((Control)typeof(Menu).GetField("Wnd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu)).Hide();
                });
            };

            // A point 3 pixels inside the button's top-left corner lands on the body, away from
            // the arrow at the right edge.
            toolbar.ClickAt(new Point(dropDown.Rectangle.X + 3, dropDown.Rectangle.Y + 3));

            Assert.Equal(1, shown);
            // SourceControl being the toolbar shows that the menu was opened for it.
            Assert.Same(toolbar, menu.SourceControl);
        }
    }

    [Fact]
    public void ADropDownArrowIsDrawnInsideItsButtonOnTheSecondRow()
    {
        using (Form form = new Form())
        {
            ClickableToolbar toolbar = new ClickableToolbar();
            toolbar.DropDownArrows = true;
            // Wrappable lets buttons move to a new row when the toolbar is narrower than they are.
            toolbar.Wrappable = true;
            toolbar.Buttons.Add(new ToolBarButton("First"));
            ToolBarButton dropDown = new ToolBarButton("More");
            dropDown.Style = ToolBarButtonStyle.DropDownButton;
            toolbar.Buttons.Add(dropDown);
            form.Controls.Add(toolbar);
            // The client width is one button plus 10 pixels, so the two buttons cannot share a row
            // and the drop-down wraps to the second.
            form.ClientSize = new Size(dropDown.Rectangle.Width + 10, 200);
            form.Show();
            Application.DoEvents();
            Rectangle r = dropDown.Rectangle;
            // A Y above zero proves the wrap happened.
            Assert.True(r.Y > 0);

            using (Bitmap bitmap = new Bitmap(toolbar.Width, toolbar.Height))
            {
                // Painting into a bitmap avoids the screen, so no other window can change the
                // sampled pixel.
                toolbar.PaintTo(bitmap);
                // Inside the arrow: 7 from the button's right, a row below its top edge.
                Color arrow = bitmap.GetPixel(r.Right - 7, r.Y + 1 + (r.Height - 6) / 2 + 1);
                // For a button at Y 24 with height 22, the row is 24 + 1 + (22 - 6) / 2 + 1 = 34;
                // that pixel must have the arrow colour ControlDarkDark.
                Assert.Equal(SystemColors.ControlDarkDark.ToArgb(), arrow.ToArgb());
            }
        }
    }

    /// <summary>
    /// Re-exposes protected FlatToolbar members to the tests and adds no behaviour of its own.
    /// </summary>
    class ClickableToolbar : FlatToolbar
    {
        public void PaintTo(Bitmap bitmap)
        {
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // Calls OnPaint directly with the whole client rectangle, so the drawing goes to
                // the bitmap's Graphics and not to the window.
                OnPaint(new PaintEventArgs(g, ClientRectangle));
            }
        }

        public void ClickAt(Point p)
        {
            // Sends a left-button down and then an up at the same point with a click count of 1,
            // as a real click does, but straight to the handlers and not through the message
            // queue.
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
                // Copies a single screen pixel into the 1×1 bitmap, so the result is whatever is
                // drawn there, including other windows.
                g.CopyFromScreen(p, Point.Empty, new Size(1, 1));
            }
            return bitmap.GetPixel(0, 0);
        }
    }
}
