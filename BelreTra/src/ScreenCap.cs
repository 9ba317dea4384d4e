using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Ralvavan.Config;

namespace ScreenCap
{
    /// <summary>
    /// Captures a window from the screen into CapImage; AutoSave writes it as a PNG into the note
    /// folder, beside the notes.
    /// </summary>
    public class Capture
    {
        public Form AppForm;
        public Bitmap CapImage;

        public void DoCapture()
        {
            // Only the part of the window that lies on its screen can be captured.
            Rectangle bounds = Rectangle.Intersect(AppForm.Bounds, Screen.FromControl(AppForm).Bounds);
            CapImage = new Bitmap(bounds.Width, bounds.Height);
            using (Graphics g = Graphics.FromImage(CapImage))
            {
                g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            }
        }

        public void AutoSave()
        {
            string folder = Registry2.noteLocation;
            Directory.CreateDirectory(folder);
            string path = folder + "Capture " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".png";
            using (FileStream file = new FileStream(path, FileMode.Create))
            {
                CapImage.Save(file, ImageFormat.Png);
            }
        }
    }
}
