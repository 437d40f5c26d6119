/*
 * Builds linked HTML update-notes pages from per-release HTML files, and opens a result in the
 * shell viewer. Create stores its arguments in shared static fields and indexes the release files
 * of the source folder by the four-part version in their names. It keeps the files newer than the
 * starting version, and CreateUpdateNotes groups them under the target version. For each group, an
 * embedded template is filled in: asset links point at the source folder, navigation and table of
 * contents are rebuilt, each release body is copied in, and the page is saved to the destination
 * folder. Every call goes through the same static state, so calls must not overlap.
 */
using ZENVEVO.Controls;
using System.Windows.Forms;
using System.Diagnostics;
using HtmlAgilityPack;
using System.Linq;
using System.Text.RegularExpressions;
using RaldaRix.Packages;
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using RaldaRix.Admin.Properties;

namespace RaldaRix.Admin.Helper 
{
    public class UpdateNotes 
    {
        /// <summary>
        /// Selects which footer entry is marked active. The last member matches no case in the
        /// imprint switch, so nothing is marked for it.
        /// </summary>
        public enum UpdateNotesType
        {
            OrthoDent,
            Analyze,
            Ivoris,
            Zenralia
        };

        /// <summary>
        /// Folder whose css and js subfolders the generated pages reference as absolute file URIs.
        /// </summary>
        private static string SourcePath { get; set; }
        /// <summary>
        /// Folder the pages are saved to, and the folder the navigation links point into.
        /// </summary>
        private static string DestinationPath { get; set; }
        private static UpdateNotesType Type { get; set; }
        /// <summary>
        /// Keys are padded target versions. Each value added is null, and only the keys are used.
        /// </summary>
        private static Dictionary<string, DateTime?> SortableUpdates { get; set; }
        /// <summary>
        /// Maps a padded release version to the full path of its HTML file.
        /// </summary>
        private static Dictionary<string, string> SortableReleaseNotes { get; set; }

        /// <summary>
        /// Defaults only; Create replaces both paths before any page is built.
        /// </summary>
        static UpdateNotes() 
        {
            SourcePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            DestinationPath = Path.GetTempPath();
            SortableUpdates = new Dictionary<string, DateTime?>();
            SortableReleaseNotes = new Dictionary<string, string>();
        }

        public static string Create(string sourcePath, string destinationPath, string fromVersion, string toVersion, UpdateNotesType type) 
        {
            // If fromVersion contains no four-part version, this is empty and every indexed
            // release counts as newer.
            var fullFromVersion = CreateFullVersionWithinString(fromVersion);

            SourcePath = sourcePath;
            DestinationPath = destinationPath;
            Type = type;
            // Cleared so that targets from an earlier call cannot produce extra pages.
            SortableUpdates.Clear();
            // Padded keys make plain string comparison follow numeric order, so only releases
            // strictly newer than fromVersion remain.
            SortableReleaseNotes = CreateSortableNotes(sourcePath).Where(n => n.Key.CompareTo(fullFromVersion) > 0).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            // A toVersion without a version gives an empty key that no release key is less than or
            // equal to, so no page is made.
            SortableUpdates.Add(CreateFullVersionWithinString(toVersion), null);

            return CreateUpdateNotes();
        }

        /// <summary>
        /// Reverses the padding by parsing each of the four dot-separated parts, e.g.
        /// 00002.00010.00000.00003 becomes 2.10.0.3. Input with fewer than four parts throws.
        /// </summary>
        private static string CreateCompactVersion(string fullVersion) 
        {
            var fullVersionSplit = fullVersion.Split('.');

            return $"{Convert.ToInt32(fullVersionSplit[0])}.{Convert.ToInt32(fullVersionSplit[1])}.{Convert.ToInt32(fullVersionSplit[2])}.{Convert.ToInt32(fullVersionSplit[3])}";
        }

