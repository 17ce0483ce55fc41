// Stand-in for System.DirectoryServices on Linux, for IIS:// paths only, over the store in Metabase.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using IisStandIn;

namespace System.DirectoryServices
{
    public class DirectoryEntry : IDisposable
    {
        private readonly string _location;
        private readonly string _newClass;
        private Dictionary<string, PropertyValueCollection> _cache = new Dictionary<string, PropertyValueCollection>(StringComparer.OrdinalIgnoreCase);

        /// <param name="path">IIS://localhost/W3SVC...</param>
        public DirectoryEntry(string path)
            : this("/LM" + path.Substring(path.IndexOf('/', "IIS://".Length)).TrimEnd('/'), null)
        {
        }

        private DirectoryEntry(string location, string newClass)
        {
            _location = location;
            _newClass = newClass;
        }

        public string Name
        {
            get { return Metabase.Name(_location); }
        }

        /// <summary>
        /// Always reports the host localhost, since the constructor drops whatever host the path
        /// gave; the real DirectoryEntry returns the path as given.
        /// </summary>
        public string Path
        {
            get { return "IIS://localhost" + _location.Substring("/LM".Length); }
        }

        public string SchemaClassName
        {
            get
            {
                XmlElement node = Metabase.Find(Metabase.Load(), _location);
                return node != null ? node.Name : _newClass;
            }
        }

        public PropertyCollection Properties
        {
            get { return new PropertyCollection(this); }
        }

        public DirectoryEntries Children
        {
            get { return new DirectoryEntries(this); }
        }

        internal PropertyValueCollection Property(string name)
        {
            PropertyValueCollection values;
            if (!_cache.TryGetValue(name, out values))
            {
                XmlElement node = Metabase.Find(Metabase.Load(), _location);
                values = new PropertyValueCollection(node == null || !node.HasAttribute(name) ? null : node.GetAttribute(name));
                _cache[name] = values;
            }
            return values;
        }

        /// <summary>Writes the properties set on this entry to the store, creating its node if new.</summary>
        public void CommitChanges()
        {
            XmlDocument doc = Metabase.Load();
            XmlElement node = Metabase.Find(doc, _location) ?? Metabase.Add(doc, _location, _newClass);
            foreach (KeyValuePair<string, PropertyValueCollection> property in _cache)
            {
                if (property.Value.Changed)
                    node.SetAttribute(property.Key, property.Value.ToString());
            }
            Metabase.Save(doc);
        }

        public void RefreshCache()
        {
            _cache.Clear();
        }

        /// <summary>The ADSI methods of IIS's nodes that Setup calls.</summary>
        public object Invoke(string methodName, params object[] args)
        {
            switch (methodName.ToLowerInvariant())
            {
                case "create":
                    return new DirectoryEntry(_location + "/" + args[1], (string)args[0]);
                case "put":
                    Property((string)args[0]).Value = args[1];
                    return null;
                case "setinfo":
                    CommitChanges();
                    return null;
                case "appcreate":
                case "appcreate3":
                    Property("AppRoot").Value = _location;
                    Property("AppIsolated").Value = args.Length > 1 ? args[0] : ((bool)args[0] ? 0 : 2);
                    if (args.Length > 1 && !string.IsNullOrEmpty((string)args[1]))
                        Property("AppPoolId").Value = args[1];
                    CommitChanges();
                    if (args.Length > 2 && (bool)args[2] && !string.IsNullOrEmpty((string)args[1]))
                    {
                        XmlDocument doc = Metabase.Load();
                        if (Metabase.Find(doc, Metabase.AppPools + "/" + args[1]) == null)
                            Metabase.Add(doc, Metabase.AppPools + "/" + args[1], "IIsApplicationPool");
                        Metabase.Save(doc);
                    }
                    return null;
                case "delete":
                    XmlDocument store = Metabase.Load();
                    Metabase.Remove(store, _location + "/" + args[1]);
                    Metabase.Save(store);
                    return null;
                case "start":
                case "stop":
                    Metabase.SetNow(_location, "AppPoolState", methodName.ToLowerInvariant() == "start" ? "2" : "4");
                    return null;
                default:
                    // Only the names above are known here; the real Invoke passes any method name
                    // to the object's ADSI interface.
                    throw new COMException("Unknown name: " + methodName);
            }
        }

        /// <summary>
        /// Close and Dispose do nothing here, as each call reloads the file; the real class
        /// releases its ADSI object.
        /// </summary>
        public void Close()
        {
        }

        public void Dispose()
        {
        }

        internal string Location
        {
            get { return _location; }
        }

        internal static DirectoryEntry Child(DirectoryEntry parent, string name, string className)
        {
            return new DirectoryEntry(parent._location + "/" + name, className);
        }
    }

    public class DirectoryEntries : IEnumerable
    {
        private readonly DirectoryEntry _parent;

        internal DirectoryEntries(DirectoryEntry parent)
        {
            _parent = parent;
        }

        public DirectoryEntry Add(string name, string schemaClassName)
        {
            return DirectoryEntry.Child(_parent, name, schemaClassName);
        }

        public DirectoryEntry Find(string name)
        {
            return Find(name, null);
        }

        public DirectoryEntry Find(string name, string schemaClassName)
        {
            DirectoryEntry found = this.Cast<DirectoryEntry>().FirstOrDefault(e => Metabase.Same(e.Name, name)
                && (schemaClassName == null || Metabase.Same(e.SchemaClassName, schemaClassName)));
            if (found == null)
                throw new COMException("The system cannot find the path specified: " + _parent.Location + "/" + name);
            return found;
        }

        public IEnumerator GetEnumerator()
        {
            return Metabase.Children(Metabase.Load(), _parent.Location)
                .Select(e => DirectoryEntry.Child(_parent, Metabase.Name(e.GetAttribute("Location")), null)).GetEnumerator();
        }
    }

    public class PropertyCollection
    {
        private readonly DirectoryEntry _entry;

        internal PropertyCollection(DirectoryEntry entry)
        {
            _entry = entry;
        }

        public PropertyValueCollection this[string propertyName]
        {
            get { return _entry.Property(propertyName); }
        }
    }

    public class PropertyValueCollection
    {
        private readonly List<object> _values = new List<object>();

        internal PropertyValueCollection(string stored)
        {
            if (stored != null)
                _values.AddRange(stored.Split('\n'));
        }

        internal bool Changed { get; private set; }

        public object Value
        {
            get { return _values.Count == 0 ? null : _values.Count == 1 ? _values[0] : _values.ToArray(); }
            set
            {
                _values.Clear();
                if (value != null)
                    _values.Add(value);
                Changed = true;
            }
        }

        public object this[int index]
        {
            get { return _values[index]; }
            set
            {
                // An index equal to Count appends here; the real collection, a CollectionBase,
                // throws ArgumentOutOfRangeException for it.
                if (index == _values.Count)
                    _values.Add(value);
                else
                    _values[index] = value;
                Changed = true;
            }
        }

        public override string ToString()
        {
            return string.Join("\n", _values.Select(v => Convert.ToString(v)));
        }
    }
}
