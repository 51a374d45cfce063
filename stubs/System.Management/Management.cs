// Stand-in for WMI (System.Management), which Mono lacks, with only the members that LService uses.
// "SELECT * FROM <class>" is answered from the XML file that WMI_REPOSITORY names: each child element of its root
// is one instance, the element name its class and the attributes its properties. No file: no instances.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string _className;

        public ManagementObjectSearcher(string queryString)
        {
            _className = queryString.Substring(queryString.IndexOf(" FROM ", StringComparison.OrdinalIgnoreCase) + 6).Trim();
        }

        public ManagementObjectCollection Get()
        {
            string repository = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            var instances = File.Exists(repository) ? XDocument.Load(repository).Root.Elements(_className) : Enumerable.Empty<XElement>();
            return new ManagementObjectCollection(instances.Select(instance => new ManagementObject(instance)));
        }
    }

    public class ManagementObjectCollection
    {
        private readonly IEnumerable<ManagementObject> _instances;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> instances)
        {
            _instances = instances;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(_instances.GetEnumerator());
        }

        public class ManagementObjectEnumerator
        {
            private readonly IEnumerator<ManagementObject> _instances;

            internal ManagementObjectEnumerator(IEnumerator<ManagementObject> instances)
            {
                _instances = instances;
            }

            public ManagementObject Current { get { return _instances.Current; } }

            public bool MoveNext()
            {
                return _instances.MoveNext();
            }
        }
    }

    public class ManagementObject
    {
        private readonly XElement _instance;

        internal ManagementObject(XElement instance)
        {
            _instance = instance;
        }

        // WMI property names match without case, as in ["ProcessorID"] for Win32_Processor.ProcessorId.
        public object this[string propertyName]
        {
            get
            {
                return _instance.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, propertyName, StringComparison.OrdinalIgnoreCase))?.Value;
            }
        }
    }
}