        /// <summary>
        /// Returns the last four-part version found in the text with each part padded to five
        /// digits, or an empty string if none is found. Example: notes_1.10.0.5.html gives
        /// 00001.00010.00000.00005. String order matches numeric order only while every part is at
        /// most 99999, and a part beyond the Int32 range throws.
        /// </summary>
        private static string CreateFullVersionWithinString(string version) 
        {
            var result = string.Empty;

            // The leading lazy group absorbs the text before each version, and later matches
            // overwrite result.
            foreach(Match match in Regex.Matches(version, @"(.*?)(\d+\.\d+\.\d+\.\d+)(.*?)")) 
            {
                var version4Member = match.Groups[2].Value.Split('.');

                result = $"{Convert.ToInt32(version4Member[0]):00000}.{Convert.ToInt32(version4Member[1]):00000}.{Convert.ToInt32(version4Member[2]):00000}.{Convert.ToInt32(version4Member[3]):00000}";
            }

            return result;
        }

        /// <summary>
        /// Indexes the top-level .html files of the folder by the padded version in their names.
        /// Files without a version are skipped, and a missing folder yields an empty map.
        /// </summary>
        private static Dictionary<string, string> CreateSortableNotes(string pathToNotes) 
        {
            var sortableNotes = new Dictionary<string, string>();

            if(Directory.Exists(pathToNotes)) 
            {
                var htmlFiles = Directory.GetFiles(pathToNotes, "*.html", SearchOption.TopDirectoryOnly);

                foreach(var htmlFile in htmlFiles) 
                {
                    var htmlFileName = Path.GetFileName(htmlFile);
                    var htmlFileFullversion = CreateFullVersionWithinString(htmlFileName);

                    if(!string.IsNullOrEmpty(htmlFileFullversion)) 
                    {
                        sortableNotes.Add(htmlFileFullversion, htmlFile);
                    }
                }
            }

            return sortableNotes;
        }

