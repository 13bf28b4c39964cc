/*
 * Renders an ASP.NET image whose ImageUrl is swapped, just before output, for a thumbnail URL in
 * ThumbFolder. The thumbnail is generated from the mapped source file only when no file of the
 * same name already exists there. On any failure, the ErrorImage URL is shown instead. If Log is
 * on, the exception message is written to Log.txt in the thumb folder.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Drawing;
using System.Web.UI.WebControls;

namespace SOLDETIX.ServerControls
{
    [ToolboxData("<{0}:Thumbnail runat=server></{0}:Thumbnail>")]
    public class Thumbnail : System.Web.UI.WebControls.Image
    {
        /// <summary>
        /// Read when the control is constructed, so a current HTTP context must exist at that
        /// point.
        /// </summary>
        private HttpServerUtility Server = HttpContext.Current.Server;

        private string _ThumbFolder;
        public string ThumbFolder
        {
            get { return _ThumbFolder; }
            set { _ThumbFolder = value; }
        }

        private int _ThumbHeight;
        public int ThumbHeight
        {
            get { return _ThumbHeight; }
            set { _ThumbHeight = value; }
        }

        private int _ThumbWidth;
        public int ThumbWidth
        {
            get { return _ThumbWidth; }
            set { _ThumbWidth = value; }
        }

        private string _ErrorImage;
        public string ErrorImage
        {
            get { return _ErrorImage; }
            set { _ErrorImage = value; }
        }

        private bool _Log;
        public bool Log
        {
            get { return _Log; }
            set { _Log = value; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            string log = null;

            try
            {
                string sourcePath = Server.MapPath(ImageUrl);
                FileInfo f = new FileInfo(sourcePath);
                string folder = Server.MapPath(ThumbFolder);
                string path = Path.Combine(folder, f.Name);
                // Thumbnails are matched only by file name, so an existing file is reused whatever
                // its size.
                if (!File.Exists(path))
                {
                    using (System.Drawing.Image Img = System.Drawing.Image.FromFile(sourcePath))
                    {
                        // A zero dimension is derived from the other one to keep the aspect ratio.
                        // For example, an 800x600 source with ThumbWidth 200 gives height
                        // (600/800)*200 = 150.
                        if (ThumbHeight == 0)
                        {
                            // Writing back to the property keeps the derived value for later
                            // renders of this instance.
                            ThumbHeight = (int)(((double)Img.Height / Img.Width) * ThumbWidth);
                        }
                        if (ThumbWidth == 0)
                        {
                            ThumbWidth = (int)(((double)Img.Width / Img.Height) * ThumbHeight);
                        }

                        using (System.Drawing.Image ThumbnailImage = Img.GetThumbnailImage(ThumbWidth, ThumbHeight, new System.Drawing.Image.GetThumbnailImageAbort(ThumbnailCallback), IntPtr.Zero))
                        {
                            if (!Directory.Exists(folder))
                            {
                                Directory.CreateDirectory(folder);
                            }
                            ThumbnailImage.Save(path);
                        }
                    }
                }
                //Set the ImageUrl to the thumbnail in the thumb folder
                ImageUrl = Path.Combine(ThumbFolder, f.Name);
            }
            catch (Exception ex)
            {
                // Any exception from mapping, loading or saving ends up here.
                ImageUrl = ErrorImage;
                log = ex.Message;
            }

            if (Log)
            {
                if (!string.IsNullOrEmpty(log))
                {
                    // Logging errors are swallowed so that rendering still happens.
                    try
                    {
                        string path = Path.Combine(Server.MapPath(ThumbFolder), "Log.txt");
                        // Overwrites the file, so it holds only the latest message.
                        File.WriteAllText(path, log);
                    }
                    catch (Exception)
                    {}
                }
            }
            // Emits the img tag with whichever ImageUrl was set above.
            base.Render(writer);
        }


        /// <summary>
        /// Passed as the abort delegate; it always returns true.
        /// </summary>
        public bool ThumbnailCallback()
        {
            return true;
        }
    }
}
