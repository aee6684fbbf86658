/*
 * These tests build project JSON from anonymous objects whose property names match Projet, Objet
 * and PropertyBag entries. Each test writes that JSON into a new temporary folder, together with a
 * site.lwc file that holds only the JSON file's name, and runs the converter on site.lwc. They
 * then read the written palette, project and page files back and compare them. The last test
 * checks that conversion returns false for a missing JSON file and for a page name that points
 * outside the folder.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Xunit;

namespace EvvaTia.Tests
{
    public class JsonToPagConverterTests
    {
        /// <summary>
        /// Page template: the title, geometry, two colours, gradient and image lines get rewritten,
        /// while the two kept lines should pass through unchanged.
        /// </summary>
        private const string PageInnerPag = "LMPAGE.DLL\nPAGE {\nold title\n0 0 10 10 \nkept 1\nkept 2\nold colour 1\nold colour 2\nold gradient\nold image\n}";

        /// <summary>
        /// Pairs the arguments as name then value; an odd trailing name is dropped because the
        /// length is halved with integer division.
        /// </summary>
        private static object[] bag(params string[] namesAndValues)
        {
            return Enumerable.Range(0, namesAndValues.Length / 2)
                .Select(i => (object)new { Name = namesAndValues[2 * i], Value = namesAndValues[2 * i + 1] })
                .ToArray();
        }

        /// <summary>
        /// No OrderPosition member is set here, so the deserialised Objet leaves it null.
        /// </summary>
        private static object objet(string type, string innerPag, object[] propertyBag, params object[] children)
        {
            return new { Type = type, InnerPag = innerPag, PropertyBag = propertyBag, Children = children };
        }

        private static object page(string fileName, params object[] children)
        {
            // Fixed title Home and size 800 by 600 show up in the rewritten page text as TT:Home
            // and 0 0 800 600.
            return objet("LMPAGE.DLL", PageInnerPag, bag("fileName", fileName, "title", "Home", "W", "800", "H", "600"), children);
        }

        // Writes site.json and site.lwc naming it into a new folder, then converts site.lwc.
        private static bool convert(out string dir, params object[] objets)
        {
            // A fresh GUID folder per call keeps the tests from reading each other's output.
            dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            // The alpha values 255, 128, 0 and 64 are all distinct, so a palette line shows
            // whether alpha was written first.
            var projet = new
            {
                Version = "7.1",
                DefaultPageName = "index.pag",
                Palette = new
                {
                    PaletteColors = new[]
                    {
                        new { Name = "Color1", A = 255, R = 10, G = 20, B = 30 },
                        new { Name = "Color2", A = 128, R = 40, G = 50, B = 60 },
                        new { Name = "Color3", A = 0, R = 70, G = 80, B = 90 },
                        new { Name = "Color4", A = 64, R = 100, G = 110, B = 120 },
                    }
                },
                Objets = objets
            };
            File.WriteAllText(Path.Combine(dir, "site.json"), JsonConvert.SerializeObject(projet));
            // The converter later replaces this one-line file with a project file that carries
            // Version and DefaultPage.
            File.WriteAllText(Path.Combine(dir, "site.lwc"), "site.json");
            return new JsonToPagConverter(Path.Combine(dir, "site.lwc")).convertJsonToPag();
        }

        private static string readPage(string dir, string fileName)
        {
            // Line endings are normalised so the comparisons hold whatever endings the converter
            // writes.
            return File.ReadAllText(Path.Combine(dir, fileName)).Replace("\r\n", "\n");
        }

        [Fact]
        public void convertsProjectIntoPaletteProjectAndPageFiles()
        {
            var grandChild = objet("LMTXT.DLL", "GRANDCHILD", bag());
            // The second page has no children, so its file should hold only the header and the
            // page block.
            Assert.True(convert(out var dir, page("index.pag", objet("LMTXT.DLL", "CHILD", bag(), grandChild)), page("second.pag")));

            // Each colour appears as name A R G B, so Color2 is written as 128 40 50 60 between
            // MASKCOLOR { and }.
            Assert.Equal(new[] { "MASKCOLOR {", "Color1 255 10 20 30", "Color2 128 40 50 60", "Color3 0 70 80 90", "Color4 64 100 110 120", "}" },
                File.ReadAllLines(Path.Combine(dir, "Palette.LMPAL")));
            var lwc = File.ReadAllText(Path.Combine(dir, "site.lwc"));
            Assert.Contains("Version=\"7.1\"", lwc);
            Assert.Contains("<DefaultPage>index.pag</DefaultPage>", lwc);
            var dashes = new string('-', 73);
            var header = "DALSATIX-HYPERMEDIA PAGE\nversion : 7.1\n" + dashes + "\nMASKCOLOR {\n.\\Palette.LMPAL\n}\n" + dashes + "\n";
            // Without bgColor properties both colour lines come out empty, the gradient is 0 and
            // the image is NULL.
            var pageText = "LMPAGE.DLL\nPAGE {\nTT:Home\n0 0 800 600 \nkept 1\nkept 2\n\n\n0\nNULL\n}\n" + dashes + "\n";
            // Children follow their page depth-first, each closed by the 73-dash separator line.
            Assert.Equal(header + pageText + "CHILD\n" + dashes + "\nGRANDCHILD\n" + dashes + "\n", readPage(dir, "index.pag"));
            Assert.Equal(header + pageText, readPage(dir, "second.pag"));
        }

        [Fact]
        public void rewritesPageColoursGradientAndBackgroundImage()
        {
            // rgba(255, 0, 16, 0.5) becomes ARGB:7FFF0010 because 0.5 × 255 = 127.5 is written as
            // 7F; alpha 1 gives FF.
            var vertical = objet("LMPAGE.DLL", PageInnerPag, bag("fileName", "a.pag", "bgColor1", "rgba(255, 0, 16, 0.5)",
                "bgColor2", "rgba(1, 2, 3, 1)", "bgGradientOrientation", "vertical", "bgImgSrc", "images/bg.png?v=2"));
            // A hex colour is copied as it stands and the missing second colour leaves an empty
            // line; horizontal gives 1, vertical gives 2.
            var horizontal = objet("LMPAGE.DLL", PageInnerPag, bag("fileName", "b.pag", "bgColor1", "#FFFFFF", "bgGradientOrientation", "horizontal"));
            Assert.True(convert(out var dir, vertical, horizontal));

            // The image path loses its ?v=2 query and takes backslashes.
            Assert.Contains("\nARGB:7FFF0010\nARGB:FF010203\n2\nimages\\bg.png\n}\n", readPage(dir, "a.pag"));
            Assert.Contains("\n#FFFFFF\n\n1\nNULL\n}\n", readPage(dir, "b.pag"));
        }

        [Fact]
        public void rewritesEachObjectTypeAndLeavesMenuChildrenOut()
        {
            // A web object with TextText is turned into an LMTXT TEXTE block holding the text as
            // HTML, and its old body is dropped.
            var web = objet("LMOWEB.DLL", "LMOWEB.DLL\nOBJWEB {\n0 0 10 10\nold web\n}", bag("TextText", "Hello"));
            // With IsCustomCode true the web object's innerPag is kept as it is.
            var customWeb = objet("LMOWEB.DLL", "LMOWEB.DLL\nOBJWEB {\ncustom web\n}", bag("IsCustomCode", "true"));
            var image = objet("LMIMG.DLL", "LMIMG.DLL\r\nIMG {\r\n.\\images\\old.png\r\n}", bag("imgFile", "./images/photo.png"));
            // With imgFile empty, the first mask entry supplies the path, so the output reads
            // a.png rather than old.png.
            var maskImage = objet("LMIMG.DLL", "LMIMG.DLL\r\nIMG {\r\n.\\Images\\old.png\r\n}", bag("imgFile", "", "mask", "./images/a.png;./images/b.png"));
            // The panel's JSON innerPag loses m_BodyBGFilename and keeps its other members.
            var panel = objet("LMPANEL.DLL", "{\"m_BodyBGFilename\":\"bg.png\",\"m_Other\":\"1\"}", bag());
            // The menu itself is written out but its item child is not.
            var menu = objet("LMSimpleMenu.DLL", "MENU", bag(), objet("LMTXT.DLL", "MENU ITEM", bag()));
            Assert.True(convert(out var dir, page("index.pag", web, customWeb, image, maskImage, panel, menu)));

            var text = readPage(dir, "index.pag");
            Assert.Contains("\nLMTXT.DLL\nTEXTE {\n0 0 10 10\nHTML [\nHello\n] HTML\n0 0 0 0\n0 0 0 0\nColor10\n0 0 1 0\n0 0 255 0\n0 0 0 0\n}\n", text);
            Assert.DoesNotContain("old web", text);
            Assert.Contains("\nLMOWEB.DLL\nOBJWEB {\ncustom web\n}\n", text);
            Assert.Contains("\nLMIMG.DLL\nIMG {\n.\\images\\photo.png\n}\n", text);
            Assert.Contains("\nLMIMG.DLL\nIMG {\n.\\images\\a.png\n}\n", text);
            Assert.Contains("\n{\"m_Other\":\"1\"}\n", text);
            Assert.Contains("\nMENU\n", text);
            Assert.DoesNotContain("MENU ITEM", text);
        }

        [Fact]
        public void ordersChildrenByOrderPositionFieldElseByProperty()
        {
            // The field and the property disagree, so each order shows which one was used.
            var children = new[]
            {
                new { Type = "LMTXT.DLL", InnerPag = "FIRST LISTED", OrderPosition = 2, PropertyBag = bag("OrderPosition", "1") },
                new { Type = "LMTXT.DLL", InnerPag = "SECOND LISTED", OrderPosition = 1, PropertyBag = bag("OrderPosition", "2") },
            };
            // Both parents share the same children; only this one carries the OrderPosition field.
            // Its children come out by their field values (SECOND first), while the other parent's
            // children follow the property values (FIRST first).
            var byField = new { Type = "LMPANEL.DLL", InnerPag = "BY FIELD", OrderPosition = 1, PropertyBag = bag(), Children = children };
            var byProperty = objet("LMPANEL.DLL", "BY PROPERTY", bag(), children);
            Assert.True(convert(out var dir, page("index.pag", byField, byProperty)));

            var text = readPage(dir, "index.pag");
            // The slice runs from BY FIELD up to BY PROPERTY, so each order is checked within its
            // own parent.
            var byFieldText = text.Substring(text.IndexOf("BY FIELD"), text.IndexOf("BY PROPERTY") - text.IndexOf("BY FIELD"));
            var byPropertyText = text.Substring(text.IndexOf("BY PROPERTY"));
            Assert.True(byFieldText.IndexOf("SECOND LISTED") < byFieldText.IndexOf("FIRST LISTED"));
            Assert.True(byPropertyText.IndexOf("FIRST LISTED") < byPropertyText.IndexOf("SECOND LISTED"));
        }

        [Fact]
        public void replacesChildCountAndPaletteColourTokens()
        {
            // BackgroundColor2 R resolves to 40 and BackgroundColor4 A to 64, the R of Color2 and
            // the A of Color4 in the test palette.
            var tokens = objet("LMTXT.DLL", "N=__NB_CHILDREN__ R=__WCX__COLOR__BackgroundColor2__R__ A=__WCX__COLOR__BackgroundColor4__A__",
                bag(), objet("LMTXT.DLL", "LEAF N=__NB_CHILDREN__", bag()), objet("LMTXT.DLL", "TWO", bag()));
            Assert.True(convert(out var dir, page("index.pag", tokens)));

            var text = readPage(dir, "index.pag");
            Assert.Contains("\nN=2 R=40 A=64\n", text);
            Assert.Contains("\nLEAF N=0\n", text);
        }

        [Fact]
        public void failsForMissingJsonFileOrPageFileOutsideFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "site.lwc"), "missing.json");
            // A site.lwc that names an absent JSON file makes conversion return false.
            Assert.False(new JsonToPagConverter(Path.Combine(dir, "site.lwc")).convertJsonToPag());

            var outsideName = Guid.NewGuid() + ".pag";
            // A page name climbing out with ..\ must fail, and no file may appear in the parent
            // temp folder.
            Assert.False(convert(out dir, page("..\\" + outsideName)));
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), outsideName)));
        }
    }
}
