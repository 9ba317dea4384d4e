/*
 * Toolbar that paints all of its buttons itself. The constructor turns on user painting with
 * double buffering and forces the flat appearance. OnPaint then draws each button in the clip
 * region with gradient fills, outlines, drop-down arrows, text and images, taking hover and
 * pressed looks from the pointer position and left mouse button read at paint time.
 * OnButtonDropDown and OnButtonClick record in mbtnDropDown which button has its menu open. The
 * next OnPaint draws that button with an open-bottom outline and clears the field, so that look
 * lasts one paint.
 */
using System;
using Microsoft.VisualBasic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace vbWindowsUI
{
	public class FlatToolbar : System.Windows.Forms.ToolBar
	{
        protected override void OnPaint(PaintEventArgs e)
		{
			// Pointer and button state are sampled here rather than tracked through events, so
			// each paint reflects the state at that moment.
			Point p = PointToClient(Control.MousePosition);
			Rectangle rClip = e.ClipRectangle;
			Graphics g = e.Graphics;
            bool mouseDown = false;

            if (MouseButtons == MouseButtons.Left)
            {
                mouseDown = true;
            }

            // One Blend is reused for every fill; equal factors at both positions give a flat
            // color mixed that far from the start color toward the end color.
            Blend b = new Blend();
            b.Positions = new float[] { 0f, 1f };
            b.Factors = new float[2];

            foreach (ToolBarButton btn in Buttons)
            {
                Rectangle r = btn.Rectangle;

                // Buttons outside the invalidated region are skipped.
                if (rClip.IntersectsWith(r))
                {
                    // Base fill for every button: Control mixed 20 percent toward Window.
                    b.Factors[0] = 0.2f;
                    b.Factors[1] = 0.2f;
                    LinearGradientBrush lgb = new LinearGradientBrush(r, SystemColors.Control, SystemColors.Window, LinearGradientMode.Horizontal);
                    lgb.Blend = b;
                    g.FillRectangle(lgb, r);
                    lgb.Dispose();

                    if (btn.Style == ToolBarButtonStyle.Separator)
                    {
                        // Separator line at the horizontal centre: X 50 and width 8 give 50 + 7 /
                        // 2 = 53, drawn from one pixel below the top to three above the bottom.
                        int X = Microsoft.VisualBasic.Conversion.Int(r.X + (r.Width - 1) / 2);
                        checked
                        {
                            g.DrawLine(SystemPens.ControlDark, X, r.Y + 1, X, r.Bottom - 3);
                        }
                    }
                    else
                    {
                        // blnIsDropDown needs both the drop-down style and DropDownArrows; only an
                        // enabled button under the pointer counts as selected, and only a pushed
                        // toggle button counts as down.
                        bool blnIsDropDown = btn.Style == ToolBarButtonStyle.DropDownButton && DropDownArrows;
                        bool blnDown = btn.Style == ToolBarButtonStyle.ToggleButton && btn.Pushed;
                        bool blnIsBtnSelected = btn.Enabled && r.Contains(p);
                        // The button rectangle is shrunk by one pixel at top and bottom for all
                        // later drawing.
                        r.Y = checked(r.Y + 1);
                        r.Height = checked(r.Height - 2);

                        Rectangle rDropDown;

                        // The drop-down area is the rightmost 15 pixels; for other buttons it is
                        // empty, and its width of 0 leaves the full width for the content below.
                        if (blnIsDropDown)
                        {
                            rDropDown = new Rectangle(checked(r.Right - 15), r.Y, 15, r.Height);
                        }
                        else
                        {
                            rDropDown = Rectangle.Empty;
                        }
                        // Button with an open menu: only the left, top and right edges are drawn,
                        // leaving the bottom open, and the mark is cleared so the next paint draws
                        // the button normally.
                        if (mbtnDropDown != null && mbtnDropDown == btn)
                        {
                            int X = checked(r.Right - 1);
                            g.DrawLines(SystemPens.ControlDark, new Point[] { r.Location, new Point(r.X, r.Bottom), r.Location, new Point(X, r.Y), new Point(X, r.Bottom) });
                            mbtnDropDown = null;
                        }
                        else if (blnIsBtnSelected || blnDown)
                        {
                            // Higher factors mix further toward Window, so holding the left button
                            // gives a stronger highlight (0.6) than hovering (0.7).
                            if (mouseDown)
                            {
                                b.Factors[0] = 0.6f;
                                b.Factors[1] = 0.6f;
                            }
                            else
                            {
                                b.Factors[0] = 0.7f;
                                b.Factors[1] = 0.7f;
                            }
                            lgb = new LinearGradientBrush(r, SystemColors.Highlight, SystemColors.Window, LinearGradientMode.Horizontal);
                            lgb.Blend = b;
                            g.FillRectangle(lgb, r);
                            lgb.Dispose();
                            checked
                            {
                                g.DrawRectangle(SystemPens.Highlight, r.X, r.Y, r.Width - 1, r.Height - 1);
                            }

                            // While pressed, the drop-down area gets its own lighter fill and
                            // outline; while hovering, only a line at its left edge separates it
                            // from the button.
                            if (blnIsDropDown)
                            {
                                if (mouseDown)
                                {
                                    b.Factors[0] = 0.7f;
                                    b.Factors[1] = 0.7f;
                                    lgb = new LinearGradientBrush(rDropDown, SystemColors.Highlight, SystemColors.Window, LinearGradientMode.Horizontal);
                                    lgb.Blend = b;
                                    g.FillRectangle(lgb, rDropDown);
                                    lgb.Dispose();
                                    checked
                                    {
                                        g.DrawRectangle(SystemPens.Highlight, rDropDown.X, rDropDown.Y, rDropDown.Width - 1, rDropDown.Height - 1);
                                    }
                                }
                                else
                                {
                                    g.DrawLines(SystemPens.Highlight, new Point[] { rDropDown.Location, new Point(rDropDown.X, checked(rDropDown.Bottom - 1)) });
                                }
                            }
                        }

                        if (blnIsDropDown)
                        {
                            int X = checked(rDropDown.X + 2);
                            // The arrow is centred in rDropDown: with a height of 20 it starts 8
                            // below rDropDown.Y and is 8 wide and 4 tall.
                            int Y = checked(rDropDown.Y + (rDropDown.Height - 4) / 2);
                            Point[] pt = new Point[] { new Point(checked(X + 2), Y), new Point(checked(X + 10), Y), checked(new Point(X + 6, Y + 4)) };
                            // Enabled buttons get a darker arrow than disabled ones.
                            if (btn.Enabled)
                            {
                                g.FillPolygon(SystemBrushes.ControlDarkDark, pt);
                            }
                            else
                            {
                                g.FillPolygon(SystemBrushes.ControlDark, pt);
                            }
                        }

                        // Content width excludes the drop-down area.
                        int Width = checked(r.Width - rDropDown.Width);

                        SizeF sText;
                        if (btn.Text != string.Empty)
                        {
                            sText = g.MeasureString(btn.Text, Font);
                            int X;
                            int Y;
                            // With text to the right of the image, text is centred in the space
                            // after ImageSize.Width and centred vertically; otherwise it is
                            // centred horizontally below the image. For r.X 0, Width 60, image
                            // width 16 and text width 30, the text starts at 16 + (60 - 16 - 30) /
                            // 2 + 2 = 25.
                            if (TextAlign == ToolBarTextAlign.Right)
                            {
                                X = checked(r.X + ImageSize.Width + (Width - ImageSize.Width - Convert.ToInt32(sText.Width)) / 2 + 2);
                                Y = checked(r.Y + (r.Height - Convert.ToInt32(sText.Height)) / 2);
                            }
                            else
                            {
                                X = checked(r.X + (Width - Convert.ToInt32(sText.Width)) / 2);
                                Y = checked(r.Y + ImageSize.Height + (r.Height - ImageSize.Height - Convert.ToInt32(sText.Height)) / 2 + 2);
                            }
                            if (btn.Enabled)
                            {
                                g.DrawString(btn.Text, Font, SystemBrushes.ControlText, X, Y);
                            }
                            else
                            {
                                g.DrawString(btn.Text, Font, SystemBrushes.ControlDark, X, Y);
                            }
                        }
                        else
                        {
                            sText = SizeF.Empty;
                        }

                        // Images are drawn only when the index falls inside the image list.
                        if (btn.ImageIndex != -1 && ImageList != null && btn.ImageIndex < ImageList.Images.Count)
                        {
                            int X;
                            // Right-aligned text: image and text are centred together, so the
                            // example above puts the image at (60 - 16 - 30) / 2 + 1 = 8, covering
                            // x 8 to 23 before the text at 25.
                            if (TextAlign == ToolBarTextAlign.Right)
                            {
                                X = checked(r.X + (Width - ImageSize.Width - Convert.ToInt32(sText.Width)) / 2 + 1);
                            }
                            else
                            {
                                X = checked(r.X + (Width - ImageSize.Width) / 2 + 1);
                            }
                            int Y = checked(r.Y + 2);
                            Image img = ImageList.Images[btn.ImageIndex];
                            if (btn.Enabled == false)
                            {
                                // A disabled pushed toggle is shifted one pixel up and left.
                                if (blnDown)
                                {
                                    X = checked(X - 1);
                                    Y = checked(Y - 1);
                                }
                                ControlPaint.DrawImageDisabled(g, img, X, Y, Color.Transparent);
                            }
                            else
                            {
                                if (blnIsBtnSelected || blnDown)
                                {
                                    // Hovered or pushed without the left button held: a greyed
                                    // copy stays at the original spot and the real image is drawn
                                    // one pixel up and left over it; with the button held, the
                                    // image is drawn unshifted.
                                    if (!mouseDown)
                                    {
                                        ControlPaint.DrawImageDisabled(g, img, X, Y, Color.Transparent);
                                        X = checked(X - 1);
                                        Y = checked(Y - 1);
                                    }
                                }
                                g.DrawImage(img, X, Y);
                            }
                        }
                    }
                }
            }

			// Called after the custom drawing, so Paint handlers draw on top of it.
			base.OnPaint(e);
        }

		/// <summary>
		/// Button to draw with the open-menu outline on the next paint; the drop-down and click
		/// handlers set it and OnPaint clears it.
		/// </summary>
		private ToolBarButton mbtnDropDown;

        protected override void OnButtonDropDown(ToolBarButtonClickEventArgs e)
		{
			base.OnButtonDropDown(e);

			Rectangle r = e.Button.Rectangle;
			// Records the button only when the pointer is at or right of the point 15 pixels left
			// of the button's right edge, within the vertical span OnPaint uses.
			Rectangle rDropDown = new Rectangle(checked(r.Right - 15), checked(r.Y + 1), r.Width, checked(r.Height - 2));

			if (rDropDown.Contains(PointToClient(Control.MousePosition)))
			{
				mbtnDropDown = e.Button;
			}
		}

        private bool mblnDropDownAsOne;
        [DefaultValue(false)]
        [Category("Behavior")]
        [Description("Controls whether a drop-down button has its drop-down menu displayed even if it is clicked in an area other than its drop-down arrow area.")]
        public bool DropDownAsOne
        {
            get
            {
                return mblnDropDownAsOne;
            }
            set
            {
                mblnDropDownAsOne = value;
            }
        }

        protected override void OnButtonClick(ToolBarButtonClickEventArgs e)
		{
			base.OnButtonClick(e);

            ToolBarButton btn = e.Button;

            // The cast requires DropDownMenu to be a ContextMenu, otherwise it throws; the menu is
            // shown at the button's bottom-left corner.
            if (mblnDropDownAsOne && btn.Style == ToolBarButtonStyle.DropDownButton && btn.DropDownMenu != null)
			{
				mbtnDropDown = e.Button;
                ContextMenu mnu = (ContextMenu)btn.DropDownMenu;
                mnu.Show(this, new Point(btn.Rectangle.X, btn.Rectangle.Bottom));
			}
		}

		public FlatToolbar()
        {
			// UserPaint makes the control call OnPaint for its drawing, and AllPaintingInWmPaint
			// with DoubleBuffer draws it off screen in one pass.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.DoubleBuffer, true);
			base.Appearance = ToolBarAppearance.Flat;
			base.Divider = false;
		}

		#region  Properties 
		
		/// <summary>
		/// Appearance, Divider and BorderStyle are getter only and hidden from the property grid,
		/// so they can't be set through this type's properties.
		/// </summary>
		[Browsable(false)]
        public new ToolBarAppearance Appearance
		{
			get
			{
				return base.Appearance;
			}
		}
		
		[Browsable(false)]
        public new bool Divider
		{
			get
			{
				return base.Divider;
			}
		}

        [Browsable(false)]
        public new BorderStyle BorderStyle
        {
            get
            {
                return base.BorderStyle;
            }
        }
        #endregion
	}
}
