/*
 * Works on a census held as one XML file under App_Data. A session loads the file, checks that the
 * user is listed and selects a project. The issue manager maps field names to ids, edits record
 * values and saves the whole document. The finder returns the ids of records whose field equals a
 * value. Settings read from the document are published to the static SessionResources. The
 * manager's record lookups read CurrentProject, so OpenProjectWithAPISession must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Hosting;
using System.Xml.Linq;
using Entities;
using Entities.Request;
using Entities.Response;
using Newtonsoft.Json;
using ServiceCensusCore;

namespace MqCenCore
{
    public class MqCensusSessionCore
    {
        /// <summary>
        /// Resolved once, through the hosting environment, when the class is first used.
        /// </summary>
        public static readonly string CensusFile = HostingEnvironment.MapPath("~/App_Data/Census.xml");

        public MqCensusSessionCore(string userName)
        {
            CenSessionApp = XDocument.Load(CensusFile);
            // A user is known when a User element under the root has a Name attribute equal to
            // userName. An unlisted name throws, so no session object is created for it.
            if (!CenSessionApp.Root.Elements("User").Any(u => (string)u.Attribute("Name") == userName))
            {
                throw new UnauthorizedAccessException("Unknown census user: " + userName);
            }
            UserName = userName;
        }

        public string UserName { get; private set; }
        public XDocument CenSessionApp { get; private set; }
        public XElement CurrentProject { get; private set; }

        public void OpenProjectWithAPISession(string projectName)
        {
            // Reloads the file so the project, and later edits, start from what is on disk.
            // Unsaved changes in the previously loaded document are dropped.
            CenSessionApp = XDocument.Load(CensusFile);
            CurrentProject = FindProject(CenSessionApp, projectName);
        }

        public static XElement FindProject(XDocument app, string projectName)
        {
            // Matches on the Name attribute; when names repeat, the first project wins.
            var project = app.Root.Elements("Project").FirstOrDefault(p => (string)p.Attribute("Name") == projectName);
            if (project == null)
            {
                throw new ArgumentException("Unknown project: " + projectName);
            }
            return project;
        }
    }

    public class GSuiteSettings
    {
        public string API_DirectoryCustomerId { get; set; }
        public string API_DirectoryKEY { get; set; }
    }

    public class SettingsManager
    {
        private XElement _settings;

        public SettingsManager(XDocument app)
        {
            // GetGSuiteSettings reads children of this element, so a document without Settings
            // leaves null here and that call then throws.
            _settings = app.Root.Element("Settings");
        }

        public void GetGSuiteSettings()
        {
            // Stores the result in a shared static instead of returning it, so every request sees
            // these credentials until they are replaced. A missing child element gives null for
            // that value.
            SessionResources.GSuiteCredentials = new GSuiteSettings
            {
                API_DirectoryCustomerId = (string)_settings.Element("API_DirectoryCustomerId"),
                API_DirectoryKEY = (string)_settings.Element("API_DirectoryKEY")
            };
        }
    }

    public class FieldValueCollection : Dictionary<string, string>
    {
        /// <summary>
        /// Uses Dictionary.Add for each pair, so a key that is already present throws
        /// ArgumentException.
        /// </summary>
        public void Add(Dictionary<string, string> fieldValues)
        {
            foreach (var fieldValue in fieldValues)
            {
                Add(fieldValue.Key, fieldValue.Value);
            }
        }

        public string ToStringIDs()
        {
            // Joins the keys, which are field ids when built by UpdateRecord, with commas; keys
            // "3" and "7" give "3,7", the form that GetInfo splits.
            return string.Join(",", Keys);
        }
    }

    public class MqIssueManager
    {
        private MqCensusSessionCore _session;

        public MqIssueManager(MqCensusSessionCore session)
        {
            _session = session;
        }

        public static string FieldId(XElement project, string fieldName)
        {
            // First throws when the project has no Field with that Name. A Field without an Id
            // gives null.
            return (string)project.Elements("Field").First(f => (string)f.Attribute("Name") == fieldName).Attribute("Id");
        }

        public static XElement FieldValue(XElement record, string fieldId)
        {
            // Returns null when the record holds no value for the field; callers cast the result
            // to string, so a missing value reads as null.
            return record.Elements("Value").FirstOrDefault(v => (string)v.Attribute("Field") == fieldId);
        }

        private XElement FindRecord(string recordId)
        {
            return _session.CurrentProject.Elements("Record").FirstOrDefault(r => (string)r.Attribute("Id") == recordId);
        }

        public bool UpdateRecord(string recordId, Dictionary<string, string> fields)
        {
            var fieldValues = new FieldValueCollection();
            foreach (var field in fields)
            {
                // Translates each field name to its id before any write, so an unknown name throws
                // here and leaves the record untouched.
                fieldValues.Add(FieldId(_session.CurrentProject, field.Key), field.Value);
            }
            return UpdateRecord(recordId, fieldValues);
        }

        public bool UpdateRecord(string recordId, FieldValueCollection fieldValues)
        {
            var record = FindRecord(recordId);
            // An unknown record returns false and nothing is saved.
            if (record == null)
            {
                return false;
            }
            foreach (var fieldValue in fieldValues)
            {
                var value = FieldValue(record, fieldValue.Key);
                if (value == null)
                {
                    // Creates the Value element the first time a field is set on this record, then
                    // falls through to set its text.
                    record.Add(value = new XElement("Value", new XAttribute("Field", fieldValue.Key)));
                }
                value.Value = fieldValue.Value;
            }
            // Saves the whole session document and overwrites the file. The edits are in
            // CenSessionApp because CurrentProject is an element of it.
            _session.CenSessionApp.Save(MqCensusSessionCore.CensusFile);
            return true;
        }

        public string GetInfo(string recordId, string fieldIds)
        {
            var record = FindRecord(recordId);
            // Splits the comma list of field ids and maps each id to its value text, null where
            // absent, then serialises the result as a JSON object. For "3,7" with only 3 set to
            // "a", this gives {"3":"a","7":null}. A repeated id throws in ToDictionary.
            return JsonConvert.SerializeObject(fieldIds.Split(',').ToDictionary(id => id, id => (string)FieldValue(record, id)));
        }
    }

    public class VNIssueFinder
    {
        private XDocument _app;

        /// <summary>
        /// Must be called before FindRecordByLocation, which reads _app.
        /// </summary>
        public void Initialize(XDocument app)
        {
            _app = app;
        }

        public OperationResult<FindIdResponse> FindRecordByLocation(FindIdRequest request)
        {
            var project = MqCensusSessionCore.FindProject(_app, request.ProjectName);
            // Reports success whenever it returns. An unknown project or field throws instead of
            // setting Result to false.
            return new OperationResult<FindIdResponse> { Data = new FindIdResponse { IdCollection = FindRecords(project, "Location", request.Location) } };
        }

        public static List<int> FindRecords(XElement project, string fieldName, string value)
        {
            var fieldId = MqIssueManager.FieldId(project, fieldName);
            // Compares the field text exactly, so a record without the field matches only a null
            // value. Ids are cast to int, so a non-numeric Id throws.
            return project.Elements("Record").Where(r => (string)MqIssueManager.FieldValue(r, fieldId) == value).Select(r => (int)r.Attribute("Id")).ToList();
        }
    }
}
