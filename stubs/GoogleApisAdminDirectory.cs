// Stand-in for Google.Apis.Admin.Directory.directory_v1 (not served here) on the served BaseClientService: each
// resource is its list request and answers the list itself.
using System.Collections.Generic;
using System.Web.Configuration;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Admin.Directory.directory_v1
{
    public class DirectoryService : BaseClientService
    {
        public DirectoryService(Initializer initializer) : base(initializer)
        {
        }

        public ListRequest<ChromeOsDevice> Chromeosdevices { get { return new ListRequest<ChromeOsDevice>(this, "customer/{customer}/devices/chromeos"); } }
        public ListRequest<MobileDevice> Mobiledevices { get { return new ListRequest<MobileDevice>(this, "customer/{customer}/devices/mobile"); } }
        /// <summary>
        /// The library's list requests return a wrapper object with a next-page token; here each
        /// list answers a bare list, with no paging.
        /// </summary>
        public ListRequest<User> Users { get { return new ListRequest<User>(this, "users"); } }

        public override string Name { get { return "admin"; } }
        /// <summary>
        /// Read from an app setting here, whereas the library's service has a fixed Google
        /// endpoint.
        /// </summary>
        public override string BaseUri { get { return WebConfigurationManager.AppSettings["GoogleDirectoryUrl"]; } }
        public override string BasePath { get { return "admin/directory/v1/"; } }
        public override IList<string> Features { get { return new string[0]; } }
    }

    public class ListRequest<T> : ClientServiceRequest<IList<T>>
    {
        private string _restPath;

        public ListRequest(IClientService service, string restPath) : base(service)
        {
            _restPath = restPath;
            InitParameters();
            RequestParameters.Add("customer", new Parameter { Name = "customer", ParameterType = restPath.Contains("{customer}") ? "path" : "query" });
        }

        public ListRequest<T> List(string customer = null)
        {
            Customer = customer;
            return this;
        }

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

    public class MobileDevice
    {
        public string DeviceId { get; set; }
        public string SerialNumber { get; set; }
        public string Model { get; set; }
        public string Status { get; set; }
    }

    public class User
    {
        public string PrimaryEmail { get; set; }
    }
}
