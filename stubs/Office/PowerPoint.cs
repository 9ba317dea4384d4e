// Stand-in for Microsoft PowerPoint's interop (Microsoft.Office.Interop.PowerPoint): PowerPoint is
// a host program that is not on this platform. Only the members DocumentToImage (001) calls:
// opening reads the file into a presentation of one blank slide in PowerPoint's default slide
// size (720 by 540 points, 4:3), and a slide's Export writes a blank GIF (the one filter the
// caller asks for) of the asked size.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class ApplicationClass
    {
        private Presentations presentations;

        public ApplicationClass()
        {
            presentations = new Presentations();
        }

        public Presentations Presentations
        {
            get { return presentations; }
        }

        public void Quit()
        {
        }
    }

    public class Presentations
    {
        internal Presentations()
        {
        }

        public Presentation Open(string fileName, MsoTriState readOnly, MsoTriState untitled, MsoTriState withWindow)
        {
            File.ReadAllBytes(fileName);
            return new Presentation();
        }
    }

    public class Presentation
    {
        private Slides slides;
        private PageSetup pageSetup;

        internal Presentation()
        {
            slides = new Slides(new Slide[] { new Slide() });
            pageSetup = new PageSetup();
        }

        public Slides Slides
        {
            get { return slides; }
        }

        public PageSetup PageSetup
        {
            get { return pageSetup; }
        }

        public void Close()
        {
        }
    }

    public class Slides
    {
        private Slide[] slides;

        internal Slides(Slide[] slides)
        {
            this.slides = slides;
        }

        /// <summary>
        /// Slides are counted from 1.
        /// </summary>
        public Slide this[int index]
        {
            get { return slides[index - 1]; }
        }
    }

    public class Slide
    {
        internal Slide()
        {
        }

        public void Export(string fileName, string filterName, int scaleWidth, int scaleHeight)
        {
            using (Bitmap image = new Bitmap(scaleWidth, scaleHeight))
            using (Graphics graphics = Graphics.FromImage(image))
            using (FileStream stream = File.Create(fileName))
            {
                graphics.Clear(Color.White);
                image.Save(stream, ImageFormat.Gif);
            }
        }
    }

    /// <summary>
    /// The slide size in points.
    /// </summary>
    public class PageSetup
    {
        public float SlideWidth
        {
            get { return 720; }
        }

        public float SlideHeight
        {
            get { return 540; }
        }
    }
}
