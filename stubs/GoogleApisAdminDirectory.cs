// Stand-in for Google.Apis.Admin.Directory.directory_v1, which no registry here serves: the list requests
// XMLImporter.Manager calls, on the served BaseClientService, and the data they answer.
using System.Collections.Generic;
using System.Web.Configuration;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Admin.Directory.directory_v1
{
    public class DirectoryService : BaseClientService
    {
        public DirectoryService(Initializer initializer) : base(initializer)
        {
        }

        public ListRequest<ChromeOsDevices> Chromeosdevices { get { return new ListRequest<ChromeOsDevices>(this, "customer/{customer}/devices/chromeos"); } }
        public ListRequest<MobileDevices> Mobiledevices { get { return new ListRequest<MobileDevices>(this, "customer/{customer}/devices/mobile"); } }
        public ListRequest<Data.Users> Users { get { return new ListRequest<Data.Users>(this, "users"); } }

        public override string Name { get { return "admin"; } }
        public override string BaseUri { get { return WebConfigurationManager.AppSettings["GoogleDirectoryUrl"]; } }
        public override string BasePath { get { return "admin/directory/v1/"; } }
        public override IList<string> Features { get { return new string[0]; } }
    }

    public class ListRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        private string _restPath;

        public ListRequest(IClientService service, string restPath) : base(service)
        {
            _restPath = restPath;
            InitParameters();
            RequestParameters.Add("customer", new Parameter { Name = "customer", ParameterType = restPath.Contains("{customer}") ? "path" : "query" });
        }

        // the resource's list method: the service's resources are their list requests
        public ListRequest<TResponse> List(string customer = null)
        {
            Customer = customer;
            return this;
        }

        // in the path of the device lists, in the query of the user list
        [RequestParameter("customer", RequestParameterType.Query)]
        public string Customer { get; set; }

        public override string MethodName { get { return "list"; } }
        public override string HttpMethod { get { return "GET"; } }
        public override string RestPath { get { return _restPath; } }
    }
}

namespace Google.Apis.Admin.Directory.directory_v1.Data
{
    public class ChromeOsDevice
    {
        public string DeviceId { get; set; }
        public string SerialNumber { get; set; }
        public string Model { get; set; }
        public string Status { get; set; }
    }

    public class ChromeOsDevices
    {
        public IList<ChromeOsDevice> Chromeosdevices { get; set; }
    }

    public class MobileDevice
    {
        public string DeviceId { get; set; }
        public string SerialNumber { get; set; }
        public string Model { get; set; }
        public string Status { get; set; }
    }

    public class MobileDevices
    {
        public IList<MobileDevice> Mobiledevices { get; set; }
    }

    public class User
    {
        public string PrimaryEmail { get; set; }
    }

    public class Users
    {
        [JsonProperty("users")]
        public IList<User> UsersValue { get; set; }
    }
}
