/*
 * Converts a project whose first line names a JSON file into page text files. The JSON is
 * deserialized into a project, a palette file is written beside it, the project file is
 * overwritten from a template, and then one page file is written per top-level object. Each page
 * file holds a fixed header followed by the object's inner text, with each child's text appended
 * recursively after dashed separator lines. The object's Type string selects a rewrite of its
 * inner text for pages, web text, images and panels before its children are appended. Any
 * exception ends the run with a false result, and files already written stay on disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using EvvaTiaCommon;
using System.Text.RegularExpressions;
using System.Globalization;
using Newtonsoft.Json;

namespace EvvaTia
{
    public partial class JsonToPagConverter
    {
        /// <summary>
        /// Path of the project file; its first line is read to find the JSON, and exportLWC later
        /// overwrites the whole file.
        /// </summary>
        public string m_projectFilePath { get; set; }

        public JsonToPagConverter(string projectFilePath)
        {
            m_projectFilePath = projectFilePath;
        }

        /// <summary>
        /// Returns true only when the JSON file exists and every step finishes without throwing;
        /// exceptions are swallowed into false. The JSON path must be read before exportLWC,
        /// because that call replaces the project file's content.
        /// </summary>
        public bool convertJsonToPag()
        {
            var err = false;
            try
            {
                // Example: a project at C:\p\a.lwc whose first line is data.json gives
                // C:\p\data.json. First() throws on an empty project file, which the catch turns
                // into false.
                var jsonFilePath = Path.GetDirectoryName(m_projectFilePath) + Path.DirectorySeparatorChar + File.ReadLines(m_projectFilePath).First();
                if (File.Exists(jsonFilePath))
                {
                    var strWithJson = File.ReadAllText(jsonFilePath);
                    var projectDirPath = Path.GetDirectoryName(jsonFilePath);
                    var LMProject = JsonConvert.DeserializeObject<Projet>(strWithJson);

                    exportPalette(LMProject.Palette.PaletteColors.ToList(), projectDirPath);
                    exportLWC(ref LMProject);
                    List<Objet> listObj = LMProject.Objets.ToList();
                    for (int i=0; i<listObj.Count; i++)
                    {
                        Objet obj  = listObj[i];
                        // A "fileName" that resolves outside the project directory throws and
                        // aborts the run; an existing file is overwritten because append is false.
                        using (var writer = new StreamWriter(getPathInsideDir(projectDirPath, obj.PropertyBag.FindValue("fileName")),false))
                        {
                            writer.Write(getPagHeader(ref LMProject));
                            writer.Write(getCompleteObjInnerPag(ref obj, ref LMProject));
                            writer.Flush();
                            writer.Close();
                        }
                    }
                }
                else
                {
                    err = true;
                }
            }
            catch (Exception)
            {
                err = true;
            }

            return (!err);
        }

        /// <summary>
        /// Resolves fileName under dirPath and throws IOException unless the result lies strictly
        /// inside it, compared case-insensitively. Example: dir C:\p with "..\x.pag" gives
        /// C:\x.pag, which does not start with C:\p\ and throws; an empty name resolves to C:\p\
        /// itself, equal in length, so it throws too.
        /// </summary>
        private static string getPathInsideDir(string dirPath, string fileName)
        {
            var fullDir = Path.GetFullPath(dirPath + @"\");
            var fullPath = Path.GetFullPath(dirPath + @"\" + fileName);
            if (fullPath.Length <= fullDir.Length || !fullPath.StartsWith(fullDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Page file name must refer to a file inside the project directory.");
            }
            return fullPath;
        }

        /// <summary>
        /// Turns each "rgba(r, g, b, a)" into "ARGB:" plus hex bytes with alpha first, keeping
        /// other text as is. Example: rgba(255, 0, 16, 0.5) gives 0.5*255 = 127.5, truncated to 127
        /// = 7F, so ARGB:7FFF0010. Alpha uses invariant culture so "0.5" parses under any locale.
        /// </summary>
        private string getBgColor(string bgColor)
        {
            return Regex.Replace(bgColor, @"rgba[(]([0-9]+)\W+([0-9]+)\W+([0-9]+)\W+(.+)[)]", delegate (Match m ) {
                return "ARGB:" + ((int)(double.Parse(m.Groups[4].ToString(), CultureInfo.InvariantCulture) * 255)).ToString("X2")
                            +int.Parse(m.Groups[1].ToString()).ToString("X2")
                            +int.Parse(m.Groups[2].ToString()).ToString("X2")
                            +int.Parse(m.Groups[3].ToString()).ToString("X2");
            });
        }

        /// <summary>
        /// On the "PAGE {" line, the lines that follow are replaced by position with property-bag
        /// values (title, size, two background colours, gradient, background image), with two lines
        /// copied unchanged in between. It assumes enough lines follow "PAGE {"; fewer throw
        /// IndexOutOfRangeException.
        /// </summary>
        private string getPageInnerPag(ref Objet page)
        {
            var pageInnerPag = "";
            var pageLines = page.InnerPag.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            for (var lineIndex = 0; lineIndex < pageLines.Length; lineIndex++)
            {
                var lineData = pageLines[lineIndex];
                if (lineData == "PAGE {")
                {
                    pageInnerPag += lineData + Environment.NewLine;
                    // Each ++lineIndex consumes a template line whose old content is discarded in
                    // favour of the value written next.
                    lineData = pageLines[++lineIndex];
                    pageInnerPag += "TT:" + (page.PropertyBag.FindValue("title")) + Environment.NewLine;
                    lineData = pageLines[++lineIndex];
                    var pageWidth = page.PropertyBag.FindValue("W");
                    var pageHeight = page.PropertyBag.FindValue("H");
                    // Keeps the first two numbers and the separators and swaps in W and H for the
                    // third and fourth. Example: "0 0 800 600 " with W=1024, H=768 gives "0 0 1024
                    // 768 ". A line that doesn't match is copied without a newline.
                    pageInnerPag += Regex.Replace(lineData, @"([0-9.]+\W+[0-9.]+\W+)[0-9.]+(\W+)[0-9.]+(\W+)", delegate (Match m) {
                        return m.Groups[1].ToString()
                                + pageWidth + m.Groups[2].ToString()
                                + pageHeight + m.Groups[3].ToString() + Environment.NewLine ;
                    });
                    lineData = pageLines[++lineIndex];
                    pageInnerPag += lineData + Environment.NewLine;
                    lineData = pageLines[++lineIndex];
                    pageInnerPag += lineData + Environment.NewLine;
                    lineData = pageLines[++lineIndex];
                    pageInnerPag += getBgColor(page.PropertyBag.FindValue("bgColor1")) + Environment.NewLine;
                    lineData = pageLines[++lineIndex];
                    pageInnerPag += getBgColor(page.PropertyBag.FindValue("bgColor2")) + Environment.NewLine;
                    lineData = pageLines[++lineIndex];
                    var strBgGradient = page.PropertyBag.FindValue("bgGradientOrientation");
                    // vertical maps to 2, horizontal to 1, anything else to 0.
                    pageInnerPag += (strBgGradient == "vertical" ? "2" : strBgGradient == "horizontal" ? "1" : "0") + Environment.NewLine ;
                    lineData = pageLines[++lineIndex];
                    var bgImgSrc = page.PropertyBag.FindValue("bgImgSrc");
                    // The query part is dropped and slashes become backslashes: "img/bg.png?v=3"
                    // becomes "img\bg.png"; an empty path is written as NULL.
                    if (bgImgSrc.Contains("?"))
                    {
                        bgImgSrc = bgImgSrc.Split('?')[0];
                    }
                    bgImgSrc = bgImgSrc.Replace("/", "\\");
                    pageInnerPag += (bgImgSrc != "" ? bgImgSrc : "NULL") + Environment.NewLine ;
                    lineData = pageLines[++lineIndex];
                }
                // The line at index 26 of the split text is always replaced with this fixed value,
                // whatever it held.
                if (lineIndex == 26)
                {
                    lineData = "0 1 0 0 600 0 0 0 0";
                }
                // A newline goes between lines but not after the last, so the output ends as the
                // input did.
                pageInnerPag += lineData + (lineIndex < (pageLines.Length - 1) ? Environment.NewLine : "");
            }
            return pageInnerPag;
        }

        /// <summary>
        /// For objects without custom code, the DLL line is renamed and the OBJWEB block is rebuilt
        /// as a TEXTE block holding TextText as HTML with fixed trailing lines. Custom-code objects
        /// are copied line by line, each followed by a newline.
        /// </summary>
        private string getObjWebTextInnerPag(ref Objet obj)
        {
            var objWebTextInnerPag = "";
            var lines = obj.InnerPag.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            for (var lineIndex = 0; lineIndex < lines.Length; lineIndex++)
            {
                if (lines[lineIndex] == "LMOWEB.DLL" && obj.PropertyBag.FindValue("IsCustomCode") != "true")
                {
                    objWebTextInnerPag += "LMTXT.DLL" + Environment.NewLine;
                }
                else if (lines[lineIndex] == "OBJWEB {" && obj.PropertyBag.FindValue("IsCustomCode") != "true")
                {
                    objWebTextInnerPag += "TEXTE {" + Environment.NewLine ;
                    lineIndex++;
                    // The line right after the block header is carried over unchanged.
                    objWebTextInnerPag += lines[lineIndex] + Environment.NewLine ;
                    objWebTextInnerPag += "HTML [" + Environment.NewLine ;
                    var textText = obj.PropertyBag.FindValue("TextText");
                    textText = textText.Replace("\n\n", Environment.NewLine + Environment.NewLine);
                    // Long text is cut into 2000-character chunks joined by newlines; 4500
                    // characters give 2000, 2000 and 500.
                    var groups = textText.SplitOnLength(2000).ToArray();
                    textText = String.Join(Environment.NewLine, groups);
                    objWebTextInnerPag += textText + Environment.NewLine;
                    objWebTextInnerPag += "] HTML" + Environment.NewLine;
                    objWebTextInnerPag += "0 0 0 0" + Environment.NewLine;
                    objWebTextInnerPag += "0 0 0 0" + Environment.NewLine;
                    objWebTextInnerPag += "Color10" + Environment.NewLine;
                    objWebTextInnerPag += "0 0 1 0" + Environment.NewLine;
                    objWebTextInnerPag += "0 0 255 0" + Environment.NewLine;
                    objWebTextInnerPag += "0 0 0 0" + Environment.NewLine;
                    objWebTextInnerPag += "}";
                    // Lines after the block are dropped, and the output ends with "}" and no
                    // newline.
                    break;
                }
                else
                {
                    objWebTextInnerPag += lines[lineIndex] + Environment.NewLine ;
                }

            }
            return objWebTextInnerPag;
        }
        /// <summary>
        /// Splits the matched token on "__" and, if a part equals "COLOR", uses part 3 to pick one
        /// of four palette entries and part 4 to pick a channel. Example:
        /// "A__COLOR__B__BackgroundColor2__G" gives paletteColors[1].G. Without a COLOR part, or
        /// with another channel letter, the result is empty.
        /// </summary>
        private String replaceColor(Match m, List<PaletteColor> paletteColors)
        {
            string[] tokenParts = Regex.Split(m.ToString(),"__");

            if (tokenParts.Contains("COLOR"))
            {
                var valColorAtIdx = "";
                PaletteColor pal = null;
                switch (tokenParts[3])
                {
                    case "BackgroundColor1":
                        pal = paletteColors[0];
                        break;
                    case "BackgroundColor2":
                        pal = paletteColors[1];
                        break;
                    case "BackgroundColor3":
                        pal = paletteColors[2];
                        break;
                    case "BackgroundColor4":
                        pal = paletteColors[3];
                        break;
                }
                switch (tokenParts[4])
                {
                    case "R":
                        valColorAtIdx = (pal.R).ToString();
                        break;
                    case "G":
                        valColorAtIdx = (pal.G).ToString();
                        break;
                    case "B":
                        valColorAtIdx = (pal.B).ToString();
                        break;
                    case "A":
                        valColorAtIdx = (pal.A).ToString();
                        break;
                }
                return valColorAtIdx;
            }
            return "";
        }

        /// <summary>
        /// Rewrites obj.InnerPag in place after getInnerPagWithNbChildren, appends a dashed
        /// separator, then appends each child's output by recursion, so a whole subtree lands in
        /// one page file.
        /// </summary>
        private string getCompleteObjInnerPag(ref Objet obj, ref Projet projet)
        {
            var completeObjInnerPag = "";
            obj.InnerPag = getInnerPagWithNbChildren(ref obj, ref projet);
            if (obj.Type == "LMPAGE.DLL")
            {
                obj.InnerPag = getPageInnerPag(ref obj);
            }
            else if (obj.Type == "LMOWEB.DLL")
            {
                obj.InnerPag = getObjWebTextInnerPag(ref obj);
            }
            else if (obj.Type == "LMIMG.DLL")
            {
                // The text is cut at the first ".\images\" (searched in lower case); the rest of
                // that line is replaced by imgFile or, when it is empty, the first mask. Example:
                // "X\r\n.\images\old.png\r\nY" with imgFile new.png gives "X\r\nnew.png\r\nY". A
                // missing marker or a missing "\r\n" after it throws.
                var imgInnerPag = obj.InnerPag.Substring(0, obj.InnerPag.ToLower().IndexOf(".\\images\\"));
                var fromImagesDir = obj.InnerPag.Substring(obj.InnerPag.ToLower().IndexOf(".\\images\\"));
                var imgFile = obj.PropertyBag.FindByName("imgFile").Value;
                if (imgFile == "")
                {
                    var masks = obj.GetMask();
                    imgInnerPag += masks[0];
                }
                else {
                    imgInnerPag += imgFile;
                }
                // Slashes are turned into backslashes across the whole kept prefix, not only the
                // new file name.
                imgInnerPag = imgInnerPag.Replace("/", "\\");
                imgInnerPag += fromImagesDir.Substring(fromImagesDir.IndexOf("\r\n"));
                obj.InnerPag = imgInnerPag ;
            }
            else if (obj.Type == "LMPANEL.DLL" && obj.InnerPag.Contains("m_BodyBGFilename"))
            {
                // The lazy match removes each quoted m_BodyBGFilename entry up to the nearest
                // following quote and comma.
                var regexToSkipLine = @"""m_BodyBGFilename.*?"",";
                obj.InnerPag = Regex.Replace(obj.InnerPag, regexToSkipLine, "");
            }
            
            completeObjInnerPag = obj.InnerPag + Environment.NewLine +
                                "-------------------------------------------------------------------------" + Environment.NewLine ;
            var sortedChildren = new List<Objet>();

            // Children sort by the OrderPosition field when the parent has one, otherwise by the
            // bag's OrderPosition string, where "10" sorts before "9". OrderBy is stable, so equal
            // keys keep their order.
            if (obj.OrderPosition != null)
            {
                sortedChildren = obj.Children.OrderBy(t => t.OrderPosition).ToList();
            }
            else
            {
                sortedChildren = obj.Children.OrderBy(t => t.PropertyBag.FindValue("OrderPosition")).ToList();
            }

            // Simple menu objects are written without any children.
            if(obj.Type == "LMSimpleMenu.DLL") {
                sortedChildren = new List<Objet>();
            }

            for (int i = 0; i < sortedChildren.Count; i++)
            {
                var child = sortedChildren[i];
                if (child != null)
                {
                    completeObjInnerPag += getCompleteObjInnerPag(ref child, ref projet);
                }
            }

            return completeObjInnerPag;
        }

        /// <summary>
        /// Fixed apart from the version; it points at the palette file that exportPalette writes.
        /// </summary>
        private string getPagHeader(ref Projet projet)
        {
            var pagHeader = "";
            pagHeader += "DALSATIX-HYPERMEDIA PAGE" + Environment.NewLine ;
            pagHeader += "version : " + projet.Version + Environment.NewLine ;
            pagHeader += "-------------------------------------------------------------------------" + Environment.NewLine ;
            pagHeader += "MASKCOLOR {" + Environment.NewLine ;
            pagHeader += ".\\Palette.LMPAL" + Environment.NewLine ;
            pagHeader += "}" + Environment.NewLine ;
            pagHeader += "-------------------------------------------------------------------------" + Environment.NewLine ;
            return pagHeader;
        }

        /// <summary>
        /// Overwrites Palette.LMPAL with one "name A R G B" line per colour inside MASKCOLOR
        /// braces.
        /// </summary>
        private void exportPalette(List<PaletteColor> paletteColors, string projectDirPath)
        {
            var writer = new StreamWriter(projectDirPath + @"\" + "Palette.LMPAL", false);
            writer.WriteLine("MASKCOLOR {");
            foreach (var palColor in paletteColors)
            {
                writer.WriteLine(palColor.Name + " " + palColor.A + " " + palColor.R + " " + palColor.G + " " + palColor.B);
            }
            writer.WriteLine("}");
            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Reads the template from WcEmptyProject next to the running assembly, fills in version
        /// and default page, and overwrites the project file.
        /// </summary>
        private void exportLWC(ref Projet projet)
        {
            var templateWcxFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + @"WcEmptyProject\wcx_template.lwc";
            var templateText = File.ReadAllText(templateWcxFilePath);
            templateText = templateText.Replace("WCX_STR_DEFAULT_VERSION", projet.Version);
            templateText = templateText.Replace("WCX_STR_DEFAULT_PAG", projet.DefaultPageName);
            File.WriteAllText(m_projectFilePath, templateText);
        }

        /// <summary>
        /// Orders two children by their OrderPosition strings using culture-sensitive string
        /// comparison.
        /// </summary>
        private static int compareChildrenByOrderPosition(Objet Child1, Objet Child2)
        {
            return Child1.PropertyBag.FindValue("OrderPosition").CompareTo(Child2.PropertyBag.FindValue("OrderPosition"));
        }
    }
}
