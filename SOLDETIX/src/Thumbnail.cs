namespace SOLDETIX
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Runtime;
    using System.IO;
    using System.Drawing;

    /// <summary>
    /// Thumbnail Control.
    /// </summary>
    [ToolboxData("<{0}:Thumbnail runat=server></{0}:Thumbnail>")]
    public class Thumbnail : System.Web.UI.WebControls.Image
    {
        /// <summary>
        /// The server is taken from the current request when the control is constructed, so it
        /// needs an HttpContext.
        /// </summary>
        private HttpServerUtility Server = HttpContext.Current.Server;

        /// <summary>
        /// Attribute which holds the value for the ThumbFolder property.
        /// </summary>
        private string thumbFolder;

        /// <summary>
        /// Attribute which holds the value for the ThumbHeight property.
        /// </summary>
        private int thumbHeight;

        /// <summary>
        /// Attribute which holds the value for the ThumbWidth property.
        /// </summary>
        private int thumbWidth;
        #region <<Properties>>
        /// <summary>
        /// Get/set the thumb photo folder.
        /// </summary>
        public string ThumbFolder
        {
            get { return thumbFolder; }
            set { thumbFolder = value; }
        }

        /// <summary>
        /// get/set the thumb height.
        /// </summary>
        public int ThumbHeight
        {
            get { return thumbHeight; }
            set { thumbHeight = value; }
        }


        /// <summary>
        /// get/set the thumb width.
        /// </summary>
        public int ThumbWidth
        {
            get { return thumbWidth; }
            set { thumbWidth = value; }
        }
        #endregion

        /// <summary>
        /// overriding the onprerender for the control.
        /// </summary>
        /// <param name="e">eventargs</param>
        protected override void OnPreRender(EventArgs e)
        {
            string sourcePath;
            FileInfo fi;
            string targetPath;
            string targetFullPath;
            try
            {
                sourcePath = Server.MapPath(ImageUrl);
                fi = new FileInfo(sourcePath);
                targetPath = Server.MapPath(ThumbFolder);
                // The preview takes the source's file name, so two sources with the same name
                // share one preview.
                targetFullPath = Path.Combine(targetPath, fi.Name);

                // The preview is made only when no file of the same name exists in the preview
                // folder, so a changed source picture keeps its old preview until that file is
                // removed.
                if (!File.Exists(targetFullPath))
                {
                    using (System.Drawing.Image img = System.Drawing.Image.FromFile(sourcePath))
                    // Width and height come straight from ThumbWidth and ThumbHeight, so the
                    // source's aspect ratio is not kept.
                    using (System.Drawing.Image thumbImg = img.GetThumbnailImage(ThumbWidth, ThumbHeight, new System.Drawing.Image.GetThumbnailImageAbort(ThumbnailCallback), IntPtr.Zero))
                    {
                        // The folder is created only when a preview must be written.
                        if (!Directory.Exists(targetPath))
                            Directory.CreateDirectory(targetPath);

                        thumbImg.Save(targetFullPath);
                    }
                }

                // ImageUrl is replaced with the preview path, so the page renders the preview
                // rather than the full picture.
                ImageUrl = Path.Combine(ThumbFolder, fi.Name);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            base.OnPreRender(e);
        }

        public bool ThumbnailCallback()
        {
            return true;
        }
    }
}
