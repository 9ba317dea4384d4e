/*
 * Tree view that draws a flat one-pixel border over its standard border after each WM_PAINT. The
 * border uses a border color, or a highlight color while highlighting is on, the control is
 * enabled and it has focus or the pointer. The focus and mouse overrides only invalidate, so that
 * WndProc re-evaluates those conditions on the next paint. The properties hold the colors and the
 * highlight switch and repaint when they change.
 */
using System;
using Microsoft.VisualBasic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace vbWindowsUI
{
	public class FlatTreeView :  System.Windows.Forms.TreeView
	{
        /// <summary>
        /// These four overrides repaint after the base handling only when highlighting is on, since
        /// the border never changes otherwise.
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

			// Only the size of the screen-coordinate window rectangle is used, because drawing on
			// the window DC starts at the window's top-left corner. A 200 by 150 window gets a
			// border from 0,0 to 199,149.
			Win32API.RECT r = default(Win32API.RECT);
            Win32API.GetWindowRect(Handle, ref r);

            Rectangle rc = new Rectangle(0, 0, r.Right - r.Left, r.Bottom - r.Top);
			Pen p;
            // When disabled or in design mode, the plain border color is used.
            if (!DesignMode && mblnHighlight && Enabled && (Focused || this.ClientRectangle.Contains(PointToClient(Control.MousePosition))))
            {
                p = new Pen(mclrHighlight);
            }
            else
            {
                p = new Pen(mclrBorder);
            }

			// The window DC reaches the non-client border; ReleaseDC pairs with GetWindowDC after
			// the Graphics is disposed.
			IntPtr hdc = Win32API.GetWindowDC(Handle);
			Graphics g = Graphics.FromHdc(hdc);
			checked
			{
				g.DrawRectangle(p, 0, 0, rc.Width - 1, rc.Height - 1);
			}
			g.Dispose();
			p.Dispose();

			Win32API.ReleaseDC(Handle, hdc);
        }

        public FlatTreeView()
        {
            mblnHighlight = true;
            mclrHighlight = SystemColors.Highlight;
            mclrBorder = SystemColors.ControlDark;

            // FixedSingle gives a one-pixel border for WndProc to draw over.
            base.BorderStyle = BorderStyle.FixedSingle;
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
        /// Designer serialization check: the color is written only when it differs from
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
        /// Getter only and hidden from the property grid, so the FixedSingle style set in the
        /// constructor can't be changed through this type's property.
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
