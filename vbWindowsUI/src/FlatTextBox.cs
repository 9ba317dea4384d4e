/*
 * Text box whose outer window border is repainted flat after each WM_PAINT. It uses a border
 * color, or a highlight color while highlighting is on and the box has focus or the pointer. The
 * focus and mouse overrides only invalidate, so the next WM_PAINT reaches WndProc, which draws on
 * the whole window's device context, including the non-client area. When the box is read-only or
 * disabled, WndProc also blanks the window and draws the text itself, masking it with PasswordChar
 * for single-line boxes. The properties hold the colors and the highlight switch and repaint when
 * they change.
 */
using System;
using Microsoft.VisualBasic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace vbWindowsUI
{
	public class FlatTextBox : System.Windows.Forms.TextBox
	{
        public FlatTextBox()
        {
            mblnHighlight = true;
            mclrHighlight = SystemColors.Highlight;
            mclrBorder = SystemColors.ControlDark;
        }

        /// <summary>
        /// Each of the four focus and mouse overrides repaints after the base handling so WndProc
        /// re-evaluates focus and pointer position; with highlighting off the border never changes,
        /// so no repaint is requested.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			if (mblnHighlight)
			{
				Invalidate();
			}
		}

        protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			if (mblnHighlight)
			{
				Invalidate();
			}
		}

        protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			if (mblnHighlight)
			{
				Invalidate();
			}
		}

        protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			if (mblnHighlight)
			{
				Invalidate();
			}
		}

        protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);

			if (m.Msg != Win32API.WindowsMessages.WM_PAINT)
			{
				return;
			}

			// GetWindowRect gives screen coordinates, so only its width and height are used; rc
			// starts at 0,0 because the window DC's origin is the window's top-left corner,
			// outside the client area.
			Win32API.RECT r = default(Win32API.RECT);

			Win32API.GetWindowRect(Handle, ref r);
			RectangleF rc = new RectangleF(0, 0, r.Right - r.Left, r.Bottom - r.Top);
            // The window DC covers the non-client border; it is released with ReleaseDC at the
            // end, after the Graphics wrapping it is disposed.
            IntPtr hdc = Win32API.GetWindowDC(Handle);
            Graphics g = Graphics.FromHdc(hdc);

            // Computed once and used by both branches below; design mode never highlights.
            bool blnDrawFocused = (DesignMode == false) && mblnHighlight && ((Focused || this.ClientRectangle.Contains(PointToClient(Control.MousePosition))));

            Pen p;
            // Read-only or disabled: the whole window is filled with the window color, which
            // covers the base painting, so the text has to be drawn again here.
            if (ReadOnly || !Enabled)
            {
                g.FillRectangle(SystemBrushes.Window, rc);
                if (Text != string.Empty)
                {
                    StringFormat sf = new StringFormat();
                    // Vertical centring only for single-line auto-sized boxes, otherwise text
                    // starts at the top; left alignment keeps the StringFormat default.
                    if (Multiline == false && AutoSize)
                    {
                        sf.LineAlignment = StringAlignment.Center;
                    }
                    switch (TextAlign)
                    {
                        case System.Windows.Forms.HorizontalAlignment.Center:
                            sf.Alignment = StringAlignment.Center;
                            break;
                        case System.Windows.Forms.HorizontalAlignment.Right:
                            sf.Alignment = StringAlignment.Far;
                            break;
                    }

                    string sText;
                    // Multiline boxes ignore PasswordChar here; a masked single-line box shows one
                    // mask character per text character, so "abc" with '*' draws "***".
                    if (Multiline || PasswordChar == '\0')
                    {
                        sText = Text;
                    }
                    else
                    {
                        sText = new string(PasswordChar, Text.Length);
                    }

                    // Read-only but enabled text uses ForeColor and can take the highlight border;
                    // disabled text is drawn in ControlDark with the plain border.
                    if (ReadOnly && Enabled)
                    {
                        SolidBrush b = new SolidBrush(this.ForeColor);
                        g.DrawString(sText, Font, b, rc, sf);
                        b.Dispose();

                        if (blnDrawFocused)
                        {
                            p = new Pen(mclrHighlight);
                        }
                        else
                        {
                            p = new Pen(mclrBorder);
                        }
                    }
                    else
                    {
                        g.DrawString(sText, Font, SystemBrushes.ControlDark, rc, sf);
                        p = new Pen(mclrBorder);
                    }
                    sf.Dispose();
                }
                else
                {
                    // With no text, the border is the plain border color even when blnDrawFocused
                    // is true.
                    p = new Pen(mclrBorder);
                }
            }
            else
            {
                // Editable and enabled: a window-colored ring one pixel in covers the inner edge
                // of the base border before the outer border is drawn. For a 100-pixel-wide window
                // the ring spans x 1 to 98 and the outer border x 0 to 99.
                p = new Pen(SystemBrushes.Window);
                g.DrawRectangle(p, 1, 1, rc.Width - 3, rc.Height - 3);
                p.Dispose();

                if (blnDrawFocused)
                {
                    p = new Pen(mclrHighlight);
                }
                else
                {
                    p = new Pen(mclrBorder);
                }
            }

            g.DrawRectangle(p, 0, 0, rc.Width - 1, rc.Height - 1);
            p.Dispose();
            g.Dispose();

            Win32API.ReleaseDC(Handle, hdc);
        }

        #region  Properties 
		[DefaultValue(true)]
        [Description("Indicates whether the control will have its border highlighted when it receives focus or the mouse pointer enters its client rectangle.  The default value is True.")]
        [Category("Behavior")]
        public bool HighlightBorder
		{
			get
			{
                return mblnHighlight;
			}
            set
            {
                // Equal values return early; design mode never repaints from here.
                if (value == mblnHighlight)
                {
                    return;
                }
                mblnHighlight = value;
                if (!DesignMode)
                {
                    Invalidate();
                }
            }

        }

        [Description("The color of the control's border when it receives focus or the mouse pointer enters its client rectangle.")]
        [Category("Appearance")]
        public Color HighlightColor
		{
			get
			{
                return mclrHighlight;
			}
            set
            {
                if (value.Equals(mclrHighlight))
                {
                    return;
                }
                mclrHighlight = value;
                // Repaints only when highlighting is on, since otherwise this color is not drawn.
                if (!DesignMode && mblnHighlight)
                {
                    Invalidate();
                }
            }

        }

        /// <summary>
        /// Designer serialization check: true only when the color differs from
        /// SystemColors.Highlight.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeHighlightColor()
        {
            return !mclrHighlight.Equals(SystemColors.Highlight);
        }

        [Category("Appearance")]
        [Description("The color of the control's border.")]
        public Color BorderColor
		{
			get
			{
                return mclrBorder;
			}
            set
            {
                if (value.Equals(mclrBorder))
                {
                    return;
                }
                mclrBorder = value;
                Invalidate();
            }

        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeBorderColor()
        {
            return !mclrBorder.Equals(SystemColors.ControlDark);
        }

        /// <summary>
        /// Getter only and hidden from the property grid, so the border style can't be changed
        /// through this type's property.
        /// </summary>
        [Browsable(false)]
        public new BorderStyle BorderStyle
        {
            get
            {
                return base.BorderStyle;
            }
        }
        #endregion
		

		#region  Variables 
		
		private bool mblnHighlight;
		private Color mclrHighlight;
		private Color mclrBorder;
		#endregion
	}
}