        /// <summary>
        /// Assigns each release to the lowest target at or above it, builds one page per target
        /// from the embedded template, and returns the newest page's path.
        /// </summary>
        private static string CreateUpdateNotes() 
        {
            var createdFiles = new List<string>();
            var updateNotes = new Dictionary<string, Dictionary<string, string>>();
            // Targets are visited in ascending order, so a release is claimed by the smallest
            // target that covers it. The check against earlier groups keeps it out of later ones.
            // As Create fills the map there is one target, so at most one page results.
            foreach(var update in SortableUpdates.OrderBy(u => u.Key)) 
            {
                var notes = SortableReleaseNotes.Where(note => note.Key.CompareTo(update.Key) <= 0 && !updateNotes.Values.Any(used => used.Keys.Contains(note.Key)));

                // A target with no releases gets no page.
                if(notes.Any()) 
                    updateNotes.Add(update.Key, notes.ToDictionary(kvp => kvp.Key, kvp => kvp.Value));
            }

            // Pages are indexed newest first: index 0 is the highest target, which the
            // next/previous links below rely on.
            var sortedUpdateNotes = updateNotes.OrderByDescending(u => u.Key);
            var noOfUpdates = sortedUpdateNotes.Count();
            var exactVersion = new Dictionary<string, string>();
            var exactVersionLink = new Dictionary<string, string>();

            foreach(var sortedUpdateNote in sortedUpdateNotes) 
            {
                // Title and file name share this text, e.g. key 00002.00001.00000.00003 gives
                // Update auf 2.1.0.3.
                exactVersion.Add(sortedUpdateNote.Key, $"Update auf {CreateCompactVersion(sortedUpdateNote.Key)}");
                // Absolute file URI of the page in the destination folder, used by every page's
                // navigation.
                exactVersionLink.Add(sortedUpdateNote.Key, new Uri($"{Path.Combine(DestinationPath, exactVersion[sortedUpdateNote.Key] + ".html")}").AbsoluteUri);
            }

            for(int i = 0; i < noOfUpdates; i++) 
            {
                // The parser's global flags treat form as an element whose content is not nested
                // inside it. Removing the entry lets the footer form keep its child divs, which
                // the imprint XPath needs. The change holds for every later parse in the process.
                HtmlNode.ElementsFlags.Remove("form");
                var result = new HtmlAgilityPack.HtmlDocument();

                // The template is parsed anew for each page so edits made for one page never carry
                // into the next.
                using (TextReader tr = new StringReader(Resources.Template))
                {
                    result.Load(tr);
                }

                // Returning here drops any paths already saved during this call.
                if(result.DocumentNode == null)
                    return string.Empty;

                #region root elements
                var title = result.DocumentNode.SelectSingleNode(".//title");
                var links = result.DocumentNode.SelectNodes(".//link");
                var scripts = result.DocumentNode.SelectNodes(".//script");

                var navbarBrand = result.DocumentNode.SelectSingleNode(".//nav[1]/div[1]/div[2]");
                // The first matching table-of-contents list and content div of the template;
                // entries for each release are appended to them.
                var tocUlRoot = result.DocumentNode.SelectSingleNode(@"(.//div[contains(@class,'toc')])[1]/ul[1]");
                var contentDivRoot = result.DocumentNode.SelectSingleNode(@"(.//div[contains(@class,'content')])[1]");

                var imprintFooter = result.DocumentNode.SelectSingleNode(@".//footer[1]/div[1]/ul[1]/li[1]/a[1]/span[1]");
                var imprintForm = result.DocumentNode.SelectNodes(@".//footer[1]/div[1]/form[1]/div[1]/div");
                #endregion


                #region change root attributes
                if(title != null)
                    title.InnerHtml = exactVersion[sortedUpdateNotes.ElementAt(i).Key];

                // Each link in the template needs an href, and each stylesheet may appear in at
                // most one link, since SingleOrDefault throws on a second match.
                if(links != null) 
                {
                    var linkcss = links.SingleOrDefault(l => l.Attributes["href"].Value.Contains(@"css/bootstrap.css"));
                    var relcss = links.SingleOrDefault(l => l.Attributes["href"].Value.Contains(@"css/releasenotes.css"));

                    // The page is saved in another folder, so assets are referenced by absolute
                    // file URI built from the source folder instead of relative paths.
                    if(linkcss != null)
                        linkcss.Attributes["href"].Value = new Uri(Path.Combine(SourcePath, @"css/bootstrap.css")).AbsoluteUri;

                    if(relcss != null)
                        relcss.Attributes["href"].Value = new Uri(Path.Combine(SourcePath, @"css/releasenotes.css")).AbsoluteUri;
                }

                if(scripts != null) 
                {
                    // Scripts without a src attribute are passed over by the Contains check.
                    var bootstrapmin = scripts.SingleOrDefault(s => s.Attributes.Contains("src") && s.Attributes["src"].Value.Contains(@"js/bootstrap.min.js"));
                    var jquery = scripts.SingleOrDefault(s => s.Attributes.Contains("src") && s.Attributes["src"].Value.Contains(@"js/jquery.js"));
                    var releasenotes = scripts.SingleOrDefault(s => s.Attributes.Contains("src") && s.Attributes["src"].Value.Contains(@"js/releasenotes.js"));

                    if(bootstrapmin != null)
                        bootstrapmin.Attributes["src"].Value = new Uri(Path.Combine(SourcePath, @"js/bootstrap.min.js")).AbsoluteUri;

                    if(jquery != null)
                        jquery.Attributes["src"].Value = new Uri(Path.Combine(SourcePath, @"js/jquery.js")).AbsoluteUri;

                    if(releasenotes != null)
                        releasenotes.Attributes["src"].Value = new Uri(Path.Combine(SourcePath, @"js/releasenotes.js")).AbsoluteUri;
                }

                if(navbarBrand != null) 
                {
                    // All four nodes are looked up before any removal, so li[2] still means the
                    // next link once li[1] is gone.
                    var navUlRoot = navbarBrand.SelectSingleNode(".//ul[1]");

                    var previousHref = navbarBrand.SelectSingleNode(".//ul[1]/li[1]");
                    var nextHref = navbarBrand.SelectSingleNode(".//ul[1]/li[2]");
                    var currentEntry = navbarBrand.SelectSingleNode(".//ul[last()]/li[last()]/a[1]");
                    var currentUl = navbarBrand.SelectSingleNode(".//ul[last()]/li[last()]/ul[1]");

                    // The newest page has nothing newer, so its next link is removed. Otherwise
                    // the link points one index lower, to the next newer page.
                    if(i == 0)
                        navUlRoot.RemoveChild(nextHref);
                    else 
                    {
                        nextHref.SelectSingleNode(".//a[1]").SetAttributeValue("href", exactVersionLink[sortedUpdateNotes.ElementAt(i - 1).Key]);
                        nextHref.SelectSingleNode(".//a[1]/span[1]").InnerHtml = exactVersion[sortedUpdateNotes.ElementAt(i - 1).Key];
                    }

                    // The oldest page loses its previous link; with a single page, both links go.
                    if(i == noOfUpdates - 1)
                        navUlRoot.RemoveChild(previousHref);
                    else 
                    {
                        previousHref.SelectSingleNode(".//a[1]").SetAttributeValue("href", exactVersionLink[sortedUpdateNotes.ElementAt(i + 1).Key]);
                        previousHref.SelectSingleNode(".//a[1]/span[1]").InnerHtml = exactVersion[sortedUpdateNotes.ElementAt(i + 1).Key];
                    }

                    currentEntry.SelectSingleNode(".//span[1]").InnerHtml = exactVersion[sortedUpdateNotes.ElementAt(i).Key];
                    // The dropdown under the current entry is rebuilt to list every page newest
                    // first. The whitespace text nodes only keep the saved markup indented.
                    currentUl.ChildNodes.Clear();

                    foreach(var sortedUpdateNote in sortedUpdateNotes) 
                    {
                        var liNode = result.CreateElement("li");
                        var aNode = result.CreateElement("a");

                        aNode.Attributes.Add(result.CreateAttribute("class", "close-nav"));
                        aNode.Attributes.Add(result.CreateAttribute("href", exactVersionLink[sortedUpdateNote.Key]));
                        aNode.InnerHtml = exactVersion[sortedUpdateNote.Key];

                        liNode.ChildNodes.Add(aNode);

                        currentUl.AppendChild(HtmlNode.CreateNode($"{Environment.NewLine}              "));
                        currentUl.AppendChild(liNode);
                    }

                    currentUl.AppendChild(HtmlNode.CreateNode($"{Environment.NewLine}            "));
                }

                if(contentDivRoot != null) 
                {
                    // Releases within a page are shown newest first.
                    var orderedUpdates = sortedUpdateNotes.ElementAt(i).Value.OrderByDescending(n => n.Key);

                    foreach(var update in orderedUpdates) 
                    {
                        var document = new HtmlAgilityPack.HtmlDocument();
                        document.Load(update.Value);

                        HtmlNode updateContent = null;
                        if(document.DocumentNode != null)
                            updateContent = document.DocumentNode.SelectSingleNode(@"(.//div[contains(@class,'version') and not(contains(@class,'version-header'))])[1]");

                        if(updateContent != null) 
                        {
                            // The release's own table of contents is nested under its entry in the
                            // page-wide list, then removed from the body.
                            var tocUlUpdateContent = updateContent.SelectSingleNode(@"(.//div[contains(@class,'toc')])[1]");

                            if(tocUlRoot != null) 
                            {
                                var anchorId = string.Empty;
                                var version = string.Empty;
                                var type = string.Empty;

                                // The anchor id, heading text and product indicator of the release
                                // fill its entry in the page-wide table of contents.
                                var aNode = updateContent.SelectSingleNode("(.//a[contains(@class,'anchor')])[1]");
                                var hNode = updateContent.SelectSingleNode("(.//h2[contains(@class,'version-title')])[1]");
                                var imgDiv = updateContent.SelectSingleNode("(.//div[contains(@class,'product-indicator-right')])[1]/img[1]");

                                if(aNode != null && aNode.Attributes.Contains("id"))
                                    anchorId = aNode.Attributes["id"].Value;

                                if(hNode != null) 
                                    version = hNode.InnerHtml;

                                if(imgDiv != null && imgDiv.Attributes.Contains("class")) 
                                {
                                    // The two known indicator classes give the entry hideable
                                    // per-product classes plus a visible style. Any other class
                                    // leaves the entry without either.
                                    switch(imgDiv.Attributes["class"].Value) 
                                    {
                                        case "product-indicator-ortho_dent":
                                            type = "can_be_hidden ortho_dent";
                                            break;
                                        case "product-indicator-analyze":
                                            type = "can_be_hidden analyze";
                                            break;
                                        default:
                                            break;
                                    }
                                }

                                var newLiNode = result.CreateElement("li");
                                var newAnchor = result.CreateElement("a");

                                if(!string.IsNullOrEmpty(type)) 
                                {
                                    newLiNode.Attributes.Add("class", type);
                                    newLiNode.Attributes.Add("style", "display: list-item;");
                                }

                                // With no anchor id found, the link becomes a bare #.
                                newAnchor.Attributes.Add("href", $"#{anchorId}");
                                newAnchor.InnerHtml = version;

                                newLiNode.AppendChild(HtmlNode.CreateNode($"{Environment.NewLine}        "));
                                newLiNode.AppendChild(newAnchor);
                                newLiNode.AppendChild(HtmlNode.CreateNode($"{Environment.NewLine}      "));

                                if(tocUlUpdateContent != null) 
                                {
                                    newLiNode.AppendChild(HtmlNode.CreateNode("  "));
                                    newLiNode.AppendChild(tocUlUpdateContent.SelectSingleNode("./ul[1]"));
                                    newLiNode.AppendChild(HtmlNode.CreateNode($"{Environment.NewLine}      "));
                                }

                                tocUlRoot.AppendChild(HtmlNode.CreateNode("  "));
                                tocUlRoot.AppendChild(newLiNode);
                                tocUlRoot.AppendChild(HtmlNode.CreateNode($"{Environment.NewLine}    "));
                            }

                            if(tocUlUpdateContent != null)
                                updateContent.RemoveChild(tocUlUpdateContent);

                            // Size and inline style are stripped so that layout comes from the
                            // img-notes class, unless the image already has a class of its own.
                            foreach(var image in updateContent.Descendants("img")) 
                            {
                                if(image.Attributes.Contains("height"))
                                    image.Attributes["height"].Remove();
                                if(image.Attributes.Contains("width"))
                                    image.Attributes["width"].Remove();
                                if(image.Attributes.Contains("style"))
                                    image.Attributes["style"].Remove();
                                if(!image.Attributes.Contains("class"))
                                    image.Attributes.Add("class", "img-notes");
                            }

                            contentDivRoot.AppendChild(HtmlNode.CreateNode($"{Environment.NewLine}    "));
                            contentDivRoot.AppendChild(updateContent);
                        }
                        else 
                        {
                            // Fallback when no body div is found: a notice plus a file URI link to
                            // the release file so it can still be opened separately.
                            var notAvailableDiv = result.CreateElement("div");
                            var notAvailableSpan = result.CreateElement("span");
                            var notAvailableAnchor = result.CreateElement("a");

                            notAvailableDiv.Attributes.Add(result.CreateAttribute("class", "version"));
                            notAvailableSpan.InnerHtml = $"Die ReleaseNotes für die Version {CreateCompactVersion(update.Key)} konnten nicht automatisch in dieses Dokument integriert werden.";
                            notAvailableAnchor.Attributes.Add("href", new Uri(update.Value).AbsoluteUri);
                            notAvailableAnchor.InnerHtml = "Klicken sie hier, um diese ReleaseNotes separat anzusehen.";

                            notAvailableDiv.AppendChild(HtmlNode.CreateNode($"{Environment.NewLine}      "));
                            notAvailableDiv.AppendChild(notAvailableSpan);
                            notAvailableDiv.AppendChild(HtmlNode.CreateNode($"{Environment.NewLine}      "));
                            notAvailableDiv.AppendChild(notAvailableAnchor);
                            notAvailableDiv.AppendChild(HtmlNode.CreateNode($"{Environment.NewLine}    "));

                            contentDivRoot.AppendChild(HtmlNode.CreateNode("  "));
                            contentDivRoot.AppendChild(notAvailableDiv);
                        }

                        contentDivRoot.AppendChild(HtmlNode.CreateNode($"{Environment.NewLine}  "));
                    }
                }
                #endregion

                #region imprint
                // Each div in the imprint form needs an input child carrying a class attribute, or
                // the lookups below throw.
                if(imprintForm != null && imprintForm.Any()) 
                {
                    HtmlNode notesType = null;
                    // SingleOrDefault throws if two divs share the searched class. A type without
                    // a case leaves every div unmarked.
                    switch(Type) 
                    {
                        case UpdateNotesType.OrthoDent:
                            notesType = imprintForm.SingleOrDefault(d => d.ChildNodes["input"].Attributes["class"].Value == "ortho_dent");
                            break;
                        case UpdateNotesType.Analyze:
                            notesType = imprintForm.SingleOrDefault(d => d.ChildNodes["input"].Attributes["class"].Value == "analyze");
                            break;
                        case UpdateNotesType.Ivoris:
                            notesType = imprintForm.SingleOrDefault(d => d.ChildNodes["input"].Attributes["class"].Value == "all");
                            break;
                        default:
                            break;
                    }

                    // Appending keeps the existing classes; the div must already carry a class
                    // attribute.
                    if(notesType != null)
                        notesType.Attributes["class"].Value = notesType.Attributes["class"].Value + " active";
                }


                #endregion

                #region save document
                // Named after the page title, so the navigation URIs built earlier point at this
                // file.
                var noteFile = Path.Combine(DestinationPath, exactVersion[sortedUpdateNotes.ElementAt(i).Key] + ".html");
                result.Save(noteFile);
                createdFiles.Add(noteFile); 
                #endregion
            }

            // Index 0 is the newest page.
            return !createdFiles.Any() ? string.Empty : createdFiles.First();
        }

