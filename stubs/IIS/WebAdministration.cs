// Stand-in for Microsoft.Web.Administration on Linux, over the store in Metabase.cs: a site is a
// W3SVC/<id> node named by ServerComment, an application a virtual directory node with AppRoot,
// a pool a W3SVC/AppPools/<name> node. Changes are kept by CommitChanges; a pool's Start and Stop
// take effect at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using IisStandIn;

namespace Microsoft.Web.Administration
{
    public enum ObjectState { Starting, Started, Stopping, Stopped, Unknown }

    public enum ManagedPipelineMode { Integrated, Classic }

    public enum ProcessModelIdentityType { LocalSystem, LocalService, NetworkService, SpecificUser, ApplicationPoolIdentity }

    public class ServerManager
    {
        private readonly XmlDocument _doc = Metabase.Load();

        public SiteCollection Sites
        {
            get { return new SiteCollection(_doc); }
        }

        public ApplicationPoolCollection ApplicationPools
        {
            get { return new ApplicationPoolCollection(_doc); }
        }

        public void CommitChanges()
        {
            Metabase.Save(_doc);
        }
    }

    public class SiteCollection : IEnumerable<Site>
    {
        private readonly XmlDocument _doc;

        internal SiteCollection(XmlDocument doc)
        {
            _doc = doc;
        }

        public Site this[string name]
        {
            get { return this.FirstOrDefault(s => Metabase.Same(s.Name, name)); }
        }

