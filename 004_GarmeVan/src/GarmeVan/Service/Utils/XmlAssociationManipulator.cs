using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GarmeVan.Service.Utils
{
    public sealed class XmlAssociationManipulator
    {
        private readonly string filePath;

        private XDocument document;

        private readonly Association[] associations;

        public Association[] Associations => this.associations;


        public XmlAssociationManipulator(string filePath, IEnumerable<Association> associations)
        {
            this.filePath = filePath;
            this.associations = associations.ToArray();

            this.Load();
            this.Remove();
            this.Add();
        }

        public void ApplyChanges()
        {
            this.Disable();
            this.Enable();
            this.Save();
        }

        public void RevertChanges()
        {
            this.Remove();
            this.Add();
            this.Save();
        }

        private void Disable()
        {
            foreach (var element in this.document.Root.Elements("association").Where(this.IsFromSk).ToArray())
            {
                element.Name = "association-disabled";
            }
        }

        private void Enable()
        {
            var container = this.document.Root;

            foreach (var association in this.Associations)
            {
                var element = new XElement(
                    "association",
                    new XAttribute("identifier", association.Identifier),
                    new XAttribute("progId", association.ProgId),
                    new XAttribute("applicationName", association.ApplicationName));
                container.Add(element);
            }
        }

        private void Remove()
        {
            foreach (var element in this.document.Root.Elements("association").ToArray().Where(x =>
            {
                var identifier = x.Attribute("identifier").Value;
                return Associations.Any(a => a.Identifier.Equals(identifier, StringComparison.InvariantCultureIgnoreCase));
            }))
            {
                element.Remove();
            }
        }

        private void Add()
        {
            foreach (var element in this.document.Root.Elements("association-disabled").ToArray())
            {
                element.Name = "association";
            }
        }

        private void Load()
        {
            if (File.Exists(this.filePath))
            {
                this.document = XDocument.Load(this.filePath);
                
            }
            else
            {
                this.document = new XDocument(new XElement("associations"));
                
            }
        }
        
        
        private void Save()
        {
            this.document.Save(this.filePath);
        }

        private bool IsFromSk(XElement element)
        {
            var identifier = element.Attribute("identifier").Value;
            return Associations.Any(a => a.Identifier.Equals(identifier, StringComparison.InvariantCultureIgnoreCase));
        }

        public struct Association
        {
            public string Identifier;

            public string ProgId;

            public string ApplicationName;

            public Association(string identifier, string progId, string applicationName)
            {
                this.Identifier = identifier;
                this.ProgId = progId;
                this.ApplicationName = applicationName;
            }
        }
    }
}
