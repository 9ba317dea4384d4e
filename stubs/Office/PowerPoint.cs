// Stand-in for Microsoft PowerPoint's interop (Microsoft.Office.Interop.PowerPoint): PowerPoint is
// a host program that is not on this platform. Only the members DocumentToImage (001) calls:
// opening reads the file into a presentation of one blank slide, and a slide's Export writes a
// blank GIF (the one filter the caller asks for) of the asked size. The application has no
// window here, so its Width and Height are 0.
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
            presentations = new Presentations(this);
        }

        public float Width { get; set; }

        public float Height { get; set; }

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
        private ApplicationClass application;

        internal Presentations(ApplicationClass application)
        {
            this.application = application;
        }

        public Presentation Open(string fileName, MsoTriState readOnly, MsoTriState untitled, MsoTriState withWindow)
        {
            File.ReadAllBytes(fileName);
            return new Presentation(application);
        }
    }

    public class Presentation
    {
        private Slides slides;

        internal Presentation(ApplicationClass application)
        {
            slides = new Slides(new Slide[] { new Slide(new Design(application)) });
        }

        public Slides Slides
        {
            get { return slides; }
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
        private Design design;

        internal Slide(Design design)
        {
            this.design = design;
        }

        public Design Design
        {
            get { return design; }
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

    public class Design
    {
        private ApplicationClass application;

        internal Design(ApplicationClass application)
        {
            this.application = application;
        }

        public ApplicationClass Application
        {
            get { return application; }
        }
    }
}