        /// <summary>
        /// A package carries update notes when a content item of type zusa has the file name
        /// css\releasenotes.css, both compared ignoring case.
        /// </summary>
        public static bool HasPackageUpdateNotes(Package package) 
        {
            return package.Items.Any(i => i.Content && i.Type.Equals("zusa", StringComparison.CurrentCultureIgnoreCase) && i.FileName.Equals(@"css\releasenotes.css", StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Any listed path whose file name is releasenotes.css counts, whatever its folder.
        /// </summary>
        public static bool HasProductUpdateNotes(List<string> zusatzFiles) 
        {
            return zusatzFiles.Any(i => Path.GetFileName(i).Equals("releasenotes.css", StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// An empty path shows a message box instead. Otherwise the file is handed to the shell
        /// with the open verb, which starts its associated viewer.
        /// </summary>
        public static void ShowNotes(IWin32Window parent, string file) 
        {
            if(string.IsNullOrEmpty(file)) 
            {
                PUMessageBox.ShowMessage(parent, "Es sind keine Updateinformationen vorhanden");
                return;
            }

            // Disposing the Process object only releases its handle; the started viewer keeps
            // running.
            using(var process = new Process()) 
            {
                process.StartInfo.FileName = file;
                process.StartInfo.Verb = "open";

                process.Start();
            }
        }

        #region temp paths
        /// <summary>
        /// Deletes both temp folders recursively and recreates them empty, so files from an earlier
        /// run cannot be picked up. A file still in use in either folder makes the delete throw.
        /// </summary>
        public static void PrepareTempPaths() 
        {
            var tempSourcePath = GetTempSourcePath();
            var tempDestinationPath = GetTempDestinationPath();

            if(Directory.Exists(tempSourcePath))
                Directory.Delete(tempSourcePath, true);

            Directory.CreateDirectory(tempSourcePath);

            if(Directory.Exists(tempDestinationPath))
                Directory.Delete(tempDestinationPath, true);

            Directory.CreateDirectory(tempDestinationPath);
        }

        /// <summary>
        /// Generated pages go here, next to the source folder under the same lanvotro parent.
        /// </summary>
        public static string GetTempDestinationPath() 
        {
            return Path.Combine(Path.Combine(Path.GetTempPath(), "lanvotro"), "Notes");
        }

        /// <summary>
        /// Shares its parent folder with the destination path; PrepareTempPaths empties both
        /// together.
        /// </summary>
        public static string GetTempSourcePath() 
        {
            return Path.Combine(Path.Combine(Path.GetTempPath(), "lanvotro"), "NotesSource");
        } 
        #endregion
    }
}
