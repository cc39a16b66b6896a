/*
 * Moves records between the census and outside sources. Converter writes any list of objects as a
 * Records XML file. ImportTool merges a configured import file into a project's records, saving
 * through MqIssueManager once per imported record. Manager fetches devices and users from the
 * Google Admin Directory API. ImportTool needs SessionResources.CensusSession to be set
 * beforehand.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Services;
using MqCenCore;
using ServiceCensusCore;

namespace XMLImporter
{
    public enum XMLConverterSpecialCondition
    {
        MqAssociation,
        ContactsConvert
    }

    public class Converter
    {
        private XElement _project;
        private XMLConverterSpecialCondition _condition;

        public Converter(XElement project, XMLConverterSpecialCondition condition)
        {
            _project = project;
            _condition = condition;
        }

        public void ConvertToVNXML<T>(string path, IEnumerable<T> items)
        {
            // Only value-type and string properties become fields; other properties are skipped,
            // and null values are left out for each item below.
            var properties = typeof(T).GetProperties().Where(p => p.PropertyType.IsValueType || p.PropertyType == typeof(string));
            // Creates the target folder first so that Save does not fail on a missing directory.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            new XDocument(new XElement("Records", new XAttribute("Project", _project.Attribute("Name").Value), new XAttribute("Condition", _condition),
                items.Select(item => new XElement("Record", properties.Where(p => p.GetValue(item) != null)
                    .Select(p => new XElement("Field", new XAttribute("Name", p.Name), p.GetValue(item))))))).Save(path);
        }
    }

    public class ImportTool
    {
        public Task Run(string importId)
        {
            var session = SessionResources.CensusSession;
            // Finds the Import element in the session's current document before the reload below.
            // First throws when no import has that Id.
            var import = session.CenSessionApp.Root.Elements("Import").First(i => (string)i.Attribute("Id") == importId);
            // Reloads the file and selects the target project, so the CurrentProject used below
            // belongs to the reloaded document.
            session.OpenProjectWithAPISession((string)import.Attribute("Project"));
            var project = session.CurrentProject;
            var names = project.Elements("Field").Select(f => (string)f.Attribute("Name")).ToList();
            var keyField = (string)import.Attribute("KeyField");
            var manager = new MqIssueManager(session);
            foreach (var item in XDocument.Load((string)import.Attribute("File")).Root.Elements("Record"))
            {
                // Keeps only fields whose names the project defines. A name that appears twice in
                // one item throws in ToDictionary.
                var values = item.Elements("Field").Where(f => names.Contains((string)f.Attribute("Name"))).ToDictionary(f => (string)f.Attribute("Name"), f => f.Value);
                // The indexer throws KeyNotFoundException when the item lacks the key field.
                var ids = VNIssueFinder.FindRecords(project, keyField, values[keyField]);
                // Reuses the first matching record; otherwise takes the highest existing Id plus
                // one. Ids 2, 5 and 9 give 10, and an empty project gives 0 + 1 = 1.
                var recordId = ids.Count > 0 ? ids[0] : project.Elements("Record").Select(r => (int)r.Attribute("Id")).DefaultIfEmpty().Max() + 1;
                if (ids.Count == 0)
                {
                    // The new empty record is added first so that FindRecord can see it. It
                    // reaches disk with that update's save.
                    project.Add(new XElement("Record", new XAttribute("Id", recordId)));
                }
                manager.UpdateRecord(recordId.ToString(), values);
            }
            // The work runs synchronously; a completed task is handed back.
            return Task.FromResult(0);
        }
    }

    public class Manager
    {
        private string _customerId;
        private string _key;

        public Manager(string customerId, string key)
        {
            _customerId = customerId;
            _key = key;
        }

        public Task<IList<MobileDevice>> GetMobileDevices(DirectoryService service)
        {
            return service.Mobiledevices.List(_customerId).ExecuteAsync();
        }

        public Task<IList<ChromeOsDevice>> GetChromeOsDevices(DirectoryService service)
        {
            return service.Chromeosdevices.List(_customerId).ExecuteAsync();
        }

        public Task<IList<ChromeOsDevice>> GetChromeOsDevices()
        {
            // The service is built with only an API key, so the request carries no OAuth
            // credential.
            return GetChromeOsDevices(new DirectoryService(new BaseClientService.Initializer { ApiKey = _key }));
        }

        public IList<User> GetUsers()
        {
            // Blocks on Execute, unlike the other calls, which return the pending task.
            return new DirectoryService(new BaseClientService.Initializer { ApiKey = _key }).Users.List(_customerId).Execute();
        }
    }
}
