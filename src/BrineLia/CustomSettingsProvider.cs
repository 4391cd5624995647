// Settings provider that keeps the settings of one settings class in an XML file of its own.
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BrineLia
{
    public class CustomSettingsProvider : SettingsProvider
    {
        private readonly string _settingsTypeName;
        private readonly string _configFilePath;

        public CustomSettingsProvider(string settingsTypeName, string configFilePath)
        {
            _settingsTypeName = settingsTypeName;
            _configFilePath = configFilePath;
        }

        public override string ApplicationName { get; set; }

        // ApplicationSettingsBase initializes the provider with a null name.
        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(string.IsNullOrEmpty(name) ? GetType().Name : name, config);
        }

        private XDocument Load()
        {
            try { return XDocument.Load(_configFilePath); }
            catch (Exception) { return new XDocument(new XElement("configuration")); } // no file yet, or unreadable: defaults
        }

        private XElement Section(XDocument doc)
        {
            return doc.Root.Elements("section").FirstOrDefault(e => (string)e.Attribute("name") == _settingsTypeName);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            XElement section = Section(Load());
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                var value = new SettingsPropertyValue(property);
                XElement stored = section?.Elements("setting").FirstOrDefault(e => (string)e.Attribute("name") == property.Name);
                if (stored != null)
                    value.SerializedValue = stored.Value;
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            XDocument doc = Load();
            XElement section = Section(doc);
            if (section == null)
                doc.Root.Add(section = new XElement("section", new XAttribute("name", _settingsTypeName)));
            foreach (SettingsPropertyValue value in collection.Cast<SettingsPropertyValue>().Where(v => v.IsDirty))
            {
                section.Elements("setting").Where(e => (string)e.Attribute("name") == value.Name).Remove();
                section.Add(new XElement("setting", new XAttribute("name", value.Name), value.SerializedValue as string));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_configFilePath));
            doc.Save(_configFilePath);
        }
    }
}
