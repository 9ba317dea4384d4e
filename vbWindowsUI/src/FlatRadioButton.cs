/*
 * Radio button whose check circle is redrawn as a flat 11-by-11 ellipse after the standard
 * painting. The ellipse uses a border color, or a highlight color while highlighting is on and the
 * control has focus or the pointer. WndProc lets the base class handle each message, and after
 * WM_PAINT it draws the circle over the result. The property setters and OnMouseEnter call
 * Invalidate, so the next paint uses the new state. The three private fields hold the state that
 * painting reads and the properties expose.
 */
using System;
using Microsoft.VisualBasic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace vbWindowsUI
{
	public class FlatRadioButton : System.Windows.Forms.RadioButton
	{
        /// <summary>
        /// Hides the inherited MouseEnter event; OnMouseEnter raises this one with the control as
        /// sender.
        /// </summary>
        public new event MouseEnterEventHandler MouseEnter;

        public delegate void MouseEnterEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Repaints on entry so WndProc can switch the circle to the highlight color, then raises
        /// the event if any handler is attached.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
		{
			if (mblnHighlight)
			{
				Invalidate();
			}
            if (MouseEnter != null)
            {
                MouseEnter(this, e);
            }
        }

        protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);

			if (m.Msg != Win32API.WindowsMessages.WM_PAINT)
			{
				return;
			}

			Pen p;
            float x = 0, y;

            // Vertical position of the circle: 2 for top alignments, 12 above the bottom for
            // bottom ones, otherwise centred. Centring subtracts 13 for an odd height and 12 for
            // an even one, with integer division, so a height of 17 gives (17 - 13) / 2 = 2 and 16
            // gives (16 - 12) / 2 = 2.
            switch (CheckAlign)
			{
				case System.Drawing.ContentAlignment.TopLeft:
				case System.Drawing.ContentAlignment.TopCenter:
				case System.Drawing.ContentAlignment.TopRight:
					y = 2;
					break;
				case System.Drawing.ContentAlignment.BottomLeft:
				case System.Drawing.ContentAlignment.BottomCenter:
				case System.Drawing.ContentAlignment.BottomRight:
					y = ClientRectangle.Bottom - 12;
					break;
				default:
					if (Math.IEEERemainder(Height, 2) != 0)
					{
						y = (Height - 13) / 2;
					}
					else
					{
						y = (Height - 12) / 2;
					}
					break;
			}

			// Horizontal position, centred the same way as y for centre alignments and 12 from the
			// right edge for right ones; left alignments keep x at 0.
			switch (CheckAlign)
			{
				case System.Drawing.ContentAlignment.TopCenter:
				case System.Drawing.ContentAlignment.MiddleCenter:
				case System.Drawing.ContentAlignment.BottomCenter:
					if (Math.IEEERemainder(Width, 2) != 0)
					{
						x = (Width - 13) / 2;
					}
					else
					{
						x = (Width - 12) / 2;
					}
					break;
				case System.Drawing.ContentAlignment.TopRight:
				case System.Drawing.ContentAlignment.MiddleRight:
				case System.Drawing.ContentAlignment.BottomRight:
					x = Width - 12;
					break;
			}

			// Design mode always shows the plain border color.
			if (!DesignMode && mblnHighlight && ((Focused || ClientRectangle.Contains(PointToClient(Control.MousePosition)))))
			{
				p = new Pen(mclrHighlight);
			}
			else
			{
				p = new Pen(mclrBorder);
			}

            // Draws straight onto the control after the base painting has finished; the Graphics
            // and the Pen are disposed right after the ellipse is drawn.
            Graphics g = CreateGraphics();
			// Conversion.Int floors the float positions, and the checked cast throws on overflow
			// instead of wrapping.
			Rectangle r = new Rectangle(checked((int)Microsoft.VisualBasic.Conversion.Int(x)), checked((int)Microsoft.VisualBasic.Conversion.Int(y)), 11, 11);
            g.DrawEllipse(p, r);
            g.Dispose();
            p.Dispose();
		}

        /// <summary>
        /// These defaults match the values tested by the ShouldSerialize methods; the flat style is
        /// set once here.
        /// </summary>
        public FlatRadioButton()
        {
            mblnHighlight = true;
            mclrHighlight = SystemColors.Highlight;
            mclrBorder = SystemColors.ControlDark;

            // Ensures that this control is displayed as desired
            base.FlatStyle = FlatStyle.Flat;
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
                // Equal values return early and cause no repaint; design mode never repaints from
                // here.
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
		
		[Category("Appearance")]
        [Description("The color of the control's border when it receives focus or the mouse pointer enters its client rectangle.")]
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
                // Repaints only when highlighting is on, since otherwise this color is never
                // drawn.
                if (!DesignMode && mblnHighlight)
                {
                    Invalidate();
                }
            }

        }

        /// <summary>
        /// Follows the Windows Forms designer convention: the property is written to generated code
        /// only when this returns true, that is when the color differs from SystemColors.Highlight.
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
        /// Getter only and hidden from the property grid, so the Flat style set in the constructor
        /// can't be changed through this property.
        /// </summary>
        [Browsable(false)]
        public new FlatStyle FlatStyle
        {
            get
            {
                return base.FlatStyle;
            }
        }


		#endregion

		#region  Variables 
		
		/// <summary>
		/// Shared state read by WndProc and written by the constructor and the property setters.
		/// </summary>
		private bool mblnHighlight;
		private Color mclrHighlight;
		private Color mclrBorder;
		#endregion
	}
}