        public IEnumerator<Site> GetEnumerator()
        {
            return Metabase.Children(_doc, "/LM/W3SVC").Where(e => e.Name == "IIsWebServer").Select(e => new Site(e)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Site
    {
        private readonly XmlElement _node;

        internal Site(XmlElement node)
        {
            _node = node;
        }

        public string Name
        {
            get { return _node.GetAttribute("ServerComment"); }
        }

        public ApplicationCollection Applications
        {
            get { return new ApplicationCollection(_node.OwnerDocument, _node.GetAttribute("Location") + "/ROOT"); }
        }

        public BindingCollection Bindings
        {
            get { return new BindingCollection(_node.GetAttribute("ServerBindings")); }
        }
    }

    public class ApplicationCollection
    {
        private readonly XmlDocument _doc;
        private readonly string _root;

        internal ApplicationCollection(XmlDocument doc, string root)
        {
            _doc = doc;
            _root = root;
        }

        /// <summary>The site's applications, its root first.</summary>
        public Application this[int index]
        {
            get
            {
                return _doc.DocumentElement.ChildNodes.OfType<XmlElement>()
                    .Where(e => e.HasAttribute("AppRoot") && (Metabase.Same(e.GetAttribute("Location"), _root)
                        || e.GetAttribute("Location").StartsWith(_root + "/", StringComparison.OrdinalIgnoreCase)))
                    .OrderBy(e => e.GetAttribute("Location").Length).Select(e => new Application(e)).ElementAt(index);
            }
        }

        public Application this[string path]
        {
            get
            {
                XmlElement node = Metabase.Find(_doc, _root + path.TrimEnd('/'));
                return node != null && node.HasAttribute("AppRoot") ? new Application(node) : null;
            }
        }

        public Application Add(string path, string physicalPath)
        {
            string location = _root + path.TrimEnd('/');
            if (Metabase.Find(_doc, location) != null)
                throw new InvalidOperationException("Cannot add duplicate collection entry of type 'application' with unique key attribute 'path' set to '" + path + "'");
            XmlElement node = Metabase.Add(_doc, location, "IIsWebVirtualDir");
            node.SetAttribute("Path", physicalPath);
            node.SetAttribute("AppRoot", location);
            node.SetAttribute("AppIsolated", "2");
            return new Application(node);
        }

        public void Remove(Application element)
        {
            Metabase.Remove(_doc, element.Location);
        }
    }

    public class Application
    {
        private readonly XmlElement _node;

        internal Application(XmlElement node)
        {
            _node = node;
        }

        internal string Location
        {
            get { return _node.GetAttribute("Location"); }
        }

        /// <summary>The pool named on the application, else the one IIS gives by default.</summary>
        public string ApplicationPoolName
        {
            get { return _node.HasAttribute("AppPoolId") ? _node.GetAttribute("AppPoolId") : "DefaultAppPool"; }
            set { _node.SetAttribute("AppPoolId", value); }
        }

        public VirtualDirectoryCollection VirtualDirectories
        {
            get { return new VirtualDirectoryCollection(_node); }
        }
    }

    /// <summary>An application's virtual directories: its own root.</summary>
    public class VirtualDirectoryCollection
    {
        private readonly XmlElement _node;

        internal VirtualDirectoryCollection(XmlElement node)
        {
            _node = node;
        }

        public int Count
        {
            // Always 1 here, the application's root only; a real application can hold several
            // virtual directories.
            get { return 1; }
        }

        public VirtualDirectory this[int index]
        {
            get
            {
                if (index != 0)
                    throw new ArgumentOutOfRangeException("index");
                return new VirtualDirectory(_node.GetAttribute("Path"));
            }
        }
    }

    public class VirtualDirectory
    {
        internal VirtualDirectory(string physicalPath)
        {
            PhysicalPath = physicalPath;
        }

        public string PhysicalPath { get; private set; }
    }

    public class BindingCollection : IEnumerable<Binding>
    {
        private readonly string _serverBindings;

        internal BindingCollection(string serverBindings)
        {
            _serverBindings = serverBindings;
        }

        public IEnumerator<Binding> GetEnumerator()
        {
            return _serverBindings.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(b => new Binding(b)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Binding
    {
        private readonly string _binding;

        /// <param name="binding">ip:port:host</param>
        internal Binding(string binding)
        {
            _binding = binding;
        }

        public IPEndPoint EndPoint
        {
            get
            {
                string[] parts = _binding.Split(':');
                return new IPEndPoint(parts[0].Length == 0 ? IPAddress.Any : IPAddress.Parse(parts[0]), int.Parse(parts[1]));
            }
        }
    }

    public class ApplicationPoolCollection
    {
        private readonly XmlDocument _doc;

        internal ApplicationPoolCollection(XmlDocument doc)
        {
            _doc = doc;
        }

        public ApplicationPool this[string name]
        {
            get
            {
                XmlElement node = Metabase.Find(_doc, Metabase.AppPools + "/" + name);
                return node == null ? null : new ApplicationPool(node);
            }
        }

        public ApplicationPool Add(string name)
        {
            return new ApplicationPool(Metabase.Add(_doc, Metabase.AppPools + "/" + name, "IIsApplicationPool"));
        }
    }

    public class ApplicationPool
    {
        private readonly XmlElement _node;

        internal ApplicationPool(XmlElement node)
        {
            _node = node;
        }

        public string Name
        {
            // Name and the other pool settings below can only be set here, while the real class
            // can also read them; setting Name moves the node's Location.
            set { _node.SetAttribute("Location", Metabase.AppPools + "/" + value); }
        }

        public string ManagedRuntimeVersion
        {
            set { _node.SetAttribute("ManagedRuntimeVersion", value); }
        }

        public ManagedPipelineMode ManagedPipelineMode
        {
            set { _node.SetAttribute("ManagedPipelineMode", value.ToString()); }
        }

        public ApplicationPoolProcessModel ProcessModel
        {
            get { return new ApplicationPoolProcessModel(_node); }
        }

        public bool Enable32BitAppOnWin64
        {
            set { _node.SetAttribute("Enable32BitAppOnWin64", value ? "true" : "false"); }
        }

        /// <summary>From the metabase's AppPoolState (1 starting ... 4 stopped); a pool starts by itself.</summary>
        public ObjectState State
        {
            get
            {
                int state;
                return int.TryParse(_node.GetAttribute("AppPoolState"), out state) ? (ObjectState)(state - 1) : ObjectState.Started;
            }
        }

        public ObjectState Start()
        {
            return SetState(ObjectState.Started);
        }

        public ObjectState Stop()
        {
            return SetState(ObjectState.Stopped);
        }

        /// <summary>Recycling restarts the pool's worker processes; there are none here, so it keeps its state.</summary>
        public ObjectState Recycle()
        {
            return State;
        }

        private ObjectState SetState(ObjectState state)
        {
            string value = ((int)state + 1).ToString();
            Metabase.SetNow(_node.GetAttribute("Location"), "AppPoolState", value);
            _node.SetAttribute("AppPoolState", value);
            return state;
        }
    }

    public class ApplicationPoolProcessModel
    {
        private readonly XmlElement _node;

        internal ApplicationPoolProcessModel(XmlElement node)
        {
            _node = node;
        }

        /// <summary>The metabase's AppPoolIdentityType, numbered as this enum.</summary>
        public ProcessModelIdentityType IdentityType
        {
            // Stored as the enum's number; the property cannot be read back here, unlike the real
            // class.
            set { _node.SetAttribute("AppPoolIdentityType", ((int)value).ToString()); }
        }
    }
}
