using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using RobotStudio.Services.RobApi;
using VisualSafeMove2Common;

namespace SafeIOConfigurator.XML
{
    /// <summary>
    /// Builds one configuration from the controller's meta files.
    /// </summary>
    public static class XMLBuilder
    {
        /// <summary>
        /// The elements whose children later meta files add to the base.
        /// </summary>
        private static readonly string[] mergedElements =
        {
            "ConfigurationSeal/SiosCfg",
            "ConfigurationSeal/ClCfg/Operators",
            "ConfigurationSeal/ClCfg/PreLogic",
            "ConfigurationSeal/ClCfg/PostLogic",
            "ConfigurationSeal/SystemCfg",
        };

        /// <summary>
        /// Reads the *.xml files of metaPath in ordinal name order. A file whose root names an
        /// option is used only when that option is present. The first file used is the base, and
        /// the merged elements of each later one are appended to the same elements of the base.
        /// </summary>
        /// <returns>The merged document, at position 0.</returns>
        public static async Task<Stream> BuildXML(IOptionChecker optionChecker, IRobFileTransfer robFileTransfer, string metaPath)
        {
            XDocument merged = null;
            var files = await robFileTransfer.GetFiles(metaPath, "*.xml");
            foreach (var file in files.OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal))
            {
                XDocument document;
                using (var stream = await robFileTransfer.OpenRead(file))
                {
                    document = XDocument.Load(stream);
                }

                var option = document.Root.Attribute("option")?.Value;
                if (option != null && !await optionChecker.IsOptionPresent(option))
                {
                    continue;
                }

                if (merged == null)
                {
                    merged = document;
                    continue;
                }

                foreach (var path in mergedElements)
                {
                    var source = GetElement(document.Root, path, false);
                    if (source != null)
                    {
                        GetElement(merged.Root, path, true).Add(source.Elements());
                    }
                }
            }

            if (merged == null)
            {
                throw new FatalException("No meta file found in " + metaPath);
            }

            var result = new MemoryStream();
            merged.Save(result);
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Follows the path of element names from root; a missing element is made when create is
        /// set, and otherwise gives null.
        /// </summary>
        private static XElement GetElement(XElement root, string path, bool create)
        {
            var element = root;
            foreach (var name in path.Split('/'))
            {
                var child = element.Element(name);
                if (child == null)
                {
                    if (!create)
                    {
                        return null;
                    }
                    child = new XElement(name);
                    element.Add(child);
                }
                element = child;
            }
            return element;
        }
    }
}
