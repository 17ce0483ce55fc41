// Stand-in for IIS on Linux: System.DirectoryServices (IIS:// paths) and Microsoft.Web.Administration
// both read and write one XML file in the shape of IIS's metabase: one element a node, named by its
// class, with its path in Location (/LM/W3SVC/<site id>/ROOT/<vdir>, /LM/W3SVC/AppPools/<pool>) and
// its properties as attributes (several values one a line). The environment variable IIS_METABASE
// names the file; a new store holds what a new IIS has.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace IisStandIn
{
    internal static class Metabase
    {
        internal const string AppPools = "/LM/W3SVC/AppPools";

        internal static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("IIS_METABASE") ?? "MetaBase.xml"; }
        }

        internal static XmlDocument Load()
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(FilePath))
            {
                doc.Load(FilePath);
                return doc;
            }
            doc.LoadXml("<MetaBase>"
                + "<IIsWebService Location=\"/LM/W3SVC\"/>"
                + "<IIsWebServer Location=\"/LM/W3SVC/1\" ServerComment=\"Default Web Site\" ServerBindings=\":80:\" ServerState=\"2\"/>"
                + "<IIsWebVirtualDir Location=\"/LM/W3SVC/1/ROOT\" Path=\"/inetpub/wwwroot\" AppRoot=\"/LM/W3SVC/1/ROOT\" AppIsolated=\"2\" AppPoolId=\"DefaultAppPool\"/>"
                + "<IIsApplicationPools Location=\"/LM/W3SVC/AppPools\"/>"
                + "<IIsApplicationPool Location=\"/LM/W3SVC/AppPools/DefaultAppPool\" ManagedRuntimeVersion=\"v4.0\" AppPoolState=\"2\"/>"
                + "</MetaBase>");
            return doc;
        }

        internal static void Save(XmlDocument doc)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            doc.Save(FilePath);
        }

        internal static XmlElement Find(XmlDocument doc, string location)
        {
            return Nodes(doc).FirstOrDefault(e => Same(e.GetAttribute("Location"), location));
        }

        /// <summary>The nodes one level below location.</summary>
        internal static List<XmlElement> Children(XmlDocument doc, string location)
        {
            return Nodes(doc).Where(e => Same(Parent(e.GetAttribute("Location")), location)).ToList();
        }

        internal static XmlElement Add(XmlDocument doc, string location, string className)
        {
            XmlElement node = doc.CreateElement(className);
            node.SetAttribute("Location", location);
            doc.DocumentElement.AppendChild(node);
            return node;
        }

        /// <summary>Removes the node at location and every node below it.</summary>
        internal static void Remove(XmlDocument doc, string location)
        {
            foreach (XmlElement e in Nodes(doc).ToList())
            {
                string at = e.GetAttribute("Location");
                if (Same(at, location) || at.StartsWith(location + "/", StringComparison.OrdinalIgnoreCase))
                    doc.DocumentElement.RemoveChild(e);
            }
        }

        /// <summary>Sets one property of a stored node at once, as IIS does for the state of a pool.</summary>
        internal static void SetNow(string location, string name, string value)
        {
            XmlDocument doc = Load();
            XmlElement node = Find(doc, location);
            if (node == null)
                throw new InvalidOperationException("The object identifier does not represent a valid object: " + location);
            node.SetAttribute(name, value);
            Save(doc);
        }

        internal static string Name(string location)
        {
            return location.Substring(location.LastIndexOf('/') + 1);
        }

        internal static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static string Parent(string location)
        {
            int slash = location.LastIndexOf('/');
            return slash > 0 ? location.Substring(0, slash) : string.Empty;
        }

        private static IEnumerable<XmlElement> Nodes(XmlDocument doc)
        {
            return doc.DocumentElement.ChildNodes.OfType<XmlElement>();
        }
    }
}
