/*
 * Tests two Thumbnail server controls by building a throwaway web site in a temp folder that holds
 * the needed assemblies in bin and an 800x600 source image. Each test writes a one-control page,
 * hosts the site through Host, renders the page, and checks the returned markup and the files the
 * control wrote. xUnit builds a fresh instance per test, so each test gets its own folder, which
 * Dispose deletes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Xunit;

namespace SOLDETIX.Tests
{
    /// <summary>Runs in the site's AppDomain and serves one page through Mono's ASP.NET runtime.</summary>
    public class Host : MarshalByRefObject
    {
        public string Get(string page)
        {
            var writer = new StringWriter();
            // The whole response, error pages included, is written into the writer, so a failing
            // page still returns text that a test can search.
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, "", writer));
            return writer.ToString();
        }
    }

    public class ThumbnailTests : IDisposable
    {
        private readonly string site = Path.Combine(Path.GetTempPath(), "soldetix-" + Guid.NewGuid().ToString("N"));

        public ThumbnailTests()
        {
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            // Host must be in bin so the new application domain can load it, and the control
            // assemblies must be there so the page's Register directive resolves.
            foreach (var type in new[] { typeof(Host), typeof(SOLDETIX.Thumbnail), typeof(SOLDETIX.ServerControls.Thumbnail) })
                File.Copy(type.Assembly.Location, Path.Combine(site, "bin", Path.GetFileName(type.Assembly.Location)));
            using (var source = new Bitmap(800, 600))
                source.Save(Path.Combine(site, "pic.png"));
        }

        public void Dispose()
        {
            Directory.Delete(site, true);
        }

        private string Render(string assembly, string attributes)
        {
            // The same string is used as namespace and assembly, so this only works where each
            // control's namespace matches its assembly name.
            File.WriteAllText(Path.Combine(site, "page.aspx"),
                "<%@ Page Language=\"C#\" %>\n<%@ Register TagPrefix=\"s\" Namespace=\"" + assembly + "\" Assembly=\"" + assembly + "\" %>\n" +
                "<s:Thumbnail id=\"t\" runat=\"server\" " + attributes + " />");
            // Each call creates a new application host for the site, where the freshly written
            // page is compiled and run.
            var host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
            return host.Get("page.aspx");
        }

        private Size SizeOf(string file)
        {
            // Disposing the image releases the file before Dispose deletes the folder.
            using (var image = Image.FromFile(Path.Combine(site, file)))
                return image.Size;
        }

        [Fact]
        public void ServerControlDerivesHeightWritesThumbAndNoLog()
        {
            // For an 800x600 source and width 200, the derived height is 200*600/800 = 150.
            var html = Render("SOLDETIX.ServerControls", "ImageUrl=\"pic.png\" ThumbFolder=\"thumbs\" ThumbWidth=\"200\" Log=\"true\"");
            Assert.Contains("src=\"thumbs/pic.png\"", html);
            Assert.Equal(new Size(200, 150), SizeOf("thumbs/pic.png"));
            Assert.False(File.Exists(Path.Combine(site, "thumbs/Log.txt")));
        }

        [Fact]
        public void ServerControlDerivesWidth()
        {
            // For height 60, the derived width is 60*800/600 = 80.
            Render("SOLDETIX.ServerControls", "ImageUrl=\"pic.png\" ThumbFolder=\"thumbs\" ThumbHeight=\"60\"");
            Assert.Equal(new Size(80, 60), SizeOf("thumbs/pic.png"));
        }

        [Fact]
        public void ServerControlKeepsExistingThumb()
        {
            Directory.CreateDirectory(Path.Combine(site, "thumbs"));
            using (var old = new Bitmap(10, 10))
                old.Save(Path.Combine(site, "thumbs/pic.png"));
            var html = Render("SOLDETIX.ServerControls", "ImageUrl=\"pic.png\" ThumbFolder=\"thumbs\" ThumbWidth=\"200\"");
            Assert.Contains("src=\"thumbs/pic.png\"", html);
            // A thumbnail that already exists is left as it was, not regenerated at 200 wide.
            Assert.Equal(new Size(10, 10), SizeOf("thumbs/pic.png"));
        }

        [Fact]
        public void ServerControlShowsErrorImageAndLogsMissingSource()
        {
            Directory.CreateDirectory(Path.Combine(site, "thumbs"));
            var html = Render("SOLDETIX.ServerControls", "ImageUrl=\"gone.png\" ThumbFolder=\"thumbs\" ThumbWidth=\"200\" ErrorImage=\"error.png\" Log=\"true\"");
            Assert.Contains("src=\"error.png\"", html);
            Assert.Contains("gone.png", File.ReadAllText(Path.Combine(site, "thumbs/Log.txt")));
        }

        [Fact]
        public void PreviewHasFixedSizeAndMissingSourceFailsThePage()
        {
            var html = Render("SOLDETIX", "ImageUrl=\"pic.png\" ThumbFolder=\"previews\" ThumbWidth=\"100\" ThumbHeight=\"100\"");
            Assert.Contains("src=\"previews/pic.png\"", html);
            // Giving both sizes yields exactly 100x100, ignoring the source's 4:3 ratio.
            Assert.Equal(new Size(100, 100), SizeOf("previews/pic.png"));
            Assert.Contains("FileNotFoundException", Render("SOLDETIX", "ImageUrl=\"gone.png\" ThumbFolder=\"previews\" ThumbWidth=\"100\" ThumbHeight=\"100\""));
        }
    }
}
